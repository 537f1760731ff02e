/*
 * A trigger volume that applies each configured effect, at the volume's position, to any unit
 * entering it whose controller differs from m_controller. SetVolumeEnabled switches the collider
 * on or off.
 */
using UnityEngine;

public class DamageVolume : MonoBehaviour {

	public Effect[] m_effects;
	[HideInInspector]
	public UnitControl m_controller = UnitControl.AI;

	
	void OnTriggerEnter(Collider other)
	{
		Unit other_unit = other.gameObject.GetComponentInParent<Unit> ();
		if (other_unit != null && other_unit.Controller != m_controller) {
			foreach(Effect effect in m_effects){
				other_unit.Effectable.ApplyEffect(effect, transform.position);
			}
		}
	}

	public void SetVolumeEnabled(bool enabled){
		GetComponent<Collider> ().enabled = enabled;
	}
}

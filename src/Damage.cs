/*
 * SCRIPT PURPOSE: Stores data for damage taken from an Entity.
 */

using UnityEngine;

/// <summary>
/// Serializable so a record can show in the inspector, as in a unit's damage history.
/// </summary>
[System.Serializable]
public class Damage
{
	#region Variables

	public float m_damage;
	public float m_accuracy;
	public DamageSource m_type;
	public Entity m_attacker;

	#endregion

	#region Methods

	/// <summary>
	/// The attacker is optional; damage from a source with no Entity leaves it null.
	/// </summary>
	public Damage(float in_dmg, float in_acc, DamageSource in_t, Entity in_attk = null)
	{
		m_damage = in_dmg;
		m_accuracy = in_acc;
		m_type = in_t;
		m_attacker = in_attk;
	}

	#endregion
}

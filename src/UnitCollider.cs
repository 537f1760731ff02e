using UnityEngine;

/// <summary>
/// On a unit's model: passes what its collider touches to the unit through the delegates.
/// </summary>
public class UnitCollider : MonoBehaviour
{
	public Collider m_collider;

	public System.Action<GameObject> EnterDelegate;
	public System.Action<GameObject> ExitDelegate;

	void Awake()
	{
		if (m_collider == null)
			m_collider = GetComponent<Collider>();
	}

	void OnTriggerEnter(Collider other)
	{
		if (EnterDelegate != null)
			EnterDelegate(other.gameObject);
	}

	void OnTriggerExit(Collider other)
	{
		if (ExitDelegate != null)
			ExitDelegate(other.gameObject);
	}
}

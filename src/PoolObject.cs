using UnityEngine;

/// <summary>
/// On every pooled prefab: which pool it belongs to (an InstanceType, or else its prefab's name)
/// and how many instances the pool makes. Return() sends the object back to its pool; an object
/// that may not go back yet (m_canReturn false) only tells its ReturnDel listeners. Effects call
/// Return from the last event of their animation.
/// </summary>
public class PoolObject : MonoBehaviour
{
	public delegate void ReturnDelegate(PoolObject obj);

	public InstanceType m_type = InstanceType.None;
	public int m_count = 10;
	// The pool sets the scale back to one when the object comes back.
	public bool m_resetScale = false;
	public bool m_canReturn = true;

	// Name of the pool the object came from (set by the pool).
	[HideInInspector]
	public string m_poolName;

	public event ReturnDelegate ReturnDel;

	public Unit Unit
	{
		get { return GetComponent<Unit>(); }
	}

	public Skill Skill
	{
		get { return GetComponent<Skill>(); }
	}

	public Corpse Corpse
	{
		get { return GetComponent<Corpse>(); }
	}

	public Projectile Projectile
	{
		get { return GetComponent<Projectile>(); }
	}

	public void Active(bool active)
	{
		gameObject.SetActive(active);
	}

	public void Return()
	{
		if (ReturnDel != null)
			ReturnDel(this);

		if (m_canReturn)
			PoolManager.Instance.Return(gameObject);
	}
}

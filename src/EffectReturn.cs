using UnityEngine;

/// <summary>
/// Ends an effect after m_returnTime seconds: a pooled effect goes back to its pool, a child (a
/// skill's intro star) turns itself off. The time counts from when the object was turned on, so
/// a caller may set m_returnTime just after taking the effect.
/// </summary>
public class EffectReturn : MonoBehaviour
{
	public float m_returnTime = 1.0f;

	private float m_timer = 0.0f;

	void OnEnable()
	{
		m_timer = 0.0f;
	}

	void Update()
	{
		m_timer += Time.deltaTime;

		if (m_timer < m_returnTime)
			return;

		PoolObject poolObject = GetComponent<PoolObject>();
		if (poolObject)
			poolObject.Return();
		else
			gameObject.SetActive(false);
	}
}

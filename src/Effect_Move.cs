using UnityEngine;

/// <summary>
/// Flies its object to a destination (a unit spawn icon to the army): after the delay it moves
/// there over m_moveTime seconds, easing in, and then calls OnComplete once.
/// </summary>
public class Effect_Move : MonoBehaviour
{
	public float m_moveTime = 0.5f;

	public System.Action<Effect_Move> OnComplete;

	private Vector3 m_start;
	private Vector3 m_destination;
	private float m_startTime = 0.0f;
	private bool m_moving = false;

	public void SetDestination(Vector3 destination)
	{
		m_destination = new Vector3(destination.x, destination.y, transform.position.z);
		m_start = transform.position;
		m_startTime = Time.time;
		m_moving = true;
	}

	/// <summary>
	/// Holds the move back by delay seconds from now.
	/// </summary>
	public void SetDelay(float delay)
	{
		m_startTime = Time.time + delay;
	}

	void OnDisable()
	{
		m_moving = false;
	}

	void Update()
	{
		if (!m_moving || Time.time < m_startTime)
			return;

		float f = m_moveTime > 0.0f ? Mathf.Clamp01((Time.time - m_startTime) / m_moveTime) : 1.0f;
		transform.position = Vector3.Lerp(m_start, m_destination, f * f);

		if (f >= 1.0f)
		{
			m_moving = false;
			if (OnComplete != null)
				OnComplete(this);
		}
	}
}

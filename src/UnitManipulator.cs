using UnityEngine;
using System.Collections;

/// <summary>
/// Moves a unit's body for its animations: on death the body is thrown along an arc (the
/// DeathStart pose) and lands before the death animation goes on.
/// </summary>
public class UnitManipulator : MonoBehaviour
{
	public Skeleton m_skeleton;
	// Seconds the body flies when thrown at death.
	public float m_deathFlightTime = 0.5f;

	/// <summary>
	/// Called when the unit gets a new model: any throw still running stops.
	/// </summary>
	public void InitialiseManipulator()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// Throws the unit by change: x sideways, y the height of the arc; it lands at its own height.
	/// Then onEnd is called.
	/// </summary>
	public void PlayDeathStart(System.Action onEnd, Vector3 change)
	{
		StopAllCoroutines();
		StartCoroutine(DeathThrow(onEnd, change));
	}

	private IEnumerator DeathThrow(System.Action onEnd, Vector3 change)
	{
		if (m_skeleton && m_skeleton.m_animator)
			m_skeleton.m_animator.SetBool("DeathStart", true);

		Vector3 start = transform.position;
		Vector3 end = start + new Vector3(change.x, 0.0f, 0.0f);
		float t = 0.0f;

		while (t < m_deathFlightTime)
		{
			t += Time.deltaTime;
			float f = Mathf.Clamp01(t / m_deathFlightTime);

			Vector3 pos = Vector3.Lerp(start, end, f);
			// A parabola that peaks at change.y half way.
			pos.y += change.y * 4.0f * f * (1.0f - f);
			transform.position = pos;

			yield return null;
		}

		transform.position = end;

		if (onEnd != null)
			onEnd();
	}
}

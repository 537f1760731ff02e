using UnityEngine;

/// <summary>
/// A hit effect: Play starts its clip from the beginning (the clip's last event returns it to the
/// pool).
/// </summary>
public class PlayAnimation : MonoBehaviour
{
	public string m_stateName = "Play";

	public void Play()
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
			animator.Play(m_stateName, 0, 0.0f);
	}
}

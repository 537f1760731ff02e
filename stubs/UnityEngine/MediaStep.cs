// Plain stand-in for Unity's engine: the per-frame work of the media part (animators, audio, particles, trigger
// physics), called by the frame loop after Update and before LateUpdate.
namespace UnityEngine
{
	internal static class MediaStep
	{
		public static void Update()
		{
			Animator.StepAll(Time.deltaTime);
			AudioSource.StepAll(Time.unscaledDeltaTime);
			Physics.StepTriggers();
		}

		public static void Reset()
		{
			Animator.s_live.Clear();
			AudioSource.s_live.Clear();
			Camera.s_live.Clear();
			Collider.s_live.Clear();
			Physics.ResetTriggers();
		}
	}
}

// A plain stand-in for Unity's engine (UnityEngine.Time): game time advanced by Engine.Step with a
// fixed step; realtimeSinceStartup is the wall clock, as in Unity.
using System.Diagnostics;

namespace UnityEngine
{
	public static partial class Time
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();

		// Summed in double so that a long run of fixed steps stays on the frame boundaries.
		static double s_time, s_unscaledTime;

		public static float time { get { return (float)s_time; } }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get { return (float)s_unscaledTime; } }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			s_unscaledTime += step;
			deltaTime = step * timeScale;
			s_time += (double)step * timeScale;
		}

		internal static void Reset()
		{
			s_time = s_unscaledTime = 0.0;
			deltaTime = unscaledDeltaTime = 0f;
			timeScale = 1f;
			frameCount = 0;
			s_clock.Restart();
		}
	}
}

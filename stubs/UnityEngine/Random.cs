// Plain stand-in for Unity's engine: UnityEngine.Random (one seedable generator for the whole game).
using System;

namespace UnityEngine
{
	public static partial class Random
	{
		static System.Random s_rng = new System.Random();

		public static void InitState(int seed) { s_rng = new System.Random(seed); }

		// int: max is exclusive (min when max <= min)
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return s_rng.Next(min, max);
		}

		// float: both ends inclusive
		public static float Range(float min, float max)
		{
			return min + (max - min) * (float)(s_rng.Next(0, 16777217) / 16777216.0);
		}
	}
}

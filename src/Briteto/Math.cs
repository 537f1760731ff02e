namespace Briteto
{
	/// <summary>
	/// Maths constants the game uses besides Mathf's.
	/// </summary>
	public static class Math
	{
		public const float TWO_PI = 2f * (float)System.Math.PI;
	}
}

// Plain stand-in for Unity's engine: Gizmos (editor debug drawing). Nothing is drawn; it keeps the colour it is given.
namespace UnityEngine
{
	public static partial class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}

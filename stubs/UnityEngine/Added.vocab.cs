// Stands in for UnityEngine (GameObject.layer, Gizmos.DrawLine): members Briteto.Helper calls.
namespace UnityEngine
{
	public sealed partial class GameObject
	{
		public int layer { get; set; }
	}

	public static partial class Gizmos
	{
		// Editor debug drawing: nothing is drawn without an editor.
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}

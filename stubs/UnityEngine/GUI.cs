// A plain stand-in for Unity's engine (UnityEngine.GUI, the immediate-mode GUI): nothing is drawn
// headless and no button is ever pressed.
namespace UnityEngine
{
	public static partial class GUI
	{
		public static bool Button(Rect position, string text) { return false; }
		public static void Box(Rect position, GUIContent content) { }
		public static void Label(Rect position, string text) { }
	}

	public partial class GUIContent
	{
		public static readonly GUIContent none = new GUIContent();
	}
}

// A plain stand-in for Unity's engine (UnityEngine.Input): the mouse, touches and keys, set by the
// host (player or test) before a frame; a press or release is seen as an edge for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Input
	{
		static readonly bool[] s_mouseHeld = new bool[3];
		static readonly bool[] s_mouseDown = new bool[3];
		static readonly bool[] s_mouseUp = new bool[3];
		static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
		static Touch[] s_touches = new Touch[0];

		public static Vector3 mousePosition { get; private set; }

		public static bool GetMouseButton(int button) { return s_mouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return s_mouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return s_mouseUp[button]; }

		public static int touchCount { get { return s_touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }

		// A pressed key is down for the next frame, and up the frame after.
		public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_keysUp.Contains(key); }

		public static bool anyKeyDown
		{
			get { return s_keysDown.Count > 0 || s_mouseDown[0] || s_mouseDown[1] || s_mouseDown[2]; }
		}

		// ---- Host setters --------------------------------------------------------------------

		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		public static void SetMouseButton(int button, bool down)
		{
			if (s_mouseHeld[button] == down) return;
			s_mouseHeld[button] = down;
			if (down) s_mouseDown[button] = true;
			else s_mouseUp[button] = true;
		}

		public static void PressKey(KeyCode key) { s_keysDown.Add(key); }

		public static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }

		// After a frame: edges are over; keys pressed this frame are released for the next one.
		internal static void EndFrame()
		{
			for (int i = 0; i < 3; i++) s_mouseDown[i] = s_mouseUp[i] = false;
			s_keysUp.Clear();
			s_keysUp.UnionWith(s_keysDown);
			s_keysDown.Clear();
		}

		internal static void Clear()
		{
			EndFrame();
			s_keysUp.Clear();
			for (int i = 0; i < 3; i++) s_mouseHeld[i] = false;
			s_touches = new Touch[0];
			mousePosition = Vector3.zero;
		}
	}

	public partial struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		Escape = 27
	}
}

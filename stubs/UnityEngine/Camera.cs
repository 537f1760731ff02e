// Plain stand-in for Unity's engine: Camera with a plain orthographic mapping (screen (0..Screen.width,
// 0..Screen.height) covers the camera's position ± (orthographicSize * aspect, orthographicSize); a screen
// point's z is its distance in front of the camera, along +z), and Screen, whose size the host may set.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		internal static readonly List<Camera> s_live = new List<Camera>();

		public Camera()
		{
			s_live.Add(this);
		}

		// The first enabled camera tagged MainCamera, or else the first enabled camera.
		public static Camera main
		{
			get
			{
				s_live.RemoveAll(c => c.m_destroyed);
				Camera first = null;
				foreach (Camera c in s_live)
				{
					if (!c.isActiveAndEnabled) continue;
					if (c.CompareTag("MainCamera")) return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;

		// Width over height of the screen.
		float aspect { get { return (float)Screen.width / Screen.height; } }

		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x * 2f - 1f) * orthographicSize * aspect,
				c.y + (p.y * 2f - 1f) * orthographicSize, c.z + p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(p));
		}

		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
		}
	}

	public static partial class Screen
	{
		const int DefaultWidth = 1280, DefaultHeight = 720; // a landscape phone: the armies face each other across x
		static int s_width = DefaultWidth, s_height = DefaultHeight;

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }

		// The host sets the device's screen size with it (as Unity's SetResolution).
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_width = width;
			s_height = height;
		}

		internal static void ResetSize()
		{
			s_width = DefaultWidth;
			s_height = DefaultHeight;
		}
	}
}

// Plain stand-in for Unity's engine: Camera with a plain orthographic mapping (screen (0..Screen.width,
// 0..Screen.height) covers the camera's position ± (orthographicSize * aspect, orthographicSize); a screen
// point's z is its distance in front of the camera, along +z), and Screen (a 1280x720 landscape phone).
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
					if (c.gameObject.tag == "MainCamera") return c;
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
		// A landscape phone: the armies face each other across x.
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}
}

// Plain stand-in for Unity's engine: 3D and 2D colliders as boxes (world bounds from the transform), and the
// 3D trigger messages (no script has 2D ones): each frame, every pair of enabled colliders on active objects, at least one a trigger,
// whose world bounds overlap gets OnTriggerEnter(Collider) once when the overlap begins and OnTriggerExit when
// the two part (no script has OnTriggerStay), sent to both objects' components.
// As in Unity, a collider switched off or destroyed leaves its pairs without OnTriggerExit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Collider : Component
	{
		internal static readonly List<Collider> s_live = new List<Collider>();

		bool m_enabled = true;

		public Collider()
		{
			s_live.Add(this);
		}

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isTrigger { get; set; }

		// World box of a local box (center, size) under the transform, rotation included.
		public virtual Bounds bounds { get { return WorldBox(transform, Vector3.zero, Vector3.zero); } }

		internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 s = t.lossyScale;
			Quaternion r = t.rotation;
			Vector3 e = Vector3.Scale(size, s) * 0.5f;
			Vector3 ax = r * new Vector3(e.x, 0f, 0f), ay = r * new Vector3(0f, e.y, 0f), az = r * new Vector3(0f, 0f, e.z);
			Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
				Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
				Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
			return new Bounds(t.position + r * Vector3.Scale(center, s), ext * 2f);
		}

		internal bool Live { get { return !m_destroyed && m_enabled && gameObject.activeInHierarchy; } }
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds { get { return WorldBox(transform, center, size); } }
	}

	public partial class BoxCollider2D : Behaviour
	{
		public Vector2 size { get; set; } = Vector2.one;

		public bool OverlapPoint(Vector2 point)
		{
			Bounds b = Collider.WorldBox(transform, Vector3.zero, size);
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}

	public static partial class Physics
	{
		struct Pair : IEquatable<Pair>
		{
			public Collider a, b;
			public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
			public override int GetHashCode() { return a.GetHashCode() * 31 + b.GetHashCode(); }
		}

		static HashSet<Pair> s_touching = new HashSet<Pair>();

		internal static void StepTriggers()
		{
			Collider.s_live.RemoveAll(c => c.m_destroyed);
			List<Collider> live = Collider.s_live.FindAll(c => c.Live);
			Bounds[] boxes = new Bounds[live.Count];
			for (int i = 0; i < live.Count; i++) boxes[i] = live[i].bounds;

			var now = new HashSet<Pair>();
			var entered = new List<Pair>();
			for (int i = 0; i < live.Count; i++)
			{
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					if (a.gameObject == b.gameObject) continue;
					if (!boxes[i].Intersects(boxes[j])) continue;
					Pair p = a.GetInstanceID() < b.GetInstanceID() ? new Pair { a = a, b = b } : new Pair { a = b, b = a };
					now.Add(p);
					if (!s_touching.Contains(p)) entered.Add(p);
				}
			}
			var exited = new List<Pair>();
			foreach (Pair p in s_touching)
				if (!now.Contains(p) && p.a.Live && p.b.Live) exited.Add(p);
			s_touching = now;

			foreach (Pair p in entered) Send(p, "OnTriggerEnter");
			foreach (Pair p in exited) Send(p, "OnTriggerExit");
		}

		static void Send(Pair p, string message)
		{
			if (p.a.Live && p.b.Live) p.a.gameObject.SendMessage(message, p.b, SendMessageOptions.DontRequireReceiver);
			if (p.a.Live && p.b.Live) p.b.gameObject.SendMessage(message, p.a, SendMessageOptions.DontRequireReceiver);
		}

		internal static void ResetTriggers()
		{
			s_touching.Clear();
		}
	}
}

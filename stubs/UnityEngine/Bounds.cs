// Plain stand-in for Unity's engine: UnityEngine.Bounds (axis-aligned box: center and size).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		/// <summary>
		/// These are read-only here, while Unity's center, size and extents can also be set.
		/// </summary>
		public Vector3 center { get { return m_Center; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 extents { get { return m_Extents; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		public bool Intersects(Bounds other)
		{
			Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
			return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
		}

		public override string ToString() { return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents); }
	}
}

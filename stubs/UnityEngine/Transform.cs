// A plain stand-in for Unity's engine (UnityEngine.Transform): a real hierarchy of local position,
// rotation and scale; world values are computed through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		// ---- Hierarchy -----------------------------------------------------------------------

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent) return;
			for (Transform t = p; t != null; t = t.m_parent)
				if (t == this) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			SetParentInternal(p);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool nowActive = gameObject.activeInHierarchy;
			if (wasActive && !nowActive) GameObject.Deactivate(gameObject);
			else if (!wasActive && nowActive) GameObject.Activate(gameObject);
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		// Moves this transform under p without any message or position change.
		internal void SetParentInternal(Transform p)
		{
			if (m_parent != null) m_parent.m_children.Remove(this);
			else Engine.RemoveRoot(gameObject);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			else if (!gameObject.m_destroyed) Engine.AddRoot(gameObject);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null) t = t.m_parent;
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }

		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
		/// throws its own exception saying the transform child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }

		// Finds a child by name, or by a path of names ("A/B"), active or not.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform found = null;
				foreach (Transform child in t.m_children)
				{
					if (child.gameObject.name == part)
					{
						found = child;
						break;
					}
				}
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string n) { return Find(n); }

		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		// ---- Local values --------------------------------------------------------------------

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		// ---- World values --------------------------------------------------------------------

		public Vector3 position
		{
			get { return m_parent != null ? m_parent.TransformPoint(m_localPosition) : m_localPosition; }
			set { m_localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return m_parent != null ? m_parent.rotation * m_localRotation : m_localRotation; }
			set { m_localRotation = m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale
		{
			get { return m_parent != null ? Vector3.Scale(m_parent.lossyScale, m_localScale) : m_localScale; }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_localRotation * Vector3.Scale(m_localScale, p) + m_localPosition;
			return m_parent != null ? m_parent.TransformPoint(local) : local;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = m_parent != null ? m_parent.InverseTransformPoint(p) : p;
			Vector3 v = Quaternion.Inverse(m_localRotation) * (local - m_localPosition);
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}

		// ---- Moves (in local axes, as Unity's default Space.Self) ---------------------------

		public void Translate(Vector3 translation) { position += rotation * translation; }

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		public void Rotate(Vector3 axis, float angle) { m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}
}

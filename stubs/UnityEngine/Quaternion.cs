// Plain stand-in for Unity's engine: UnityEngine.Quaternion (rotations in degrees; Euler order Z, then X, then Y).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			axis = axis.normalized;
			if (axis.sqrMagnitude == 0f) return identity;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		// Unity applies z first, then x, then y: q = qy * qx * qz.
		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}
		public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

		public Vector3 eulerAngles
		{
			get
			{
				Quaternion q = Normalize(this);
				// rotation matrix terms of R = Ry * Rx * Rz
				float m12 = 2f * (q.y * q.z - q.w * q.x);
				float m02 = 2f * (q.x * q.z + q.w * q.y);
				float m22 = 1f - 2f * (q.x * q.x + q.y * q.y);
				float m10 = 2f * (q.x * q.y + q.w * q.z);
				float m11 = 1f - 2f * (q.x * q.x + q.z * q.z);
				float ex, ey, ez;
				float sx = Mathf.Clamp(-m12, -1f, 1f);
				ex = (float)Math.Asin(sx);
				if (Math.Abs(sx) < 0.99999f)
				{
					ey = (float)Math.Atan2(m02, m22);
					ez = (float)Math.Atan2(m10, m11);
				}
				else
				{
					// gimbal lock: put all of the turn about the vertical axis into y
					float m00 = 1f - 2f * (q.y * q.y + q.z * q.z);
					float m20 = 2f * (q.x * q.z - q.w * q.y);
					ey = (float)Math.Atan2(-m20, m00);
					ez = 0f;
				}
				return new Vector3(Wrap360(ex * Mathf.Rad2Deg), Wrap360(ey * Mathf.Rad2Deg), Wrap360(ez * Mathf.Rad2Deg));
			}
			set { this = Euler(value); }
		}

		static float Wrap360(float a)
		{
			a %= 360f;
			if (a < 0f) a += 360f;
			return a + 0f; // no -0
		}

		// Turns this into the rotation whose +z looks along `view` and whose +y is as near `up` as it can be.
		public void SetLookRotation(Vector3 view, Vector3 up)
		{
			Vector3 z = view.normalized;
			// A zero view silently gives identity here, where Unity also logs that the look
			// rotation viewing vector is zero.
			if (z.sqrMagnitude == 0f) { this = identity; return; }
			Vector3 x = Vector3.Cross(up, z);
			if (x.sqrMagnitude < 1e-12f)
			{
				// up along view: turn from +z to view by the shortest way
				Vector3 axis = Vector3.Cross(Vector3.forward, z);
				this = axis.sqrMagnitude < 1e-12f ? (z.z > 0f ? identity : AngleAxis(180f, Vector3.up)) : AngleAxis(Vector3.Angle(Vector3.forward, z), axis);
				return;
			}
			x = x.normalized;
			Vector3 y = Vector3.Cross(z, x);
			// rotation matrix with columns x, y, z -> quaternion
			float m00 = x.x, m11 = y.y, m22 = z.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f)
			{
				float s = Mathf.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((y.z - z.y) / s, (z.x - x.z) / s, (x.y - y.x) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (y.x + x.y) / s, (z.x + x.z) / s, (y.z - z.y) / s);
			}
			else if (m11 > m22)
			{
				float s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((y.x + x.y) / s, 0.25f * s, (z.y + y.z) / s, (z.x - x.z) / s);
			}
			else
			{
				float s = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((z.x + x.z) / s, (z.y + y.z) / s, 0.25f * s, (x.y - y.x) / s);
			}
			this = Normalize(q);
		}

		public static Quaternion Normalize(Quaternion q)
		{
			float m = (float)Math.Sqrt(Dot(q, q));
			if (m < 1e-6f) return identity;
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = Dot(q, q);
			if (n < 1e-12f) return identity;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float cos = Dot(a, b);
			if (cos < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); cos = -cos; }
			float k0, k1;
			if (cos > 0.9995f)
			{
				k0 = 1f - t; k1 = t;
			}
			else
			{
				double omega = Math.Acos(cos);
				double sin = Math.Sin(omega);
				k0 = (float)(Math.Sin((1.0 - t) * omega) / sin);
				k1 = (float)(Math.Sin(t * omega) / sin);
			}
			return Normalize(new Quaternion(a.x * k0 + b.x * k1, a.y * k0 + b.y * k1, a.z * k0 + b.z * k1, a.w * k0 + b.w * k1));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// v' = v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2f * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}

		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public bool Equals(Quaternion o) { return x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w); }
		public override bool Equals(object other) { return other is Quaternion && Equals((Quaternion)other); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}
}

using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Small helpers shared by the board, the units and the skills.
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// The side the move from one point to another mostly goes to (screen y up is Up). A move
		/// shorter than in_minDistance gives None.
		/// </summary>
		public static eDirection Direction(Vector3 in_from, Vector3 in_to, float in_minDistance = 0f)
		{
			Vector2 delta = new Vector2(in_to.x - in_from.x, in_to.y - in_from.y);
			if (delta == Vector2.zero || delta.magnitude < in_minDistance)
			{
				return eDirection.None;
			}

			if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
			{
				return delta.x > 0f ? eDirection.Right : eDirection.Left;
			}
			return delta.y > 0f ? eDirection.Up : eDirection.Down;
		}

		/// <summary>
		/// Turns the transform about the z axis through in_point by in_radians, moving it round the
		/// point as well as turning it.
		/// </summary>
		public static void RotateAroundPoint(ref Transform in_transform, Vector3 in_point, float in_radians)
		{
			in_transform.RotateAround(in_point, Vector3.forward, in_radians * Mathf.Rad2Deg);
		}

		public static void SetLayerRecursively(GameObject in_object, int in_layer)
		{
			in_object.layer = in_layer;
			foreach (Transform child in in_object.transform)
			{
				SetLayerRecursively(child.gameObject, in_layer);
			}
		}

		/// <summary>
		/// Draws an ellipse with the given radii as gizmo lines (editor debug drawing).
		/// </summary>
		public static void DrawCircle(Vector3 in_centre, float in_radiusX, float in_radiusY, Color in_colour)
		{
			const int SEGMENTS = 32;
			Gizmos.color = in_colour;
			Vector3 previous = in_centre + new Vector3(in_radiusX, 0f, 0f);
			for (int i = 1; i <= SEGMENTS; i++)
			{
				float angle = Math.TWO_PI * i / SEGMENTS;
				Vector3 next = in_centre + new Vector3(Mathf.Cos(angle) * in_radiusX, Mathf.Sin(angle) * in_radiusY, 0f);
				Gizmos.DrawLine(previous, next);
				previous = next;
			}
		}
	}
}

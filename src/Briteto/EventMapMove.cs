using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Moves the map camera to a target (or a position) plus an offset, over m_transitionTime
	/// (0 = at once), then locks the view for m_lockTime and calls m_moveEndCallback after
	/// m_callbackDelay.
	/// </summary>
	public class EventMapMove : Event
	{
		public Transform m_target;
		public Vector2 m_position;
		public Vector2 m_offset;
		public float m_transitionTime;
		public float m_lockTime;
		public float m_callbackDelay;
		public EventCallback m_moveEndCallback;

		public EventMapMove() : base(eEvent.MoveMap)
		{
		}
	}
}

using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Asks for a tooltip (a localisation code or text) at a position.
	/// </summary>
	public class EventShowTooltip : Event
	{
		public Vector3 m_position;
		public string m_text;

		public EventShowTooltip(Vector3 in_position, string in_text) : base(eEvent.ShowTooltip)
		{
			m_position = in_position;
			m_text = in_text;
		}
	}
}

using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// A map node's battle is opened, closed or accepted.
	/// </summary>
	public class EventInspectBattle : Event
	{
		public Battle m_inspected;
		public uiEventAction m_action;
		public GameObject m_mapNode;

		public EventInspectBattle(Battle in_inspected, uiEventAction in_action, GameObject in_mapNode) : base(eEvent.InspectBattle)
		{
			m_inspected = in_inspected;
			m_action = in_action;
			m_mapNode = in_mapNode;
		}
	}
}

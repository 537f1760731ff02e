namespace Briteto
{
	/// <summary>
	/// The revive-hero popup is opened, closed, requested or done.
	/// </summary>
	public class EventReviveHero : Event
	{
		public UnitClass m_class;
		public uiEventAction m_action;

		public EventReviveHero(UnitClass in_class, uiEventAction in_action) : base(eEvent.ReviveHero)
		{
			m_class = in_class;
			m_action = in_action;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// The credits were opened or closed.
	/// </summary>
	public class EventCredits : Event
	{
		public uiEventAction m_action;

		public EventCredits(uiEventAction in_action) : base(eEvent.Credits)
		{
			m_action = in_action;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// The revive-by-friend popup is opened or closed.
	/// </summary>
	public class EventReviveFriend : Event
	{
		public uiEventAction m_action;

		public EventReviveFriend(uiEventAction in_action) : base(eEvent.ReviveFriend)
		{
			m_action = in_action;
		}
	}
}

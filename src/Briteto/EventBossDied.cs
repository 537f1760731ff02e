namespace Briteto
{
	/// <summary>
	/// A boss died.
	/// </summary>
	public class EventBossDied : Event
	{
		public UnitControl m_controller;

		public EventBossDied(UnitControl in_controller) : base(eEvent.BossDied)
		{
			m_controller = in_controller;
		}
	}
}

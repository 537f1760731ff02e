namespace Briteto
{
	/// <summary>
	/// The unit picker closed on a class (None for its back button).
	/// </summary>
	public class EventUnitSelectHide : Event
	{
		public UnitClass m_class;

		public EventUnitSelectHide(UnitClass in_class) : base(eEvent.UnitSelectHide)
		{
			m_class = in_class;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// A unit class was unlocked.
	/// </summary>
	public class EventUnitUnlocked : Event
	{
		public UnitClass m_class;

		public EventUnitUnlocked(UnitClass in_class) : base(eEvent.UnitUnlocked)
		{
			m_class = in_class;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// A unit or hero class went up a level.
	/// </summary>
	public class EventUnitLevelUp : Event
	{
		public UnitClass m_class;
		public bool m_isHero;
		public int m_level;

		public EventUnitLevelUp(UnitClass in_class, bool in_isHero, int in_level) : base(eEvent.UnitLevelUp)
		{
			m_class = in_class;
			m_isHero = in_isHero;
			m_level = in_level;
		}
	}
}

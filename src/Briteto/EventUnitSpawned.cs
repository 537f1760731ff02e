namespace Briteto
{
	/// <summary>
	/// A unit (or hero) finished spawning.
	/// </summary>
	public class EventUnitSpawned : Event
	{
		public UnitControl m_control;
		public UnitClass m_class;
		public bool m_isHero;

		public EventUnitSpawned(UnitControl in_control, UnitClass in_class, bool in_isHero) : base(eEvent.UnitSpawned)
		{
			m_control = in_control;
			m_class = in_class;
			m_isHero = in_isHero;
		}
	}
}

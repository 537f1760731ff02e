namespace Briteto
{
	/// <summary>
	/// Asks the army to spawn a hero.
	/// </summary>
	public class EventHeroSpawn : Event
	{
		public UnitClass m_class;
		public int m_level;
		public UnitControl m_controller;

		public EventHeroSpawn(UnitClass in_class, int in_level, UnitControl in_controller) : base(eEvent.HeroSpawn)
		{
			m_class = in_class;
			m_level = in_level;
			m_controller = in_controller;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// A hero has entered the battle.
	/// </summary>
	public class EventHeroSpawned : Event
	{
		public Hero m_hero;

		public EventHeroSpawned(Hero in_hero) : base(eEvent.HeroSpawned)
		{
			m_hero = in_hero;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// A hero class was unlocked.
	/// </summary>
	public class EventHeroUnlocked : Event
	{
		public UnitClass m_class;

		public EventHeroUnlocked(UnitClass in_class) : base(eEvent.HeroUnlocked)
		{
			m_class = in_class;
		}
	}
}

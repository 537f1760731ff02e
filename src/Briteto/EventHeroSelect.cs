namespace Briteto
{
	/// <summary>
	/// A hero button was pressed: the selected hero, or an ally when m_allyHero is set.
	/// </summary>
	public class EventHeroSelect : Event
	{
		public UnitClass m_class;
		public bool m_allyHero;

		public EventHeroSelect(UnitClass in_class, bool in_allyHero) : base(eEvent.HeroSelect)
		{
			m_class = in_class;
			m_allyHero = in_allyHero;
		}
	}
}

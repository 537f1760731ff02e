namespace Briteto
{
	/// <summary>
	/// A hero was picked on the pre-battle screen.
	/// </summary>
	public class EventPrebattleHeroSelect : Event
	{
		public UnitClass m_heroClass;

		public EventPrebattleHeroSelect(UnitClass in_heroClass) : base(eEvent.PrebattleHeroSelect)
		{
			m_heroClass = in_heroClass;
		}
	}
}

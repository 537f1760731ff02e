namespace Briteto
{
	/// <summary>
	/// A map node became playable.
	/// </summary>
	public class EventBattleUnlocked : Event
	{
		public Battle m_battle;

		public EventBattleUnlocked(Battle in_battle) : base(eEvent.BattleUnlocked)
		{
			m_battle = in_battle;
		}
	}
}

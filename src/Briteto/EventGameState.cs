namespace Briteto
{
	/// <summary>
	/// The game moved to another state, with the two army sizes at that moment where the army
	/// reports it (0 otherwise).
	/// </summary>
	public class EventGameState : Event
	{
		public enum eGameState
		{
			GameMain,
			GameBattle,
			BoardCountDown,
			BoardStart,
			BoardRetry,
			BoardEnd,
			BattleStart,
			WarStart,
			WarPost,
			WarEnd,
			BattleProgressionHide,
			BattleEnd,
		}

		public eGameState m_state;
		public int m_playerArmySize;
		public int m_enemyArmySize;

		public EventGameState(eGameState in_state, int in_playerArmySize = 0, int in_enemyArmySize = 0) : base(eEvent.GameState)
		{
			m_state = in_state;
			m_playerArmySize = in_playerArmySize;
			m_enemyArmySize = in_enemyArmySize;
		}
	}
}

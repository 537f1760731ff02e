namespace Briteto
{
	/// <summary>
	/// The outcome of a whole battle.
	/// </summary>
	public class EventBattleResult : Event
	{
		public eResult m_result;

		public EventBattleResult(eResult in_result) : base(eEvent.BattleResult)
		{
			m_result = in_result;
		}
	}
}

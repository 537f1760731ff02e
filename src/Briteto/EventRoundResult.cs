namespace Briteto
{
	/// <summary>
	/// The outcome of one round of a battle, with the progression base it was fought from.
	/// </summary>
	public class EventRoundResult : Event
	{
		public int m_round;
		public eResult m_result;

		public EventRoundResult(int in_round, eResult in_result) : base(eEvent.RoundResult)
		{
			m_round = in_round;
			m_result = in_result;
		}
	}
}

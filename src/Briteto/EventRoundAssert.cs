namespace Briteto
{
	/// <summary>
	/// The round the board starts; the post-round screen bases its progression bar on it.
	/// </summary>
	public class EventRoundAssert : Event
	{
		public int m_round;

		public EventRoundAssert(int in_round) : base(eEvent.RoundAssert)
		{
			m_round = in_round;
		}
	}
}

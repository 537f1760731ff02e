namespace Briteto
{
	/// <summary>
	/// The gold rush started, with the board time left.
	/// </summary>
	public class EventGoldRush : Event
	{
		public int m_multiplier;
		public float m_remainingTime;

		public EventGoldRush(int in_multiplier, float in_remainingTime) : base(eEvent.GoldRush)
		{
			m_multiplier = in_multiplier;
			m_remainingTime = in_remainingTime;
		}
	}
}

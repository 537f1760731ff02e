namespace Briteto
{
	/// <summary>
	/// Gold to add to the player's purse.
	/// </summary>
	public class EventGoldAdd : Event
	{
		public int m_gold;

		public EventGoldAdd(int in_gold) : base(eEvent.GoldAdd)
		{
			m_gold = in_gold;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// Gold won on the board (or by a fragment) that the post-round screen adds up.
	/// </summary>
	public class EventGoldAccum : Event
	{
		public int m_gold;
		public bool m_fromFragment;

		public EventGoldAccum(int in_gold, bool in_fromFragment) : base(eEvent.GoldAccum)
		{
			m_gold = in_gold;
			m_fromFragment = in_fromFragment;
		}
	}
}

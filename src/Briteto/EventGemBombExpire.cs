namespace Briteto
{
	/// <summary>
	/// A bomb gem left the board: exploded (true) or cleared before it went off (false).
	/// </summary>
	public class EventGemBombExpire : Event
	{
		public bool m_exploded;

		public EventGemBombExpire(bool in_exploded) : base(eEvent.GemBombExpire)
		{
			m_exploded = in_exploded;
		}
	}
}

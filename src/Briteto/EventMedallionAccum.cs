namespace Briteto
{
	/// <summary>
	/// Medallions won on the board that the post-round screen adds up.
	/// </summary>
	public class EventMedallionAccum : Event
	{
		public int m_medallion;

		public EventMedallionAccum(int in_medallion) : base(eEvent.MedallionAccum)
		{
			m_medallion = in_medallion;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// The gate of a region was beaten for the first time.
	/// </summary>
	public class EventGateBeat : Event
	{
		public eRegion m_region;

		public EventGateBeat(eRegion in_region) : base(eEvent.GateBeat)
		{
			m_region = in_region;
		}
	}
}

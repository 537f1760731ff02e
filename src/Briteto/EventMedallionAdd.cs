namespace Briteto
{
	/// <summary>
	/// Medallions to add. With m_setTargetMedallions the count rises towards the new total
	/// instead of jumping to it.
	/// </summary>
	public class EventMedallionAdd : Event
	{
		public int m_medallion;
		public bool m_setTargetMedallions;

		public EventMedallionAdd(int in_medallion, bool in_setTargetMedallions) : base(eEvent.MedallionAdd)
		{
			m_medallion = in_medallion;
			m_setTargetMedallions = in_setTargetMedallions;
		}
	}
}

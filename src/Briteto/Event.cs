namespace Briteto
{
	/// <summary>
	/// Something that happened, posted to EventManager and read by every listener that polls its
	/// kind. Kinds that carry data are subclasses; a plain Event carries only its kind.
	/// </summary>
	public class Event
	{
		public eEvent m_type;

		public Event(eEvent in_type)
		{
			m_type = in_type;
		}

		/// <summary>
		/// The event as the base type, for AddEvent and for handing on to listeners.
		/// </summary>
		public Event AsEvent
		{
			get { return this; }
		}
	}
}

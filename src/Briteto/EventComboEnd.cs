namespace Briteto
{
	/// <summary>
	/// The combo spree ended at this length.
	/// </summary>
	public class EventComboEnd : Event
	{
		public int m_comboSpree;

		public EventComboEnd(int in_comboSpree) : base(eEvent.ComboEnd)
		{
			m_comboSpree = in_comboSpree;
		}
	}
}

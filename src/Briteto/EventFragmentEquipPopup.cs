namespace Briteto
{
	/// <summary>
	/// The fragment equip popup is opened, closed or accepted with a fragment.
	/// </summary>
	public class EventFragmentEquipPopup : Event
	{
		public string m_fragLongId;
		public uiEventAction m_action;

		public EventFragmentEquipPopup(string in_fragLongId, uiEventAction in_action) : base(eEvent.FragmentPopUpMenu)
		{
			m_fragLongId = in_fragLongId;
			m_action = in_action;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// The buy popup was answered.
	/// </summary>
	public class EventPurchasePopup : Event
	{
		public uiEventAction m_action;
		public uiBuyPopup m_popup;

		public EventPurchasePopup(uiEventAction in_action, uiBuyPopup in_popup) : base(eEvent.PurchasePopup)
		{
			m_action = in_action;
			m_popup = in_popup;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// The shop is opened or closed.
	/// </summary>
	public class EventCashShop : Event
	{
		public ScreenShop.ShopType m_shopType;
		public uiEventAction m_action;

		public EventCashShop(ScreenShop.ShopType in_shopType, uiEventAction in_action) : base(eEvent.CashShop)
		{
			m_shopType = in_shopType;
			m_action = in_action;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// Medallions spent on a purchase; the locator names what was bought.
	/// </summary>
	public class EventMedallionSpend : Event
	{
		public int m_medallionCost;
		public string m_purchaseLocator;

		public EventMedallionSpend(int in_medallionCost, string in_purchaseLocator) : base(eEvent.MedallionSpend)
		{
			m_medallionCost = in_medallionCost;
			m_purchaseLocator = in_purchaseLocator;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// Asks the army for reinforcements: one unit of every colour when the class is None.
	/// </summary>
	public class EventReinforce : Event
	{
		public UnitClass m_heroReinforceClass;

		public EventReinforce(UnitClass in_heroReinforceClass) : base(eEvent.Reinforce)
		{
			m_heroReinforceClass = in_heroReinforceClass;
		}
	}
}

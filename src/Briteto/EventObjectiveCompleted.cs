namespace Briteto
{
	/// <summary>
	/// A battle objective was completed (its index in the battle).
	/// </summary>
	public class EventObjectiveCompleted : Event
	{
		public int m_objective;

		public EventObjectiveCompleted(int in_objective) : base(eEvent.ObjectiveCompleted)
		{
			m_objective = in_objective;
		}
	}
}

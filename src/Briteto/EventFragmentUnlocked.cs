namespace Briteto
{
	/// <summary>
	/// A fragment was found or bought.
	/// </summary>
	public class EventFragmentUnlocked : Event
	{
		public string m_longID;

		public EventFragmentUnlocked(string in_longID) : base(eEvent.FragmentUnlocked)
		{
			m_longID = in_longID;
		}
	}
}

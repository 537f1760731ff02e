namespace Briteto
{
	/// <summary>
	/// A fragment was selected in the library.
	/// </summary>
	public class EventFragmentLibrarySelect : Event
	{
		public string m_longID;

		public EventFragmentLibrarySelect(string in_longID) : base(eEvent.FragmentLibrarySelected)
		{
			m_longID = in_longID;
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// What happened to a popup or screen that an event reports.
	/// </summary>
	public enum uiEventAction
	{
		Opened,
		Closed,
		Accepted,
		Requested,
		Revived,
	}
}

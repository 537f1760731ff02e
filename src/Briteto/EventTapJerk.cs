namespace Briteto
{
	/// <summary>
	/// The hidden tap target was pressed.
	/// </summary>
	public class EventTapJerk : Event
	{
		public EventTapJerk() : base(eEvent.TapJerk)
		{
		}
	}
}

namespace Briteto
{
	/// <summary>
	/// Called back when something an event asked for has finished, e.g. a map move.
	/// </summary>
	public delegate void EventCallback();
}

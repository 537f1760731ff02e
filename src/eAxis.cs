/// <summary>
/// Horizontal and vertical axes, with None meaning neither.
/// </summary>
public enum eAxis
{
	None,
	Horizontal,
	Vertical,
}

/// <summary>
/// Gem kinds on the board. The six colours come first (0..5) with Orange the last colour, and
/// Count follows them: loops over the colours run to Count, and fragment colours at or above
/// Count (Rainbow, Destructible, Count itself) are the bought ones.
/// </summary>
public enum GemType
{
	Red,
	Green,
	Blue,
	Yellow,
	Purple,
	Orange,
	Count,
	Rainbow,
	Destructible,
	Time,
	Frozen,
	Goo,
}

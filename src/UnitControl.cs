/// <summary>
/// Which side controls a unit. Enemy is the AI side under another name.
/// </summary>
public enum UnitControl
{
	Player,
	AI,
	None,
	All,
	Both,
	Enemy = AI,
}

/// <summary>
/// Board rules a battle can switch on, shown as icons when a battle is inspected.
/// </summary>
public enum GameModifiers
{
	Time,
	Move,
	DirectionChanger,
	Holes,
	Goo,
	Bomb,
	Ice,
	Rock,
}

/// <summary>
/// What a gem carries besides its colour. Standard (no reward) is the default.
/// </summary>
public enum GemSubType
{
	Standard,
	Money,
	Medallion,
	AttackBuff,
	Bomb,
}

/// <summary>
/// Two values telling a melee attack from a ranged one.
/// </summary>
public enum AttackType
{
	Melee,
	Ranged,
}

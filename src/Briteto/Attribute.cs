namespace Briteto
{
	/// <summary>
	/// The unit stats an attribute bar shows, in the order of UnitManager's max-stat table. It
	/// lives in Briteto (where its only user is) so it does not hide System.Attribute.
	/// </summary>
	public enum Attribute
	{
		Attack,
		AttackSpeed,
		Health,
		MovementSpeed,
		Range,
		Wisdom,
		Accuracy,
		Count,
	}
}

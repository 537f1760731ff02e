/// <summary>
/// The pools of PoolManager. None is the unset value of a PoolObject.
/// </summary>
public enum InstanceType
{
	None,
	Corpse,
	Skill_Lightning,
	Skill_FireScorch,
	Skill_MeteoriteScorch,
	Arrow,
	BloodFloor,
	Unit_Skelly,
	Unit_Red,
	Unit_Green,
	Unit_Blue,
	Unit_Purple,
	Unit_Yellow,
	Unit_Cyan,
	Hero_Red,
	Hero_Green,
	Hero_Blue,
	Hero_Purple,
	Hero_Yellow,
	Hero_Cyan,
}

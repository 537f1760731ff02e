/// <summary>
/// Unit and hero classes. The order is relied on by value:
/// 0..5 are the six hero classes (User's allied-hero bits, the strength/weakness masks and the
/// per-hero arrays are indexed by the value), with Heavy the last of them;
/// HeroUnitClassCount (6) is both the count of hero classes and the skeleton class;
/// the bosses follow at 7..11 in the row order of Boss.m_bossSpells;
/// None (12) is the last entry of the 13-name caches in Extensions.
/// The values after None are markers and names only some files use.
/// </summary>
public enum UnitClass
{
	Swordman,
	Archer,
	Infantry,
	Lancer,
	Thrower,
	Heavy,
	HeroUnitClassCount,
	BossHammerHead,
	BossHighShaman,
	BossSiegeTower,
	BossSpikyBeast,
	BossWarlord,
	None,
	Golem,
	Fighter,
	Count,
	All,
	Mounted,
	Siege,
	Dreadnought,
}

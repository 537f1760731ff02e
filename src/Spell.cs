/// <summary>
/// Spells. The twelve player spells are 0..11 (the unlock mask keeps bit n for spell n and reads
/// back bits 0..11 only), with Fire 0 as the spell unlocked by default. None and the enemy-hero
/// spells lie above them and never enter the mask.
/// </summary>
public enum Spell
{
	Fire,
	Freeze,
	Lightning,
	Meteor,
	SummonSkeletons,
	Whirlwind,
	BlackHole,
	Gravity,
	Snowball,
	GaleForceWinds,
	FireRain,
	ChainLightning,
	None,
	Ritual,
	ArrowRain,
	RockSlide,
	Absorb,
	FireBomb,
}

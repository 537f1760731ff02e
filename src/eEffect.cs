/// <summary>
/// Status effects an Effectable can take.
/// </summary>
public enum eEffect
{
	Damage,
	Rage,
	Zap,
	Stun,
	Suck,
	Fear,
	Burn,
	Freeze,
	Gravity,
	Pushback,
	Pickup,
	Putdown,
	Explode,
	WWExplode,
	Knockback,
}

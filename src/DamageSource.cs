/// <summary>
/// The kind of hit a Damage comes from.
/// </summary>
public enum DamageSource
{
	Slash,
	Thrust,
	Blunt,
	Projectile,
	Spell,
}

namespace Briteto
{
	/// <summary>
	/// A projectile was fired.
	/// </summary>
	public class EventProjectileShot : Event
	{
		public Projectile m_projectileComponent;

		public EventProjectileShot(Projectile in_projectile) : base(eEvent.ProjectileShot)
		{
			m_projectileComponent = in_projectile;
		}
	}
}

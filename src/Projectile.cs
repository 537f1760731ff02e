using UnityEngine;

/// <summary>
/// An arrow or a thrown weapon. It flies in an arc to its target (following it as it moves) and
/// hits it on arrival: the target takes the shooter's damage, rolled against the shooter's
/// accuracy. The projectile then shows its hit sprite for a moment and goes back to the pool.
/// Fire arrows also set the target burning; explosive ones throw it. Wind pushes it back along
/// its way.
/// </summary>
public class Projectile : MonoBehaviour
{
	// World units per second along the ground, and the arc's height per unit of distance.
	public float m_speed = 8.0f;
	public float m_arcHeight = 0.15f;
	// Degrees per second a spinning projectile turns.
	public float m_spinSpeed = 720.0f;
	// Seconds the hit sprite stays before the projectile goes back to the pool.
	public float m_hitTime = 0.5f;
	// Distance within which the target is hit on arrival.
	public float m_hitDistance = 0.75f;
	// Seconds a fire arrow sets its target burning.
	public float m_burnTime = 3.0f;

	public Entity m_owner;
	public float m_accuracy;
	public float m_damage;
	public SpriteRenderer m_sprite;
	public Sprite m_spriteHit;
	public bool m_rotateDir = true;

	private Unit m_target;
	private Vector3 m_start;
	private Vector3 m_end;
	private float m_flightTime = 1.0f;
	private float m_time = 0.0f;
	private bool m_fire = false;
	private bool m_explosive = false;
	private bool m_spinning = false;
	private bool m_hit = false;
	private float m_returnTime = 0.0f;
	private float m_wind = 0.0f;
	private float m_windOffset = 0.0f;

	public Unit Target
	{
		set
		{
			m_target = value;
			m_start = transform.position;
			m_end = value != null ? value.transform.position : m_start;
			m_time = 0.0f;
			m_windOffset = 0.0f;
			m_flightTime = Mathf.Max(Vector2.Distance(m_start, m_end) / m_speed, 0.1f);
		}
	}

	public void SetFire()
	{
		m_fire = true;
	}

	public void SetExplosive()
	{
		m_explosive = true;
	}

	public void SetSpinning(bool spinning)
	{
		m_spinning = spinning;
	}

	/// <summary>
	/// Wind of this force (0 for none) pushes the projectile back against its flight, a tenth of
	/// the force in units per second.
	/// </summary>
	public void ApplyWindForce(float force)
	{
		m_wind = force;
	}

	/// <summary>
	/// Hits the object's unit, once.
	/// </summary>
	public void HitTarget(GameObject target)
	{
		if (m_hit)
			return;

		m_hit = true;
		m_returnTime = Time.time + m_hitTime;

		if (m_spriteHit != null)
			m_sprite.sprite = m_spriteHit;

		Unit unit = target.GetComponentInParent<Unit>();
		if (unit == null || !unit.Alive)
			return;

		unit.Damage(new Damage(m_damage, m_accuracy, DamageSource.Projectile, m_owner));

		if (m_fire)
			unit.Effectable.ApplyEffect(new Effect(eEffect.Burn, Vector3.zero, 1.0f, m_burnTime, m_owner.Unit.Controller), transform.position);

		if (m_explosive)
		{
			unit.Effectable.ApplyEffect(new Effect(eEffect.Explode, Vector3.zero, 1.0f), transform.position);

			GameObject fx = PoolManager.Instance.Get("Effect_Explosion");
			if (fx)
			{
				Vector3 pos = transform.position;
				fx.transform.position = new Vector3(pos.x, pos.y, GameManager.EffectsZ);
			}
		}
	}

	/// <summary>
	/// Called by the pool when the projectile comes back.
	/// </summary>
	public void Reset()
	{
		m_target = null;
		m_owner = null;
		m_fire = false;
		m_explosive = false;
		m_spinning = false;
		m_hit = false;
		m_wind = 0.0f;
		m_windOffset = 0.0f;
		m_time = 0.0f;
	}

	void Update()
	{
		if (m_hit)
		{
			if (Time.time >= m_returnTime)
				PoolManager.Instance.Return(gameObject);
			return;
		}

		// A live target is followed; a dead one leaves the arrow flying to where it last stood.
		if (m_target != null && m_target.Alive)
			m_end = m_target.transform.position;

		m_time += Time.deltaTime;
		float f = Mathf.Clamp01(m_time / m_flightTime);

		Vector3 way = m_end - m_start;
		float dirX = way.x >= 0.0f ? 1.0f : -1.0f;
		m_windOffset -= dirX * m_wind * 0.1f * Time.deltaTime;

		Vector3 pos = Vector3.Lerp(m_start, m_end, f);
		pos.x += m_windOffset;
		pos.y += m_arcHeight * way.magnitude * 4.0f * f * (1.0f - f);
		pos.z = transform.position.z;

		Vector3 step = pos - transform.position;
		transform.position = pos;

		if (m_spinning)
		{
			transform.Rotate(Vector3.forward, (m_rotateDir ? -m_spinSpeed : m_spinSpeed) * Time.deltaTime);
		}
		else if (step.sqrMagnitude > 0.0f)
		{
			transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(step.y, step.x) * Mathf.Rad2Deg, Vector3.forward);
		}

		if (f >= 1.0f)
			Land();
	}

	private void Land()
	{
		if (m_target != null && m_target.Alive && Vector2.Distance(transform.position, m_target.transform.position) <= m_hitDistance)
		{
			HitTarget(m_target.gameObject);
		}
		else
		{
			// A miss sticks in the ground.
			m_hit = true;
			m_returnTime = Time.time + m_hitTime;
		}
	}
}

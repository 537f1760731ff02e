using UnityEngine;

/// <summary>
/// Sits beside an Animator and hands that animation's events on to the unit it plays for: the
/// model of a unit (Attack, Shoot, CastSpell and the boss moves) or a spawn effect (Spawn).
/// The death clip drops the unit's skull (a pooled "Corpse") with SpawnSkull.
/// </summary>
public class AnimationManager : MonoBehaviour
{
	private Unit m_unit = null;

	public void SetUnit(Unit unit)
	{
		m_unit = unit;
	}

	#region Animation events

	public void Attack()
	{
		if (m_unit)
			m_unit.Attack();
	}

	public void Shoot()
	{
		if (m_unit)
			m_unit.Shoot();
	}

	public void CastSpell()
	{
		if (m_unit)
			m_unit.CastSpell();
	}

	public void StartSpellCast()
	{
		if (m_unit && m_unit.Boss)
			m_unit.Boss.StartSpellCast();
	}

	public void DoKnockback(float knockbackPotency)
	{
		if (m_unit && m_unit.Boss)
			m_unit.Boss.DoKnockback(knockbackPotency);
	}

	public void BossHighShamanAttack()
	{
		if (m_unit && m_unit.Boss)
			m_unit.Boss.BossHighShamanAttack();
	}

	public void BossSpikyBeastCharge()
	{
		if (m_unit && m_unit.Boss)
			m_unit.Boss.BossSpikyBeastCharge();
	}

	/// <summary>
	/// The spawn effect has reached the moment the unit appears; the effect lets go of it.
	/// </summary>
	public void Spawn()
	{
		if (m_unit)
			m_unit.Spawn();

		m_unit = null;
	}

	/// <summary>
	/// Drops the skull; it plays its own first clip (it pops up).
	/// </summary>
	public void SpawnSkull()
	{
		DropSkull();
	}

	#endregion

	/// <summary>
	/// Drops the skull with no pop-up: it lies there at once.
	/// </summary>
	public void SpawnSkullWithoutAnim()
	{
		GameObject corpse = DropSkull();
		if (corpse)
		{
			Animator animator = corpse.GetComponent<Animator>();
			if (animator)
				animator.Play("Idle", 0, 0.0f);
		}
	}

	private GameObject DropSkull()
	{
		if (m_unit == null)
			return null;

		GameObject obj = PoolManager.Instance.Get("Corpse");
		if (obj == null)
			return null;

		Vector3 pos = m_unit.transform.position;
		obj.transform.position = new Vector3(pos.x, pos.y, Skill.Z_POS_DEBRIS);

		Corpse corpse = obj.GetComponent<Corpse>();
		corpse.SetControl(m_unit.Controller);

		ArmyManager armyManager = ArmyManager.Instance;
		if (!armyManager.m_corpses.Contains(corpse))
			armyManager.m_corpses.Add(corpse);

		return obj;
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One unit's stats: the sheet values set by UnitManager.GetStats, the buffs laid on top of them
/// (kill buffs, rage, combat fragments) and the getters the combat code reads.
/// Buffs are fractions added up per stat: 0.2 is +20%, and a later -0.2 takes it off again.
/// </summary>
[System.Serializable]
public class Stats
{
	public enum Stat
	{
		All,
		Accuracy,
		AttackSpeed,
		Health,
		MoveSpeed,
		Range,
		Strength
	}

	/// <summary>
	/// A value with a base: SetValue sets both, writing value changes only the current one (a
	/// stun sets move speed to 0) and ResetValue goes back to the base.
	/// </summary>
	[System.Serializable]
	public class StatValue
	{
		public float value = 0.0f;
		private float m_base = 0.0f;

		public void SetValue(float in_value)
		{
			m_base = in_value;
			value = in_value;
		}

		public void ResetValue()
		{
			value = m_base;
		}
	}

	public UnitClass m_class = UnitClass.None;
	public UnitControl m_control = UnitControl.Player;
	public AttackType m_attackType = AttackType.Melee;

	public int m_level = 1;
	public int m_comboLevel = 1;

	public float m_health = 0.0f;
	public float m_healthM = 0.0f;
	public float m_attack = 0.0f;
	public float m_attackDistance = 0.0f;
	public float m_viewDistance = 0.0f;
	public float m_areaOfEffect = 0.0f;
	public float m_accuracy = 0.0f;
	public float m_wisdom = 0.0f;

	// Time (Time.time) from which the next attack may start.
	public float m_attackCD = 0.0f;

	// Seconds between attacks, and world units per second.
	public StatValue m_attackSpeed = new StatValue();
	public StatValue m_moveSpeed = new StatValue();

	public Color m_colour = Color.white;
	public Vector3 m_scale = Vector3.one;

	private float m_accuracyBuff = 0.0f;
	private float m_attackSpeedBuff = 0.0f;
	private float m_moveSpeedBuff = 0.0f;
	private float m_rangeBuff = 0.0f;
	private float m_strengthBuff = 0.0f;

	private class DelayedBuff
	{
		public Stat stat;
		public float amount;
		public float time;
	}

	// Buffs given with a delay wait here until Time.time reaches their time.
	private List<DelayedBuff> m_delayedBuffs = new List<DelayedBuff>();

	public float Strength
	{
		get { ApplyDelayedBuffs(); return m_attack * (1.0f + m_strengthBuff); }
	}

	/// <summary>
	/// A percentage: Damage rolls 0..100 against it.
	/// </summary>
	public float Accuracy
	{
		get { ApplyDelayedBuffs(); return m_accuracy * (1.0f + m_accuracyBuff); }
	}

	public float Range
	{
		get { ApplyDelayedBuffs(); return m_attackDistance * (1.0f + m_rangeBuff); }
	}

	public float Speed
	{
		get { ApplyDelayedBuffs(); return m_moveSpeed.value * (1.0f + m_moveSpeedBuff); }
	}

	/// <summary>
	/// The wait between attacks, so a buff shortens it: +100% halves the wait.
	/// </summary>
	public float AttackSpeed
	{
		get { ApplyDelayedBuffs(); return m_attackSpeed.value / Mathf.Max(1.0f + m_attackSpeedBuff, 0.1f); }
	}

	public float Wisdom
	{
		get { return m_wisdom; }
	}

	/// <summary>
	/// Adds amount (a fraction) to the stat's buff, or to every stat for All. Health is raised at
	/// once, maximum and current together. With a delay the buff waits that many seconds.
	/// </summary>
	public void Buff(Stat in_stat, float in_amount, float in_delay)
	{
		if (in_delay > 0.0f)
		{
			DelayedBuff buff = new DelayedBuff();
			buff.stat = in_stat;
			buff.amount = in_amount;
			buff.time = Time.time + in_delay;
			m_delayedBuffs.Add(buff);
			return;
		}

		switch (in_stat)
		{
			case Stat.All:
				Buff(Stat.Accuracy, in_amount, 0.0f);
				Buff(Stat.AttackSpeed, in_amount, 0.0f);
				Buff(Stat.Health, in_amount, 0.0f);
				Buff(Stat.MoveSpeed, in_amount, 0.0f);
				Buff(Stat.Range, in_amount, 0.0f);
				Buff(Stat.Strength, in_amount, 0.0f);
				break;
			case Stat.Accuracy:
				m_accuracyBuff += in_amount;
				break;
			case Stat.AttackSpeed:
				m_attackSpeedBuff += in_amount;
				break;
			case Stat.Health:
				// Scaling both keeps the unit's share of health: a rage that ends takes back about
				// what it gave and never kills.
				m_healthM *= (1.0f + in_amount);
				m_health *= (1.0f + in_amount);
				break;
			case Stat.MoveSpeed:
				m_moveSpeedBuff += in_amount;
				break;
			case Stat.Range:
				m_rangeBuff += in_amount;
				break;
			case Stat.Strength:
				m_strengthBuff += in_amount;
				break;
		}
	}

	private void ApplyDelayedBuffs()
	{
		if (m_delayedBuffs.Count == 0)
			return;

		for (int i = m_delayedBuffs.Count - 1; i >= 0; i--)
		{
			DelayedBuff buff = m_delayedBuffs[i];
			if (Time.time >= buff.time)
			{
				m_delayedBuffs.RemoveAt(i);
				Buff(buff.stat, buff.amount, 0.0f);
			}
		}
	}
}

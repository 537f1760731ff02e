using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;

// Faults of the status effects, the skills that lay them and the fragments' data, each through
// the code that went wrong.
public class EffectSkillFaultTests : SceneTest
{
	// Enemy units spawned once the offline profile has loaded, as ArmyManager spawns them;
	// returned once their spawn effect has brought them alive.
	static Unit[] Spawn(params UnitClass[] classes)
	{
		Engine.RunSeconds(3);
		ArmyManager army = ArmyManager.Instance;
		List<Unit> spawned = new List<Unit>();
		foreach (UnitClass c in classes)
		{
			army.SpawnUnit(false, c, 3, false, 1);
			spawned.Add(army.m_enemyArmy.Last());
		}
		Engine.RunSeconds(1);
		Assert.All(spawned, s => Assert.True(s.Alive));
		return spawned.ToArray();
	}

	// The first battle entered from the map, its board's countdown run out: the armies building,
	// the field's bounds set.
	static void EnterBattle()
	{
		Engine.RunSeconds(3);
		Accept(0);
		Program.Click("ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(2);
	}

	// A spell from its pool, put at a point and cast for the player.
	static T Cast<T>(string pool, Vector3 at) where T : Skill
	{
		T skill = PoolManager.Instance.Get(pool).GetComponent<T>();
		skill.transform.position = new Vector3(at.x, at.y, -9f);
		skill.Cast(UnitControl.Player);
		return skill;
	}

	static int SpellHits(Unit u)
	{
		return u.m_damageHistory.Count(d => d.m_type == DamageSource.Spell);
	}

	[Fact]
	public void AChargingBossIsStillHurtByADamageSpell()
	{
		Engine.RunSeconds(3);
		// The first battle led by the spiky beast, fought to its face-off.
		Battle battle = ScreenMap.Instance.GetNode(0).m_battle;
		battle.m_hero.m_class = UnitClass.BossSpikyBeast;
		battle.m_rounds[0].m_roundTime = 5;
		Accept(0);
		Program.Click("ScreenPrebattle/Button_Battle");
		ArmyManager army = ArmyManager.Instance;
		Assert.True(RunUntil(() => army.m_enemyLeaders.OfType<Boss>().Any(), 60f));
		Boss boss = army.m_enemyLeaders.OfType<Boss>().Single();
		Engine.RunSeconds(1);
		// Its Charge clip's event starts the charge; Fire's Damage (15) lands on it meanwhile.
		boss.BossSpikyBeastCharge();
		float health = boss.Stats.m_health;
		boss.Effectable.ApplyEffect(new Effect(eEffect.Damage, Vector3.zero, 15f, 0f, UnitControl.Player), boss.Position);
		Assert.Equal(health - 15f, boss.Stats.m_health, 3);
	}

	[Fact]
	public void AChainCastWhereNoUnitStandsHitsNobody()
	{
		Unit[] u = Spawn(UnitClass.Swordman, UnitClass.Archer, UnitClass.Heavy);
		for (int i = 0; i < u.Length; i++)
			u[i].transform.position = new Vector3(i, -1f, 0f);
		// The first cast hits the three, one after another.
		SkillChain first = Cast<SkillChain>("Spell_ChainLightning", u[0].Position);
		Engine.RunSeconds(3);
		Assert.All(u, v => Assert.Equal(1, SpellHits(v)));
		// The same pooled chain (the pool hands out its two in turn) cast on empty ground.
		PoolManager.Instance.Get("Spell_ChainLightning");
		SkillChain second = Cast<SkillChain>("Spell_ChainLightning", new Vector3(-6f, 2f, 0f));
		Assert.Same(first, second);
		Engine.RunSeconds(3);
		Assert.All(u, v => Assert.Equal(1, SpellHits(v)));
	}

	[Fact]
	public void ASnowballWhoseTimeRunsOutPutsDownAndHurtsWhatItCarries()
	{
		EnterBattle();
		Unit u = Spawn(UnitClass.Swordman)[0];
		// A slow ball: its 4 s run out before it has rolled its distance.
		SkillRollUp ball = PoolManager.Instance.Get("Spell_Snowball").GetComponent<SkillRollUp>();
		ball.m_moveSpeed = 0.5f;
		u.transform.position = new Vector3(0f, 0f, 0f);
		ball.transform.position = new Vector3(0f, 0f, -9f);
		ball.Cast(UnitControl.Player);
		Engine.RunSeconds(1);
		Assert.True(u.Effectable.Airborne);
		Engine.RunSeconds(5);
		Assert.False(u.Effectable.Airborne);
		Assert.Equal(1, SpellHits(u));
	}

	[Fact]
	public void AWhirlwindLiftsAUnitFromWhereItStood()
	{
		Unit u = Spawn(UnitClass.Swordman)[0];
		// The whirlwind's centre 0.4 above the unit, which it catches at once.
		Cast<SkillWhirlwindParent>("Spell_Whirlwind", u.Position + new Vector3(0f, 0.4f, 0f));
		float y = 0f;
		Assert.True(RunUntil(() => { bool caught = u.Effectable.Airborne; if (!caught) y = u.Position.y; return caught; }, 2f));
		// Lifted a frame's rise (2 a second) from where it stood, not mirrored above the centre.
		Assert.InRange(u.Position.y, y, y + 0.1f);
	}

	[Fact]
	public void ASuckPullsAUnitAlongTheGroundAndNotDeeper()
	{
		Unit u = Spawn(UnitClass.Swordman)[0];
		// The depth a snowball leaves the units it carried at.
		u.transform.position = new Vector3(0f, -1f, -8f);
		// The black hole's Suck, 1.5 to the right.
		u.Effectable.ApplyEffect(new Effect(eEffect.Suck, Vector3.zero, 2f, 2f, UnitControl.Player), new Vector3(1.5f, -1f, -9f));
		Engine.RunSeconds(1.5f);
		Assert.True(u.transform.position.z > -8f);
	}

	[Fact]
	public void ADecimalPercentInTheFragmentsSheetReadsTheSameOnAGermanDevice()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			CombatEffect.DataType type;
			int whole;
			float fraction;
			new CombatEffect().InterpretData("12.5%", out type, out whole, out fraction);
			Assert.Equal(0.125f, fraction, 5);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}
}

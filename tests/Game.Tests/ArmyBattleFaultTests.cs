using System.Collections.Generic;
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;
using Event = Briteto.Event;

// Faults of the armies, the battles' saves and objectives, and the boss, each through the code
// that went wrong.
public partial class WarTests
{
	[Fact]
	public void InTheFaceOffAHeroWalksAtItsOwnSpeed()
	{
		EnterBattle();
		ArmyManager army = ArmyManager.Instance;
		Hero hero = army.m_playerHeroes[0];
		// Merged into the army at the board's end, the hero walks out to face the enemy's leader.
		Assert.True(RunUntil(() => army.m_army.Contains(hero) && hero.m_curState == Unit.State.Moving, 60f));
		Vector3 before = hero.Position;
		Engine.Step();
		Assert.InRange(Vector3.Distance(before, hero.Position), 0f, hero.Stats.Speed * Time.deltaTime + 0.001f);
	}

	[Fact]
	public void AFragmentsTwoRepeatingTimeEffectsEachFireOncePerPeriod()
	{
		LoadProfile();
		// A combat fragment's sheet row with two effects "every second, drop 1 gold", on the
		// selected hero.
		string[] effect = { "timerep", "1s", "dropgold", "1", "", "", "", "", "good", "all" };
		User.Instance.EquipFragment(new CombatFragment(new[] { "T001", "Twice", "", "red", "0", "90", "-1" }.Concat(effect).Concat(effect).ToArray()));
		Accept(0);
		Program.Click("ScreenPrebattle/Button_Battle");
		ArmyManager army = ArmyManager.Instance;
		Assert.True(RunUntil(() => army.InWar, 60f));
		// In the war the gold is kept for the results panel.
		List<Event> paid = RunUntil(eEvent.RoundResult, 3.5f, eEvent.GoldAccum);
		Assert.Equal(6, paid.OfType<EventGoldAccum>().Count(g => g.m_fromFragment));
	}

	[Fact]
	public void KillsInQuickSuccessionMakeAChainKill()
	{
		LoadProfile();
		Accept(0);
		Objective chain = User.Instance.m_currentBattle.m_objectives[0];
		chain.m_action = Objective.Action.ChainKill;
		chain.m_object = Objective.Objects.All;
		chain.m_objectType = Objective.ObjectType.Unit;
		chain.m_aim = 3;
		chain.m_time = 10f;
		// Three enemy units killed a second apart: a chain of three within ten seconds.
		foreach (Unit u in Spawn((false, UnitClass.Swordman), (false, UnitClass.Swordman), (false, UnitClass.Swordman)))
		{
			u.Damage(new Damage(10000f, 100f, DamageSource.Slash));
			Engine.RunSeconds(1f);
		}
		Engine.RunSeconds(1f);
		Assert.Equal(3, chain.m_value);
	}

	[Fact]
	public void AGemStillCountsForABreakObjectiveAfterAnEarlierTimedOneHasRunOut()
	{
		LoadProfile();
		Battle battle = ScreenMap.Instance.GetNode(0).m_battle;
		Objective timed = battle.m_objectives[0], open = battle.m_objectives[1];
		timed.m_action = open.m_action = Objective.Action.BreakGem;
		timed.m_object = open.m_object = Objective.Objects.Gem_Red;
		timed.m_time = 1f;
		timed.m_startTime = Time.time;
		Engine.RunSeconds(1.5f);
		// A red gem breaks on the board, after the first objective's second has run out.
		battle.OnGemBreak(GemType.Red, GemSubType.Standard);
		Assert.Equal(0, timed.m_value);
		Assert.Equal(1, open.m_value);
	}

	[Fact]
	public void ANodeNeedingTwoUnlocksKeepsItsFirstOverASaveAndLoad()
	{
		LoadProfile();
		Battle battle = ScreenMap.Instance.GetNode(5).m_battle;
		battle.m_reqUnlocks = 2;
		// One of its two unlocks saved ("00001") and read back: the next unlock opens it.
		battle.Unlock(false, false);
		string save = battle.GetSaveRaw();
		battle.Reset();
		battle.Load(save);
		Assert.False(battle.IsUnlocked());
		battle.Unlock(false, false);
		Assert.True(battle.IsUnlocked());
	}

	// The spiky beast leads the first battle, from a boss prefab without the health bar its Start
	// allows and a model without the charge volume its Start warns of.
	[Fact]
	public void ABossWithoutItsBarOrChargeVolumeChargesAndGrowlsOncePerKnockback()
	{
		LoadProfile();
		Battle battle = ScreenMap.Instance.GetNode(0).m_battle;
		battle.m_hero.m_class = UnitClass.BossSpikyBeast;
		battle.m_rounds[0].m_roundTime = 5;
		PoolManager.Instance.GetComponentsInChildren<Boss>(true).Single().m_healthBar = null;
		foreach (Skeleton model in PoolManager.Instance.GetComponentsInChildren<Skeleton>(true))
			model.m_damageVolume = null;
		List<string> thrown = new List<string>();
		Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) thrown.Add(text); };
		Application.logMessageReceivedThreaded += log;
		Accept(0);
		Program.Click("ScreenPrebattle/Button_Battle");

		// Its first charge in the war, cut short at the charge's end point.
		ArmyManager army = ArmyManager.Instance;
		Assert.True(RunUntil(() => army.InWar, 90f));
		Boss boss = army.m_enemyLeaders.OfType<Boss>().Single();
		Assert.True(RunUntil(() => boss.m_curState == Unit.State.Charge, 10f));
		boss.transform.position = boss.Destination;
		Assert.True(RunUntil(() => boss.m_curState != Unit.State.Charge, 1f));

		// A hit to 70 % health: one knockback, one growl.
		boss.Damage(new Damage(boss.Stats.m_health - boss.Stats.m_healthM * 0.7f, 100f, DamageSource.Spell, null));
		List<Event> heard = RunUntil(eEvent.RoundResult, 1f, eEvent.Audio);
		Assert.Single(heard.OfType<EventAudio>(), a => a.m_eventName == "Dialog/Battle/Boss/Growl");
		Application.logMessageReceivedThreaded -= log;
		Assert.Empty(thrown);
	}
}

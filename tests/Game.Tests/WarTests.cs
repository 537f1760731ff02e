using System.Collections.Generic;
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;
using Event = Briteto.Event;

// The war: armies spawned through ArmyManager's events fight on the frame loop to a
// result; then the rules the fights rest on.
public class WarTests : SceneTest
{
	const int Listener = 5005;

	// The profile loads once the connection check against the (offline) server address has
	// failed; the map has settled a moment later.
	static void LoadProfile()
	{
		Engine.RunSeconds(3);
		Assert.True(User.Instance.Loggedin);
	}

	// The player's way into the first battle: map node, inspect Start, prebattle Battle; the
	// board's countdown then runs out and ArmyManager starts building the armies.
	static void EnterBattle()
	{
		LoadProfile();
		Accept(0);
		Program.Click("ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(5);
	}

	// Steps frames until an event of the kind `until` is posted (at most `seconds`), keeping every
	// event of the kinds asked for.
	static List<Event> RunUntil(eEvent until, float seconds, params eEvent[] kinds)
	{
		List<Event> seen = new List<Event>();
		EventManager events = EventManager.Instance;
		for (float t = 0; t < seconds; t += Engine.FrameTime)
		{
			Engine.Step();
			foreach (eEvent kind in kinds.Append(until))
				while (events.HasEvent(kind, Listener))
					seen.Add(events.NextEvent(kind, Listener));
			if (seen.Any(e => e.m_type == until))
				break;
		}
		return seen;
	}

	// Units spawned outside a battle (map screen, armies building) as ArmyManager spawns them;
	// returned once their spawn effect has brought them alive.
	static Unit[] Spawn(params (bool player, UnitClass unitClass)[] units)
	{
		ArmyManager army = ArmyManager.Instance;
		List<Unit> spawned = new List<Unit>();
		foreach (var u in units)
		{
			army.SpawnUnit(u.player, u.unitClass, 3, false, 1);
			spawned.Add((u.player ? army.m_army : army.m_enemyArmy).Last());
		}
		Engine.RunSeconds(1);
		Assert.All(spawned, s => Assert.True(s.Alive));
		return spawned.ToArray();
	}

	[Fact]
	public void AWarBetweenArmiesSpawnedByEventsEndsWithTheRoundResult()
	{
		EnterBattle();
		for (int i = 0; i < 4; i++)
			EventManager.Instance.AddEvent(new EventGemCombo(GemType.Red, 4, 0, true, false, false, 1));

		List<Event> seen = RunUntil(eEvent.RoundResult, 90f, eEvent.GameState);
		// The player's hero and four combos against the battle's leader and its three units.
		EventGameState warStart = seen.OfType<EventGameState>().Single(e => e.m_state == EventGameState.eGameState.WarStart);
		Assert.Equal(5, warStart.m_playerArmySize);
		Assert.Equal(4, warStart.m_enemyArmySize);

		ArmyManager army = ArmyManager.Instance;
		EventRoundResult result = seen.OfType<EventRoundResult>().Single();
		Assert.Equal(eResult.VictoryPlayer, result.m_result);
		Assert.Empty(army.m_enemyArmy);
		Assert.NotEmpty(army.m_army);
		Assert.True(army.WarOver);

		// The result screen passes the round's result on as the battle's.
		List<Event> after = RunUntil(eEvent.BattleResult, 1f);
		Assert.Equal(eResult.Won, after.OfType<EventBattleResult>().Single().m_result);
	}

	[Fact]
	public void AnEnemyHeroCastsItsSpellOnThePlayersArmy()
	{
		EnterBattle();
		// A thrower hero joins the enemy; its spell is the meteor.
		EventManager.Instance.AddEvent(new EventHeroSpawn(UnitClass.Thrower, 1, UnitControl.AI));
		for (int i = 0; i < 4; i++)
			EventManager.Instance.AddEvent(new EventGemCombo(GemType.Red, 4, 0, true, false, false, 1));

		List<Event> seen = RunUntil(eEvent.SpellCast, 60f, eEvent.GameState);
		Assert.Contains(seen, e => e is EventGameState s && s.m_state == EventGameState.eGameState.WarStart);
		EventSpellCast cast = seen.OfType<EventSpellCast>().Single();
		Assert.Equal(Spell.Meteor, cast.m_spell);
		Assert.Equal(UnitControl.AI, cast.m_controller);

		// The meteor lands after its star intro and strikes the player's units under it.
		ArmyManager army = ArmyManager.Instance;
		Assert.DoesNotContain(army.m_army, u => u.m_damageHistory.Any(d => d.m_type == DamageSource.Spell));
		Engine.RunSeconds(1);
		Assert.Contains(army.m_army, u => u.m_damageHistory.Any(d => d.m_type == DamageSource.Spell));
		Assert.DoesNotContain(army.m_enemyArmy, u => u.m_damageHistory.Any(d => d.m_type == DamageSource.Spell));
	}

	[Fact]
	public void ClassStrengthsAndWeaknessesFromTheStatsSheetScaleTheDamage()
	{
		LoadProfile();
		Unit[] u = Spawn((true, UnitClass.Swordman), (false, UnitClass.Thrower), (false, UnitClass.Heavy), (false, UnitClass.Archer));
		Unit swordman = u[0];
		// UnitStats.csv: a swordman is strong against throwers, weak against heavies, even with archers.
		float[] factors = { 1.5f, 0.5f, 1f };
		for (int i = 0; i < factors.Length; i++)
		{
			Unit victim = u[i + 1];
			float health = victim.Stats.m_health;
			victim.Damage(new Damage(swordman.Stats.Strength, 100f, swordman.Class.AsDamageSource(), swordman));
			Assert.Equal(health - swordman.Stats.Strength * factors[i], victim.Stats.m_health, 3);
		}
	}

	[Fact]
	public void FreezeAndBurnHoldAUnitUntilTheirDurationEnds()
	{
		LoadProfile();
		Unit[] u = Spawn((false, UnitClass.Swordman), (false, UnitClass.Archer));
		Effectable frozen = u[0].Effectable, burning = u[1].Effectable;
		float health = u[0].Stats.m_health;

		frozen.ApplyEffect(new Effect(eEffect.Freeze, Vector3.zero, 10f, 2f, UnitControl.Player), u[0].Position);
		burning.ApplyEffect(new Effect(eEffect.Burn, Vector3.zero, 3f, 2f, UnitControl.Player), u[1].Position);
		Assert.True(frozen.Frozen);
		Assert.Equal(0f, u[0].Animator.speed);
		Assert.True(burning.Burning);
		Assert.Single(u[1].GetComponentsInChildren<PoolObject>(), p => p.name.StartsWith("Effect_Burning"));

		Engine.RunSeconds(1.5f);
		Assert.True(frozen.Frozen);
		Assert.True(burning.Burning);

		// Thawing deals the freeze's potency and lets the unit move again; the flames go back to the pool.
		Engine.RunSeconds(1f);
		Assert.False(frozen.Frozen);
		Assert.Equal(1f, u[0].Animator.speed);
		Assert.Equal(health - 10f, u[0].Stats.m_health, 3);
		Assert.False(burning.Burning);
		Assert.DoesNotContain(u[1].GetComponentsInChildren<PoolObject>(), p => p.name.StartsWith("Effect_Burning"));
		Assert.False(frozen.Any || burning.Any);
	}

	[Fact]
	public void AnEquippedCombatFragmentBuffsTheArmyAsUnitsSpawn()
	{
		LoadProfile();
		// Fragments.csv C001 "Sharpened Blades": passive, strength 20%, received by the player's swordsmen.
		User.Instance.EquipFragment(FragmentManager.Instance.GetFragment("C001"));
		Unit[] u = Spawn((true, UnitClass.Swordman), (true, UnitClass.Archer), (false, UnitClass.Swordman));
		float[] strength = u.Select(x => x.Stats.Strength).ToArray();

		Spawn((true, UnitClass.Infantry));
		Assert.Equal(strength[0] * 1.2f, u[0].Stats.Strength, 3);
		Assert.Equal(strength[1], u[1].Stats.Strength);
		Assert.Equal(strength[2], u[2].Stats.Strength);
	}
}

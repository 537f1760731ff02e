/*
 * Regression tests that drive the war and the match-three board through real play. Each test loads
 * a profile or starts a board, sets up units, effects or a gem layout, and advances the engine
 * clock. It then checks unit positions, whether units are alive, logged exceptions, or the events
 * a BoardWatch recorded. RunUntil waits for a condition with a time limit, and its result is
 * asserted wherever the wait itself is under test.
 */
using System.Collections.Generic;
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;
using Event = Briteto.Event;

// Faults of the war and the board, each through the code that went wrong.
public partial class WarTests
{
	[Fact]
	public void ABossBattleEndsInAResultWhenThePlayersHeroFallsInTheFaceOff()
	{
		LoadProfile();
		// The first battle led by the Forest Gate's boss; the player's hero dies as the boss comes out.
		Battle battle = ScreenMap.Instance.GetNode(0).m_battle;
		// Making the battle's hero a level 2 BossWarlord makes the boss the enemy leader; the 5 s
		// round brings the boss out soon.
		battle.m_hero.m_class = UnitClass.BossWarlord;
		battle.m_hero.m_level = 2;
		battle.m_rounds[0].m_roundTime = 5;
		Accept(0);
		Program.Click("ScreenPrebattle/Button_Battle");

		ArmyManager army = ArmyManager.Instance;
		// The heroes are only killed once a Boss stands among the enemy leaders, so the death
		// lands during the face-off.
		Assert.True(RunUntil(() => army.m_enemyLeaders.OfType<Boss>().Any(), 60f));
		// ToArray snapshots the heroes, so the loop is not disturbed if a killed hero leaves
		// m_playerHeroes.
		foreach (Hero hero in army.m_playerHeroes.ToArray())
			hero.Damage(new Damage(hero.Stats.m_healthM * 10f, 100f, DamageSource.Spell, null));
		// The test fails if the war never reaches WarOver after the heroes die, within 120 s.
		Assert.True(RunUntil(() => army.WarOver, 120f));
	}

	[Fact]
	public void AFreezeThatKillsOnThawLetsTheUnitDie()
	{
		LoadProfile();
		Unit u = Spawn((false, UnitClass.Swordman))[0];
		List<string> thrown = new List<string>();
		// Exceptions logged from any thread are collected, so an error thrown while the thaw kills
		// the unit is caught even though it does not stop the run.
		Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) thrown.Add(text); };
		Application.logMessageReceivedThreaded += log;
		// The freeze carries twice the unit's health, so its end must kill the unit.
		u.Effectable.ApplyEffect(new Effect(eEffect.Freeze, Vector3.zero, u.Stats.m_health * 2f, 1f, UnitControl.Player), u.Position);
		// The 1.5 s run outlasts the 1f passed as the freeze's fourth argument, so the thaw has
		// happened.
		Engine.RunSeconds(1.5f);
		// The handler is removed before the asserts, so a failing assert cannot leave it attached
		// to later tests.
		Application.logMessageReceivedThreaded -= log;
		Assert.False(u.Alive);
		Assert.Empty(thrown);
	}

	[Fact]
	public void APushSendsThePlayersUnitsToTheLeftAndTheEnemysToTheRight()
	{
		EnterBattle();
		Unit[] u = Spawn((true, UnitClass.Swordman), (false, UnitClass.Swordman));
		foreach (Unit v in u)
		{
			// Both units start at x = 0 with their own y and z, so the direction of the push shows
			// in the sign of x alone.
			v.transform.position = new Vector3(0f, v.Position.y, v.Position.z);
			v.Effectable.ApplyEffect(new Effect(eEffect.Pushback, Vector3.zero, 10f, 0.5f, UnitControl.AI), v.Position);
		}
		Engine.RunSeconds(0.25f);
		// u[0], spawned with true, is the player's unit. A margin of one unit past the start rules
		// out drift.
		Assert.True(u[0].Position.x < -1f);
		Assert.True(u[1].Position.x > 1f);
	}
}

public partial class BoardTests
{
	[Fact]
	public void AnOpeningBoardWithoutAMoveIsScrambledAndTheRoundStillStarts()
	{
		// The watcher is made before the battle starts, so it records the BoardReset raised while
		// the opening board is built.
		m_watch = new GameObject("BoardWatch").AddComponent<BoardWatch>();
		Engine.RunSeconds(3f);	// the offline sheet downloads failed: the bundled battles read again
		Round round = ScreenMap.Instance.GetNode(0).m_battle.m_rounds[0];
		round.m_pFreeze = 100;
		round.m_mFreeze = 36;
		Accept(0);
		// The seed is set after Accept and just before the click, so the opening board is drawn
		// from a known random state.
		UnityEngine.Random.InitState(2);	// a board of 36 ice without a move
		Program.Click("ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(1f);
		m_board = BoardManager.Instance;
		Assert.Contains(m_watch.Of<Event>(), e => e.m_type == eEvent.BoardReset);
		// Input opening within 20 s shows that the scramble did not stall the round.
		Assert.True(RunUntil(m_board.CanInput, 20f));
	}

	[Fact]
	public void ABoardLeftWithoutAMoveInTheRoundsLastMomentIsNotScrambled()
	{
		StartBoard(true, () => ScreenMap.Instance.GetNode(0).m_battle.m_rounds[0].m_roundTime = 5);
		// The round's end is reckoned from the moment StartBoard returns, using the 5 s set above.
		float end = Time.time + 5;
		m_spareMove = false;
		// The layout of ABoardLeftWithoutAMoveIsScrambledAndItsSpecialGemsStay, swiped 0.3 s before the end.
		Layout((0, 0, GemType.Red), (0, 1, GemType.Red), (0, 2, GemType.Time), (1, 2, GemType.Red),
			(0, 3, GemType.Frozen), (1, 0, GemType.Frozen), (1, 1, GemType.Frozen), (1, 3, GemType.Frozen), (2, 2, GemType.Frozen));
		RunUntil(() => Time.time >= end - 0.3f, 40f);
		// This swipe moves the red at (1,2) onto the Time gem at (0,2), which lines up three reds
		// in row 0. After the swap, only frozen gems and a lone red are left around, so no move
		// remains.
		Swipe(1, 2, 0, 2);
		Engine.RunSeconds(3f);
		Assert.Contains(m_watch.Of<EventGemCombo>(), e => e.m_isPlayer && e.m_gemType == GemType.Red);
		// The board has no move left, but the round ends within 0.3 s, so it must not be reset.
		Assert.DoesNotContain(m_watch.Of<Event>(), e => e.m_type == eEvent.BoardReset);
		Assert.Equal(1, BoardEnds());
	}

	[Fact]
	public void AMatchInTheLandedGemsIsCountedOnceWhateverTheirOrder()
	{
		StartBoard();
		// Column 0, rows 5-7: three reds, as a cascade lands them: the middle first, then its ends.
		Layout((3, 0, GemType.Orange), (2, 2, GemType.Orange), (5, 0, GemType.Red), (6, 0, GemType.Red), (7, 0, GemType.Red));
		// Three landed reds are added to the board's check list out of order, so the same run of
		// three can be found from its middle as well as from its ends.
		List<BattleGem> landed = m_board.GetGemList("check");
		landed.AddRange(new[] { Gem(6, 0), Gem(7, 0), Gem(5, 0) });
		Swipe(2, 2, 3, 2);
		Settle();
		// Exactly one red combo means the run was counted once, not once for each landed gem.
		Assert.Single(m_watch.Of<EventGemCombo>(), e => e.m_isPlayer && e.m_gemType == GemType.Red);
		Assert.Single(m_watch.Of<EventGemCombo>(), e => e.m_isPlayer && e.m_gemType == GemType.Orange);
	}
}

/*
 * Checks the shared vocabulary of events, hero classes and spell masks in the player's scene.
 * EventManager keeps a separate read position for each listener id and drops events by frame. User
 * stores allied heroes by class, and spells turn into a bit mask and back.
 */
using Briteto;
using UnityEngine;
using Xunit;
using Event = Briteto.Event;

// The events and the enum orders the game's parts share, in the player's scene.
public class VocabularyTests : SceneTest
{
	[Fact]
	public void EachListenerReadsEveryEventOnceInOrderUntilTheNextFrameDropsIt()
	{
		EventManager events = EventManager.Instance;
		events.AddEvent(new EventGemCombo(GemType.Red, 3, 1, true, false, false, 0).AsEvent);
		// One event is added through AsEvent and one directly, so both forms are queued the same
		// way.
		events.AddEvent(new EventGemCombo(GemType.Blue, 4, 2, false, false, false, 0));

		// Each listener reads both events on its own, so listener 1 reading them does not use them
		// up for listener 2.
		foreach (int listener in new[] { 1, 2 })
		{
			Assert.True(events.HasEvent(eEvent.GemCombo, listener));
			EventGemCombo first = events.NextEvent(eEvent.GemCombo, listener) as EventGemCombo;
			EventGemCombo second = events.NextEvent(eEvent.GemCombo, listener) as EventGemCombo;
			Assert.Equal(GemType.Red, first.m_gemType);
			Assert.Equal(4, second.m_combo);
			Assert.False(events.HasEvent(eEvent.GemCombo, listener));
		}
		Assert.False(events.HasEvent(eEvent.GemMatched, 1));

		// An event is dropped after the next frame.
		events.AddEvent(new Event(eEvent.BoardTimeFinish));
		Engine.RunFrames(1);
		Assert.True(events.HasEvent(eEvent.BoardTimeFinish, 1));
		Engine.RunFrames(1);
		// Listener 2 never read this event, yet it is gone after the second frame, so the event is
		// dropped whether or not it was read.
		Assert.False(events.HasEvent(eEvent.BoardTimeFinish, 2));
	}

	[Fact]
	public void HeroClassesAreTheUsersAlliedHeroBits()
	{
		User user = User.Instance;
		UnitClass[] heroes = { UnitClass.Swordman, UnitClass.Archer, UnitClass.Infantry, UnitClass.Lancer, UnitClass.Thrower, UnitClass.Heavy };
		foreach (UnitClass hero in heroes)
		{
			user.ResetAlliedHeroes();
			user.AddAlliedHero(hero);
			Assert.Contains(hero, user.Heroes);
			foreach (UnitClass other in heroes)
				if (other != hero && other != user.Heroes[0])
					Assert.DoesNotContain(other, user.Heroes);
		}
	}

	[Fact]
	public void PlayerSpellsSurviveTheUnlockMask()
	{
		Spell[] spells = { Spell.Fire, Spell.Freeze, Spell.Lightning, Spell.Meteor, Spell.SummonSkeletons, Spell.Whirlwind,
			Spell.BlackHole, Spell.Gravity, Spell.Snowball, Spell.GaleForceWinds, Spell.FireRain, Spell.ChainLightning };
		// The round trip gives back all twelve spells in the same order.
		Assert.Equal(spells, spells.AsBitMask().AsSpellArray());
		Assert.Equal(1, Spell.Fire.AsBitMask());
		// None maps to no bits and so to an empty array.
		Assert.Empty(Spell.None.AsBitMask().AsSpellArray());
	}
}

using Briteto;
using UnityEngine;
using Xunit;

// The scene's credits button and the results panel: its clip events count it up, and each battle
// has its own panel.
public class ResultsTests : SceneTest
{
	[Fact]
	public void TheMapsCreditsButtonRollsTheCredits()
	{
		Engine.RunSeconds(3);
		Program.Run("click ScreenMap/Button_Credits");
		Engine.RunSeconds(2);
		Assert.True(Credits.Instance.creditsGroup.activeSelf);
		Assert.True(Credits.Instance.scrollableContent.transform.childCount > 0);
	}

	// Node 0 from the map to its results, won (the war's end as ArmyManager posts it); once the
	// Archer unit is won, a tutorial message comes first.
	static BattleResultManager WinNode0(bool tutorial = false)
	{
		Accept(0);
		Program.Run("click ScreenPrebattle/Button_Battle");
		if (tutorial)
		{
			Program.Run("click uiPopupMessage(Clone)/Button_Accept");
			Engine.RunFrames(3);
			Program.Run("click ScreenPrebattle/Button_Battle");
		}
		Engine.RunSeconds(5);
		EventManager events = EventManager.Instance;
		events.AddEvent(new EventRoundResult(BattleProgressionManager.CurrentBase, eResult.Won).AsEvent);
		events.AddEvent(new EventGameState(EventGameState.eGameState.WarPost, 0, 3).AsEvent);
		BattleResultManager results = GameObject.Find("ScreenPostRound/BattleResults").GetComponent<BattleResultManager>();
		Assert.True(RunUntil(() => results.m_content.activeInHierarchy, 10));
		return results;
	}

	[Fact]
	public void TheResultsCountUpWithoutATap()
	{
		Engine.RunSeconds(3);
		BattleResultManager results = WinNode0();
		Engine.RunSeconds(8);
		Assert.True(int.Parse(results.m_goldText.text) > 0);
		Assert.Equal("0", results.m_medallionText.text);
	}

	[Fact]
	public void TheSecondBattleOfASessionHasFreshResults()
	{
		Engine.RunSeconds(3);
		WinNode0();
		Assert.True(RunUntil(() =>
		{
			Program.Run("key Escape");
			return GameManager.Instance.GameState == GameManager.eState.MainMenu;
		}, 20));
		Engine.RunSeconds(2);

		// A tap on the new panel before its entry clip ends skips the count for good; it does not
		// leave the battle, the next tap does.
		BattleResultManager results = WinNode0(true);
		Assert.Equal("", results.m_goldText.text);
		Program.Run("key Escape");
		Engine.RunSeconds(1);
		Assert.Equal(GameManager.eState.BattleGems, GameManager.Instance.GameState);
		string gold = results.m_goldText.text;
		Assert.True(int.Parse(gold) > 0);
		for (int i = 0; i < 16; i++)
		{
			Engine.RunSeconds(0.5f);
			Assert.Equal(gold, results.m_goldText.text);
		}
		Program.Run("key Escape");
		Assert.True(RunUntil(() => GameManager.Instance.GameState == GameManager.eState.MainMenu, 5));
	}

	// The won Archer unit is shown big, its model three times its size, until a tap gives the model
	// back to its pool.
	[Fact]
	public void AWonUnitShowsBigUntilATapGivesItsModelBack()
	{
		Engine.RunSeconds(3);
		uiUnlockBig unlock = WinNode0().m_unlockBig;
		Assert.True(RunUntil(() => unlock.m_unlocked != null && unlock.m_unlocked.activeInHierarchy, 20), "no unlock splash");
		GameObject model = unlock.m_unlocked;
		Assert.Same(unlock.m_unlockHolder, model.transform.parent);
		Assert.Equal(3f, model.transform.localScale.x);

		Program.Click("UnlockBig/ScreenFade");
		Engine.RunSeconds(1f);
		Assert.False(model.activeSelf);
		Assert.NotSame(unlock.m_unlockHolder, model.transform.parent);
	}
}

using System;
using Briteto;
using UnityEngine;
using Xunit;

// The player's loaded data and the sheets: a spell slot saved empty, a locked hero's selection, a
// hero's down time run out, a map with no playable node, a sheet's callback asked again and a
// translation trimmed from a cached sheet.
public class UserDataFaultTests : OnlineSceneTest
{
	static User Offline()
	{
		Join(null);
		Assert.True(RunUntil(() => User.Instance.Loggedin), "no offline load");
		return User.Instance;
	}

	[Fact]
	public void AnEmptySpellSlotIsFilledWithAnUnlockedSpellTheHeroHasNotEquipped()
	{
		// Fire and Freeze unlocked, three Swordman slots: Fire, none, and the third saved empty.
		PlayerPrefs.SetString("spellData", "3.3.1.1.1.1.1");
		PlayerPrefs.SetString("class_0", "1,1,0,0,12,-1,000");
		Assert.Equal(Spell.Freeze, Offline().GetSpell(2, UnitClass.Swordman));
	}

	[Fact]
	public void ALockedHeroIsNotSelected()
	{
		User user = Offline();
		EventManager.Instance.AddEvent(new EventHeroSelect(UnitClass.Archer, false).AsEvent);
		Engine.RunFrames(2);
		Assert.Equal(UnitClass.Swordman, user.m_selectedHero);
	}

	[Fact]
	public void AHeroWhoseDownTimeHasRunOutIsSelectableAgain()
	{
		PlayerPrefs.SetString("class_0", "1,1," + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60));
		Assert.Equal(UnitClass.Swordman, Offline().NextSelectableHero());
	}

	[Fact]
	public void TheNodeAfterTheCompletedOnesIsMadePlayableWhenNoneIs()
	{
		PlayerPrefs.SetString("maps0", "1112");
		Assert.Equal(1, Offline().GetFurthestNodeId());
	}

	[Fact]
	public void ASheetAskedAgainWithoutACallbackHandsItsDataToTheStoredOne()
	{
		Offline();
		LocalisationManager localisation = LocalisationManager.Instance;
		localisation.languageSelected = "fr";
		localisation.localFetcher.ReadData(null);
		Assert.Equal("Victoire !", localisation.GetString("ui_title_victory"));
	}

	[Fact]
	public void ACachedSheetRowWithoutItsLastTranslationStillReadsInThatLanguage()
	{
		string url = m_server.Url;
		m_server.Stop();
		PlayerPrefs.SetString("sheetFetcher_Localisation_data",
			"key,en-US,en-GB,fr^ui_title_victory,Victory!,Victory!,Victoire !^ui_title_defeat,Defeat,Defeat,^");
		Join(url);
		LocalisationManager.Instance.SetLanguage("fr");
		Assert.Equal("Victoire !", LocalisationManager.Instance.GetString("ui_title_victory"));
		Assert.Equal(string.Empty, LocalisationManager.Instance.GetString("ui_title_defeat"));
	}
}

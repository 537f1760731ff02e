using System;
using UnityEngine;
using Xunit;

// The battle inspect of a gate whose selected hero is knocked out: the unlock and the revive popup
// leave Start and the other heroes' icons as they should be.
public class InspectResultsFaultTests : SceneTest
{
	public InspectResultsFaultTests() : base(false)
	{
	}

	// Node 0 beaten with its three stars, the gate (node 11) open but not unlocked, the selected
	// Swordman hero knocked out for an hour, the Archer hero owned and ready; the gate inspected.
	static void InspectTheGate()
	{
		PlayerPrefs.SetString("maps0", "1112");
		PlayerPrefs.SetString("maps11", "0001");
		PlayerPrefs.SetString("class_0", "1,1," + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600));
		PlayerPrefs.SetString("class_1", "1,1,0");
		PlayerPrefs.SetInt("-2selectedHero", (int)UnitClass.Swordman);
		Scene.Build(null);
		Assert.True(RunUntil(() => User.Instance.Loggedin), "no offline load");
		Engine.RunSeconds(1);
		Program.Click("ScreenMap/Nodes/Node_11");
		Assert.Equal(UnitClass.Swordman, User.Instance.m_selectedHero);
	}

	static bool Clickable(string path)
	{
		GameObject go = GameObject.Find(path);
		return go != null && go.GetComponent<Collider>().enabled;
	}

	[Fact]
	public void UnlockingAGateLeavesStartClosedWhileTheHeroIsDown()
	{
		InspectTheGate();
		Program.Click("uiBattleInspect/Content/Button_Unlock");
		Assert.True(uiBattleInspect.Instance.m_battleInfo.m_gateUnlocked);
		Assert.False(Clickable("uiBattleInspect/Content/Button_Start"));
	}

	[Fact]
	public void ClosingTheReviveOnAGateGivesBackTheReadyHeroes()
	{
		InspectTheGate();
		Assert.True(Clickable("uiBattleInspect/Content/Heroes/Hero_Archer"));
		Program.Click("uiBattleInspect/Content/Button_Revive");
		Assert.False(Clickable("uiBattleInspect/Content/Heroes/Hero_Archer"));
		Program.Click("uiPopupReviveHero/Content/Button_Close");
		Assert.True(Clickable("uiBattleInspect/Content/Heroes/Hero_Archer"));
		Assert.False(Clickable("uiBattleInspect/Content/Heroes/Hero_Swordman"));
	}
}

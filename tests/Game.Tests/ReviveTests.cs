using System;
using UnityEngine;
using Xunit;

// The paid revive of a knocked-out hero: the battle inspect's revive button opens the revive popup,
// whose Revive spends the medallions, or opens the shop when they are too few.
public class ReviveTests : SceneTest
{
	public ReviveTests() : base(false)
	{
	}

	// The Swordman hero knocked out for two minutes, with these medallions; its battle inspected.
	static User KnockedOut(int medallions)
	{
		PlayerPrefs.SetString("class_0", "1,1," + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 120));
		PlayerPrefs.SetInt("medallion", medallions);
		Scene.Build(null);
		Assert.True(RunUntil(() => User.Instance.Loggedin), "no offline load");
		Engine.RunSeconds(1);
		Program.Click("ScreenMap/Nodes/Node_0");
		return User.Instance;
	}

	static bool Open(string path)
	{
		GameObject go = GameObject.Find(path);
		return go != null && go.GetComponent<Collider>().enabled;
	}

	[Fact]
	public void ReviveSpendsTheShownPriceAndOpensTheBattle()
	{
		User user = KnockedOut(100);
		int cost = user.HeroReviveCost(UnitClass.Swordman);
		Assert.False(Open("uiBattleInspect/Content/Button_Start"));
		Assert.Equal(cost.ToString(), GameObject.Find("uiBattleInspect/Content/Button_Revive/Label").GetComponent<tk2dTextMesh>().text);

		Program.Click("uiBattleInspect/Content/Button_Revive");
		Program.Click("uiPopupReviveHero/Content/Button_Revive");
		Engine.RunFrames(5);
		Assert.Equal(100 - cost, user.Medallions);
		Assert.Equal(0, user.HeroDownTime(UnitClass.Swordman));
		Assert.True(Open("uiBattleInspect/Content/Button_Start"));
		Assert.Null(GameObject.Find("uiBattleInspect/Content/Button_Revive"));
		Assert.Null(GameObject.Find("uiPopupReviveHero/Content"));
		Assert.Equal(100 - cost, PlayerPrefs.GetInt("medallion"));
		Assert.Equal("0", PlayerPrefs.GetString("class_0").Split(',')[2]);
	}

	[Fact]
	public void TooFewMedallionsOpenTheShopAndSpendNothing()
	{
		User user = KnockedOut(10);
		Program.Click("uiBattleInspect/Content/Button_Revive");
		Program.Click("uiPopupReviveHero/Content/Button_Revive");
		Assert.True(GameObject.Find("ScreenShop/Content") != null);
		Assert.Null(GameObject.Find("uiPopupReviveHero/Content"));
		Assert.Equal(10, user.Medallions);
		Assert.True(user.HeroDownTime(UnitClass.Swordman) > 0);
	}
}

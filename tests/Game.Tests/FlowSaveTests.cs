using System;
using System.Collections.Generic;
using Briteto;
using UnityEngine;
using Xunit;

// The player's profile across loads: the map's progress over a sheet read again and a server copy
// that replaces an offline start, a knocked-out hero's down time in the offline save, and the
// sixth start of a day once online.
public class FlowSaveTests : OnlineSceneTest
{
	// An offline-only profile (id -2) that has won node 0 with three stars, so node 1 is open.
	static void WonFirstNode()
	{
		PlayerPrefs.SetInt("playerID", -2);
		PlayerPrefs.SetString("maps0", "1112");
		PlayerPrefs.SetString("maps1", "0001");
	}

	static bool Loaded()
	{
		return User.Instance.Loggedin;
	}

	[Fact]
	public void TheMapSheetReadAgainWhenTheServerIsDownKeepsTheMapsProgress()
	{
		string url = m_server.Url;
		m_server.Stop();
		WonFirstNode();
		Scene.Build(url);
		Battle[] first = BattleManager.Instance.battles;
		Assert.True(RunUntil(Loaded), "no offline load");
		// The failed download has handed the bundled sheet over again, after the profile's load.
		Engine.RunFrames(2);
		Assert.NotSame(first, BattleManager.Instance.battles);

		Assert.True(ScreenMap.Instance.GetNode(0).m_battle.HasBeenBeat());
		Assert.True(ScreenMap.Instance.GetNode(1).IsUnlocked);
		Assert.False(ScreenMap.Instance.GetNode(2).IsUnlocked);
	}

	[Fact]
	public void AServerCopyLoadedAfterAnOfflineStartReplacesTheMapsProgress()
	{
		string url = m_server.Url;
		int port = m_server.Port;
		m_server.Stop();
		WonFirstNode();
		Join(url);
		Assert.True(RunUntil(Loaded), "no offline load");
		Assert.True(ScreenMap.Instance.GetNode(1).IsUnlocked);

		// The server is back: the login's new account replaces the offline-only profile.
		m_server = GameServer.Server.Start(port);
		ConnectionChecker.Instance.AssertConnection();
		Assert.True(RunUntil(Online), "no login");
		Engine.RunSeconds(2);
		Assert.Equal(100, User.Instance.m_gold);
		Assert.Equal(0, User.Instance.m_stars);
		Assert.False(ScreenMap.Instance.GetNode(0).m_battle.HasBeenBeat());
		Assert.True(ScreenMap.Instance.GetNode(0).IsUnlocked);
		Assert.False(ScreenMap.Instance.GetNode(1).IsUnlocked);
	}

	[Fact]
	public void TheOfflineSaveKeepsAKnockedOutHerosDownTime()
	{
		int down = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600;
		PlayerPrefs.SetString("class_0", "1,1," + down + ",0,12,12,000");
		Join(null);
		Assert.True(RunUntil(Loaded), "no offline load");
		Engine.RunFrames(2);

		Assert.True(User.Instance.HeroDownTime(UnitClass.Swordman) > 0);
		Assert.Equal(down.ToString(), PlayerPrefs.GetString("class_0").Split(',')[2]);
	}

	[Fact]
	public void TheSixthStartOfADayRecordsPlayingAddictOnceOnline()
	{
		PlayerPrefs.SetString("lastDate", DateTime.Today.ToShortDateString());
		PlayerPrefs.SetInt("appOpens", 5);
		Join(m_server.Url);
		Assert.True(RunUntil(Online), "no login");
		Engine.RunFrames(2);

		Dictionary<string, int> recorded = SA_Singleton<GooglePlayManager>.instance.Achievements;
		Assert.Equal(1, recorded["YOUR_ACHIEVEMENT_ID_008"]);
	}
}

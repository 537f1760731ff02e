using System;
using System.IO;
using Briteto;
using UnityEngine;
using Xunit;
using Event = Briteto.Event;
using Server = GameServer.Server;

// The game against its server stand-in: login, saves, a lost server and its error replies.
public class NetworkTests : OnlineSceneTest
{
	readonly string m_secondPrefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");

	public override void Dispose()
	{
		base.Dispose();
		File.Delete(m_secondPrefs);
	}

	static bool Loaded()
	{
		return User.Instance.Loggedin;
	}

	// Node 0 won, through the events the battle posts (the results screen, made with the board,
	// grants its gold).
	static void WinFirstBattle()
	{
		Engine.RunSeconds(2);	// the map up
		Accept(0);
		Program.Run("click ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(1);
		EventManager events = EventManager.Instance;
		events.AddEvent(new EventBattleResult(eResult.Won));
		Engine.RunFrames(2);
		events.AddEvent(new Event(eEvent.GameCanSave));
	}

	[Fact]
	public void ANewPlayerLogsInSavesAndASecondLoginLoadsTheSave()
	{
		Join(m_server.Url);
		Assert.True(RunUntil(Loaded), "no login");
		Assert.Equal(Network.Online, NetworkManager.Instance.NetworkMode);
		Assert.NotNull(NetworkManager.Instance.phpSessionID);
		int playerId = User.Instance.m_playerId;
		Assert.True(playerId > 0);
		Assert.Equal(100, User.Instance.m_gold);
		// The sheets come from the server too (downloads are cached in PlayerPrefs).
		Assert.True(RunUntil(() => PlayerPrefs.HasKey("sheetFetcher_Battles_data")), "no sheet download");

		WinFirstBattle();
		Assert.True(RunUntil(() => PlayerPrefs.GetInt("gold") == 200 && Web.QueryQueue.Count == 0), "no save");
		Assert.Equal(Network.Online, NetworkManager.Instance.NetworkMode);

		// The same device on a fresh engine with empty PlayerPrefs: everything comes from the server.
		ResetEngine();
		PlayerPrefs.FilePath = m_secondPrefs;
		Join(m_server.Url);
		Assert.True(RunUntil(Loaded), "no second login");
		Assert.Equal(playerId, User.Instance.m_playerId);
		Assert.Equal(200, User.Instance.m_gold);
		Assert.True(ScreenMap.Instance.GetNode(0).m_battle.HasBeenBeat());
		Assert.True(ScreenMap.Instance.GetNode(1).m_battle.IsUnlocked());
		Assert.False(ScreenMap.Instance.GetNode(2).m_battle.IsUnlocked());
	}

	[Fact]
	public void WithTheServerUnreachableTheGamePlaysOfflineAndSavesToPlayerPrefs()
	{
		string url = m_server.Url;
		m_server.Stop();
		Join(url);
		Assert.True(RunUntil(Loaded), "no offline load");
		Assert.Equal(Network.Offline, NetworkManager.Instance.NetworkMode);
		Assert.Null(NetworkManager.Instance.phpSessionID);

		WinFirstBattle();
		Assert.True(RunUntil(() => PlayerPrefs.GetInt("gold") == 200), "no save");
		Assert.Equal("0002", PlayerPrefs.GetString("maps0"));
		Assert.Equal("0001", PlayerPrefs.GetString("maps1"));
		Assert.Empty(Web.QueryQueue);
	}

	// A failed upload while online: the save is kept (PlayerPrefs, and the node for the next upload), the
	// reconnect notice retries the server and the game goes back online when it answers again.
	[Fact]
	public void AServerLostInPlayKeepsTheSaveAndTheGameResumesWhenItAnswersAgain()
	{
		Join(m_server.Url);
		Assert.True(RunUntil(Loaded), "no login");
		int port = m_server.Port;
		m_server.Stop();

		WinFirstBattle();
		Assert.True(RunUntil(() => NetworkManager.Instance.NetworkMode == Network.FakeOffline && PlayerPrefs.GetInt("gold") == 200), "no lost connection");
		Assert.Contains("0,0002", User.Instance.mapSaves);
		Assert.True(uiConnectMessage.Instance.content.activeSelf);

		m_server = Server.Start(port);
		Assert.True(RunUntil(() => NetworkManager.Instance.NetworkMode == Network.Online), "no reconnect");
		Assert.False(uiConnectMessage.Instance.content.activeSelf);
		Assert.Equal(Network.Online, NetworkManager.Instance.m_lastState);
	}

	// Each reply takes its own branch in Web.WaitForResponse: the login fails, the player is told why
	// and the game goes on offline from PlayerPrefs (maintenance is remembered as the reason).
	[Theory]
	[InlineData("maintenance", Network.Maintenance, "Maintenance")]
	[InlineData("timeout", Network.Offline, "Server timed out")]
	[InlineData("", Network.Offline, "No answer")]
	public void AnErrorReplyAtLoginTellsThePlayerAndPlaysOffline(string reply, Network state, string title)
	{
		m_server.ForcedReply = reply;
		Join(m_server.Url);
		Assert.True(RunUntil(Loaded), "no offline load");
		Assert.Equal(state, NetworkManager.Instance.NetworkMode);
		Assert.Null(NetworkManager.Instance.phpSessionID);
		GameObject popup = GameObject.Find("uiPopupMessage(Clone)");
		Assert.NotNull(popup);
		Assert.Equal(title, popup.GetComponent<uiPopupMessage>().m_title.text);
	}
}

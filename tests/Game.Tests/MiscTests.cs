using System.Collections.Generic;
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;

// The rate prompt, audio and credits, each through the player's scene; the
// achievements (online) in MiscOnlineTests below.
public class MiscTests : SceneTest
{
	[Fact]
	public void AfterHalfAnHourTheRatePromptOpensAndARemindWaitsAWeek()
	{
		// Half an hour of play in 30 s frames: the achievement manager's once-a-second check
		// (every 60th frame) opens the native rate dialog, which stays open until the player answers
		// "remind me".
		float frame = Engine.FrameTime;
		Engine.FrameTime = 30f;
		try
		{
			Engine.RunFrames(130);
		}
		finally
		{
			Engine.FrameTime = frame;
		}
		Object.FindObjectsOfType<AndroidRateUsPopUp>().Single().Answer(AndroidDialogResult.REMIND);
		Engine.RunFrames(1);
		Assert.Equal(NetworkManager.Instance.serverTime + 604800, PlayerPrefs.GetInt("needsRate", -1));
		Assert.Empty(Object.FindObjectsOfType<AndroidRateUsPopUp>());
	}

	[Fact]
	public void AudioEventPlaysItsClipOnAPooledSource()
	{
		Engine.RunSeconds(1f);
		Assert.True(AudioManager.Instance.Prepared);

		// A button's click sound (as uiButton posts it): AudioManager hands it to its package,
		// which loads the clip and plays it on a source from the pool.
		EventManager.Instance.AddEvent(new EventAudio("SFX/UI/Click"));
		Engine.RunFrames(2);
		AudioSource source = Playing("Click").Single();
		Assert.NotNull(source.GetComponent<AudioSourcePackage>());

		// A Stop event stops it and gives the source back to the pool.
		EventManager.Instance.AddEvent(new EventAudio("SFX/UI/Click", EventAudio.AudioAction.Stop));
		Engine.RunFrames(2);
		Assert.False(source.isPlaying);
		Assert.Empty(Playing("Click"));

		// Played again it runs for its clip's length, then the source goes back by itself.
		EventManager.Instance.AddEvent(new EventAudio("SFX/UI/Click"));
		Engine.RunFrames(2);
		Assert.Single(Playing("Click"));
		Engine.RunSeconds(1.5f);
		Assert.Empty(Playing("Click"));
	}

	[Fact]
	public void CreditsRollTheirLinesInOrderThenClose()
	{
		Credits credits = Credits.Instance;
		Transform content = credits.scrollableContent.transform;
		Assert.False(credits.creditsGroup.activeSelf);

		credits.StartCreditsRolling();
		List<string> shown = new List<string>();
		Dictionary<Transform, float> firstY = new Dictionary<Transform, float>();
		bool scrolled = false;
		for (int frame = 0; frame < 900 && credits.creditsGroup.activeSelf; frame++)
		{
			Engine.Step();
			foreach (Transform entry in content)
			{
				if (!firstY.ContainsKey(entry))
				{
					firstY[entry] = entry.position.y;
					shown.Add(Label(entry));
				}
				else if (entry.position.y > firstY[entry])
					scrolled = true;
			}
		}

		// Every Company, Title, Person and Sprite line of the text, in its order, each scrolled up
		// and gone at the window's top; then the credits close themselves and say so.
		string[] expected = Resources.Load<TextAsset>("Credits").text.Split('\n')
			.Select(l => l.Trim().Split(',')).Where(f => f[0] != "LineBreak" && f[0] != "").Select(f => f[1]).ToArray();
		Assert.Equal(expected, shown);
		Assert.True(scrolled);
		Assert.False(credits.creditsGroup.activeSelf);
		Assert.Equal(0, content.childCount);
		EventCredits closed = (EventCredits)EventManager.Instance.NextEvent(eEvent.Credits, 2);
		Assert.Equal(uiEventAction.Closed, closed.m_action);
	}

	static string Label(Transform entry)
	{
		DropShadowText shadow = entry.GetComponent<DropShadowText>();
		if (shadow) return shadow.text;
		tk2dTextMesh text = entry.GetComponent<tk2dTextMesh>();
		if (text) return text.text;
		return entry.GetComponent<tk2dSprite>().CurrentSprite.name;
	}

	static List<AudioSource> Playing(string clip)
	{
		return Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null && s.clip.name == clip).ToList();
	}
}

// The achievements reach Google Play only while the game is online: this scene is built against the
// server stand-in.
public class MiscOnlineTests : OnlineSceneTest
{
	[Fact]
	public void AchievementsAreRecordedFromTheGamesEventsWhileOnline()
	{
		Scene.Build(m_server.Url);
		EventManager events = EventManager.Instance;
		Dictionary<string, int> recorded = SA_Singleton<GooglePlayManager>.instance.Achievements;

		// In the first frame the connection is still being checked: nothing reaches Google Play.
		events.AddEvent(new EventHeroDied(UnitClass.Archer, UnitControl.AI, new Damage(10f, 1f, DamageSource.Spell)));
		Engine.RunFrames(1);
		Assert.NotEqual(Network.Online, NetworkManager.Instance.network);
		Assert.Empty(recorded);

		Assert.True(RunUntil(Online), "no login");
		Engine.RunSeconds(1f);

		// In a battle (the first map node accepted), a won battle adds a step to the three victory
		// achievements; an enemy hero killed by a spell unlocks "Magical Misfortune", one killed by
		// a sword does not; a lost battle records nothing.
		Accept(0);
		Assert.NotNull(User.Instance.m_currentBattle);
		events.AddEvent(new EventBattleResult(eResult.Won));
		events.AddEvent(new EventHeroDied(UnitClass.Archer, UnitControl.AI, new Damage(10f, 1f, DamageSource.Slash)));
		events.AddEvent(new EventBattleResult(eResult.Lost));
		events.AddEvent(new EventHeroDied(UnitClass.Archer, UnitControl.AI, new Damage(10f, 1f, DamageSource.Spell)));
		Engine.RunFrames(2);
		Assert.Equal(new Dictionary<string, int> {
			{ "YOUR_ACHIEVEMENT_ID_001", 1 }, { "YOUR_ACHIEVEMENT_ID_002", 1 }, { "YOUR_ACHIEVEMENT_ID_003", 1 },
			{ "YOUR_ACHIEVEMENT_ID_012", 1 } }, recorded);
	}
}

using System.Collections.Generic;
using Briteto;
using UnityEngine;
using Xunit;

// The game's flow as the player's scene joins it: map node -> inspect -> prebattle -> board/war ->
// results -> map, with the prebattle loadout and the hero knockout between battles.
public class FlowTests : SceneTest
{
	readonly List<string> m_exceptions = new List<string>();

	public FlowTests() : base(false)
	{
		Application.logMessageReceivedThreaded += Logged;
	}

	public override void Dispose()
	{
		Application.logMessageReceivedThreaded -= Logged;
		base.Dispose();
	}

	void Logged(string text, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
			m_exceptions.Add(text + "\n" + stackTrace);
	}

	// The player's profile is whatever the prefs hold (the offline load); then the first scene.
	void Start(params (string key, object value)[] prefs)
	{
		foreach ((string key, object value) in prefs)
		{
			if (value is int i)
				PlayerPrefs.SetInt(key, i);
			else
				PlayerPrefs.SetString(key, (string)value);
		}
		Scene.Build(null);
		// Offline (nothing listens at the scene's server) the profile loads once the login fails.
		Assert.True(RunUntil(() => User.Instance.Loggedin), "no offline load");
		Engine.RunSeconds(1);
	}

	static void Click(Component button)
	{
		Assert.True(button.GetComponent<tk2dUIItem>().Click());
		Engine.RunFrames(2);
	}

	static bool Clickable(string path)
	{
		GameObject go = GameObject.Find(path);
		return go != null && go.GetComponent<Collider>().enabled;
	}

	// One swap that lines up three gems of a colour, found on the board as the player's `board` prints
	// it, made by a drag between the two cells' centres.
	static void SwapForAMatch()
	{
		char[,] g = new char[8, 8];
		int r = 0;
		foreach (string line in Scene.BoardText().Split('\n'))
		{
			string[] w = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 10 && w[0] == "y:")
			{
				for (int c = 0; c < 8; c++)
					g[r, c] = "RGBYPO".Contains(char.ToUpper(w[c + 2][0])) ? char.ToUpper(w[c + 2][0]) : '.';
				r++;
			}
		}
		for (int r1 = 0; r1 < 8; r1++)
			for (int c1 = 0; c1 < 8; c1++)
				foreach ((int r2, int c2) in new[] { (r1, c1 + 1), (r1 + 1, c1) })
				{
					if (r2 > 7 || c2 > 7)
						continue;
					(g[r1, c1], g[r2, c2]) = (g[r2, c2], g[r1, c1]);
					bool match = Lined(g, r1, c1) || Lined(g, r2, c2);
					(g[r1, c1], g[r2, c2]) = (g[r2, c2], g[r1, c1]);
					if (match)
					{
						DragCells(r1, c1, r2, c2);
						Engine.RunSeconds(2);
						return;
					}
				}
	}

	static bool Lined(char[,] g, int r, int c)
	{
		char k = g[r, c];
		if (k == '.')
			return false;
		int across = 1, down = 1;
		for (int i = c - 1; i >= 0 && g[r, i] == k; i--) across++;
		for (int i = c + 1; i < 8 && g[r, i] == k; i++) across++;
		for (int i = r - 1; i >= 0 && g[i, c] == k; i--) down++;
		for (int i = r + 1; i < 8 && g[i, c] == k; i++) down++;
		return across >= 3 || down >= 3;
	}

	// Game time until the results screen shows its content.
	static void RunUntilResults()
	{
		GameObject results = GameObject.Find("ScreenPostRound/BattleResults").GetComponent<BattleResultManager>().m_content;
		Assert.True(RunUntil(() => results.activeInHierarchy, 100), "no results");
	}

	[Fact]
	public void AMapBattleIsInspectedAndAcceptedIntoItsPrebattle()
	{
		Start();
		User user = User.Instance;
		GameObject inspect = uiBattleInspect.Instance.m_content;

		// A locked node takes no click; an open one shows its battle, and the back button closes it.
		Program.Run("click ScreenMap/Nodes/Node_1");
		Assert.False(inspect.activeSelf);
		Program.Run("click ScreenMap/Nodes/Node_0");
		Assert.True(inspect.activeSelf);
		Assert.Equal(0, uiBattleInspect.Instance.m_battleInfo.m_id);
		Program.Run("click uiBattleInspect/Content/Button_Back");
		Assert.False(inspect.activeSelf);
		Assert.Null(user.m_currentBattle);

		Accept(0);
		Assert.Equal(GameManager.eState.Prebattle, GameManager.Instance.GameState);
		Assert.Equal(0, user.m_currentBattle.m_id);
		Assert.False(inspect.activeSelf);
		Assert.False(ScreenMap.Instance.gameObject.activeSelf);
		Assert.True(ScreenPrebattle.Instance.gameObject.activeSelf);
		Assert.Equal("3", ScreenPrebattle.Instance.m_enemyArmySizeText.text);

		// The phone's back leaves the prebattle for the map and lets the battle go.
		Program.Run("key Escape");
		Engine.RunSeconds(1);
		Assert.Equal(GameManager.eState.MainMenu, GameManager.Instance.GameState);
		Assert.True(ScreenMap.Instance.gameObject.activeSelf);
		Assert.Null(user.m_currentBattle);
		Assert.Empty(m_exceptions);
	}

	// A spell won since the last battle (as the results unlock it): the prebattle's Battle shows the
	// spell's tutorial instead; its OK marks it seen, and the next Battle goes to the board.
	[Fact]
	public void ANewSpellsTutorialShowsOnceBeforeTheBattle()
	{
		Start();
		User.Instance.UnlockSpell(Spell.Lightning);
		Accept(0);
		Program.Run("click ScreenPrebattle/Button_Battle");
		Engine.RunFrames(2);
		Assert.True(TutorialManager.IsActive());
		Assert.Equal(GameManager.eState.Prebattle, GameManager.Instance.GameState);

		Program.Run("click uiPopupMessage(Clone)/Button_Accept");
		Assert.False(TutorialManager.IsActive());
		Assert.Equal(1, TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_10));
		Program.Run("click ScreenPrebattle/Button_Battle");
		Engine.RunFrames(2);
		Assert.False(TutorialManager.IsActive());
		Assert.NotEqual(GameManager.eState.Prebattle, GameManager.Instance.GameState);
		Assert.Empty(m_exceptions);
	}

	[Fact]
	public void AGateBringsEveryReadyHeroToThePrebattleToChooseFrom()
	{
		// Node 0 beaten with its three stars, the gate (node 11) open and unlocked, the Archer hero won,
		// the Infantry hero won but knocked out for an hour (it stays behind).
		string downForAnHour = (System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600).ToString();
		Start(("maps0", "1112"), ("maps11", "0001"), ("gateUnlocked_11", 1), ("class_1", "1,1,0"),
			("class_2", "1,1," + downForAnHour));
		Accept(11);

		ScreenPrebattle prebattle = ScreenPrebattle.Instance;
		Assert.Equal(GameManager.eState.Prebattle, GameManager.Instance.GameState);
		Assert.Empty(m_exceptions);
		List<uiPrebattleHeroSelectButton> tabs = new List<uiPrebattleHeroSelectButton>();
		foreach (uiPrebattleHeroSelectButton tab in prebattle.m_heroSelectAnchor.GetComponentsInChildren<uiPrebattleHeroSelectButton>())
			tabs.Add(tab);
		// The selected hero's tab comes first, then the ally's.
		UnitClass ally = User.Instance.m_selectedHero == UnitClass.Swordman ? UnitClass.Archer : UnitClass.Swordman;
		Assert.Equal(new[] { User.Instance.m_selectedHero, ally }, tabs.ConvertAll(t => t.HeroClass));

		// Choosing the ally's tab shows the ally as the hero whose loadout the screen edits.
		Click(tabs[1]);
		Assert.Equal(ally.AsHeroNameString(), prebattle.m_playerHeroNameText.text);
		Assert.Empty(m_exceptions);
	}

	[Fact]
	public void ThePrebattleBuysASpellSlotWithMedallionsAndEquipsASpellAndAFragment()
	{
		// Fire, Freeze and Lightning won, the Swordman's fragment C001 found, 100 medallions, purchases
		// confirmed in the buy popup.
		Start(("spellData", "7.1.1.1.1.1.1"), ("combatF", "10000000000"), ("medallion", 100),
			("-2_PurchaseConfirmationsEnabled", 1));
		User user = User.Instance;
		ScreenPrebattle prebattle = ScreenPrebattle.Instance;
		Accept(0);
		UnitClass hero = user.m_selectedHero;
		int cost = user.GetUnlockSpellSlotCost(hero);
		Assert.True(cost > 0);

		// The locked second slot asks to buy it; nothing is spent until Buy.
		Assert.True(prebattle.m_playerSpellButtons[1].m_lockedGroup.activeSelf);
		Program.Run("click ScreenPrebattle/Spells/Spell_1");
		uiBuyPopup buy = GameManager.Instance.m_purchasePopup;
		GameObject buyPopup = buy.gameObject;
		Assert.True(buyPopup.activeSelf);
		Assert.Equal(100, user.Medallions);
		Click(buy.m_buyBtn);
		Assert.False(buyPopup.activeSelf);
		Assert.Equal(100 - cost, user.Medallions);
		Assert.Equal(2, user.GetNumSpellSlotsForHero(hero));
		Assert.False(prebattle.m_playerSpellButtons[1].m_lockedGroup.activeSelf);

		// The new slot holds a won spell; the spell popup puts Lightning in it instead.
		Assert.Equal(Spell.Freeze, user.GetSpell(1, hero));
		Program.Run("click ScreenPrebattle/Spells/Spell_1");
		Transform popups = GameManager.Instance.Anchor(tk2dBaseSprite.Anchor.MiddleCenter);
		uiPopupSpellEquip spells = popups.GetComponentInChildren<uiPopupSpellEquip>();
		Click(spells.m_spells[(int)Spell.Lightning]);
		Click(spells.m_buttonAccept);
		Assert.Equal(Spell.Lightning, user.GetSpell(1, hero));
		Assert.Equal(Spell.Fire, user.GetSpell(0, hero));

		// The fragment popup equips the found fragment on the hero and the slot shows it.
		Program.Run("click ScreenPrebattle/Fragment_0");
		uiPopupFragmentEquip fragments = popups.GetComponentInChildren<uiPopupFragmentEquip>();
		Click(fragments.m_fragments[0]);
		Click(fragments.m_buttonAccept);
		Assert.Equal("C001", user.GetEquippedFragment(hero, Fragment.Type.Combat).longID);
		Assert.True(prebattle.m_playerFragments[0].m_fragmentIcon.gameObject.activeSelf);
		Assert.Empty(m_exceptions);
	}

	[Fact]
	public void AWonBattlesResultsGrantStarsGoldAndMedallionsAndAreSaved()
	{
		Start();
		User user = User.Instance;
		Battle battle = ScreenMap.Instance.GetNode(0).m_battle;
		Accept(0);
		UnityEngine.Random.InitState(1);	// the board's gems and the war
		Program.Run("click ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(5);
		Assert.Equal(GameManager.eState.BattleGems, GameManager.Instance.GameState);
		for (int i = 0; i < 5; i++)
			SwapForAMatch();
		RunUntilResults();
		int columnGold = ArmyManager.Instance.m_army.Count / 10;	// the war's own gold: a column of survivors each

		BattleResultManager results = GameObject.Find("ScreenPostRound/BattleResults").GetComponent<BattleResultManager>();
		Assert.Equal("Victory!", results.m_tmResult.text);
		Program.Run("click ScreenPostRound/BattleResults/Content/Button_Continue");	// the counts fill in
		Engine.RunSeconds(3);
		int gold = int.Parse(results.m_goldText.text, System.Globalization.NumberStyles.AllowThousands);
		int medallions = int.Parse(results.m_medallionText.text, System.Globalization.NumberStyles.AllowThousands);
		Assert.True(gold > 0);
		Program.Run("key Escape");	// Continue: back to the map
		Engine.RunSeconds(2);

		Assert.Equal(GameManager.eState.MainMenu, GameManager.Instance.GameState);
		Assert.True(battle.HasBeenBeat());
		int stars = System.Array.FindAll(battle.m_objectives, o => o.m_complete).Length;
		Assert.True(stars > 0);
		Assert.Equal(stars, user.m_stars);
		Assert.Equal(100 + columnGold + gold, user.m_gold);
		Assert.Equal(10 + medallions, user.Medallions);
		Assert.True(ScreenMap.Instance.GetNode(1).IsUnlocked);
		Assert.Equal(stars.ToString(), GameObject.Find("GameManager/uiPlayerInfo/Stars/Text - Stars").GetComponent<tk2dTextMesh>().text);

		// Saved: what the next start loads.
		Assert.Equal(user.m_gold, PlayerPrefs.GetInt("gold"));
		Assert.Equal(user.Medallions, PlayerPrefs.GetInt("medallion"));
		Assert.Equal(battle.GetSaveRaw(), PlayerPrefs.GetString("maps0"));
		Assert.Equal('1', PlayerPrefs.GetString("maps1")[3]);
		Assert.Empty(m_exceptions);
	}

	[Fact]
	public void ALostBattleKnocksTheHeroOutUntilItsDownTimeHasPassed()
	{
		Start();
		User user = User.Instance;
		Accept(0);
		Program.Run("click ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(5);
		// The war's end as ArmyManager posts it, lost (the board and war themselves are not played).
		EventManager events = EventManager.Instance;
		events.AddEvent(new EventRoundResult(BattleProgressionManager.CurrentBase, eResult.Lost).AsEvent);
		events.AddEvent(new EventGoldAdd(0).AsEvent);
		events.AddEvent(new EventGameState(EventGameState.eGameState.WarPost, 0, 3).AsEvent);
		RunUntilResults();
		Assert.Equal(LocalisationManager.Instance.GetString("ui_title_defeat"),
			GameObject.Find("ScreenPostRound/BattleResults").GetComponent<BattleResultManager>().m_tmResult.text);
		Program.Run("key Escape");
		Engine.RunSeconds(3);
		Program.Run("key Escape");
		Engine.RunSeconds(2);
		Assert.Equal(GameManager.eState.MainMenu, GameManager.Instance.GameState);
		Assert.False(ScreenMap.Instance.GetNode(0).m_battle.HasBeenBeat());
		Assert.True(user.HeroDownTime(UnitClass.Swordman) > 0);

		// Started again from what was saved, the hero is still down: the battle cannot be started.
		ResetEngine();
		Start();
		user = User.Instance;
		Assert.True(user.HeroDownTime(UnitClass.Swordman) > 0);
		Program.Run("click ScreenMap/Nodes/Node_0");
		Assert.False(Clickable("uiBattleInspect/Content/Button_Start"));
		Program.Run("click uiBattleInspect/Content/Button_Back");

		// Once the down time has passed (its display rounds it to the first knockout's 120 s until the
		// revive tutorial has run) the hero is back and the battle opens again. Long frames: the map idles.
		float frame = Engine.FrameTime;
		Engine.FrameTime = 1f;
		Engine.RunSeconds(user.m_redDownTime - Briteto.NetworkManager.Instance.GetCurrentTime() + 1);
		Engine.FrameTime = frame;
		Assert.Equal(0, user.HeroDownTime(UnitClass.Swordman));
		Program.Run("click ScreenMap/Nodes/Node_0");
		Assert.True(Clickable("uiBattleInspect/Content/Button_Start"));
		Assert.Empty(m_exceptions);
	}
}

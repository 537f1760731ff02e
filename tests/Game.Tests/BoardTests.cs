using System;
using System.Collections.Generic;
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;
using Event = Briteto.Event;

// The gem board, reached as a new player does: the map's first node, Start, Battle.
// Layouts are set on the board's own gems; every swipe is a drag at the cell's screen point.
public partial class BoardTests : SceneTest
{
	// Every cell's colour is (row + 2 * column) mod 6: no line of three anywhere, and no swap
	// makes one (any three cells in a line hold three colours, and one swap changes one of them).
	static GemType Base(int r, int c) { return (GemType)((r + 2 * c) % (int)GemType.Count); }

	BoardManager m_board;
	BoardWatch m_watch;
	int m_explosionsSeen;
	bool m_spareMove = true;

	[Fact]
	public void ASwipeLiningUpThreeExplodesThemRefillsTheBoardAndSpawnsAUnit()
	{
		StartBoard();
		// Row 3: O O G ..., an orange above the green; swiping it down lines up three.
		Layout((3, 0, GemType.Orange), (2, 2, GemType.Orange));
		int army = ArmyManager.Instance.m_army.Count;

		Swipe(2, 2, 3, 2);
		Assert.Equal(new[] { (3, 0), (3, 1), (3, 2) }, Cells(Exploded()));

		Engine.RunSeconds(2f);
		Assert.Equal(64, Gems().Count(g => g.m_alive && g.transform.position == Centre(g.m_row, g.m_column)));
		EventGemCombo combo = m_watch.Of<EventGemCombo>().Single(e => e.m_isPlayer);
		Assert.Equal(GemType.Orange, combo.m_gemType);
		Assert.Equal(3, combo.m_combo);
		Assert.Equal(army + 1, ArmyManager.Instance.m_army.Count);
	}

	[Fact]
	public void ASwipeThatLinesNothingUpIsPlayedBackAndRefused()
	{
		StartBoard();
		Layout();
		Dictionary<BattleGem, (int, int, GemType)> before = Gems().ToDictionary(g => g, g => (g.m_row, g.m_column, g.m_gemType));
		Swipe(5, 5, 5, 6);
		Engine.RunSeconds(1f);

		Assert.Single(m_watch.Of<Event>(), e => e.m_type == eEvent.GemBoardWrongMove);
		Assert.DoesNotContain(m_watch.Of<EventGemCombo>(), e => e.m_isPlayer);
		Assert.All(Gems(), g => Assert.Equal(before[g], (g.m_row, g.m_column, g.m_gemType)));
		Assert.All(Gems(), g => Assert.Equal(Centre(g.m_row, g.m_column), g.transform.position));
	}

	[Fact]
	public void FourInALineClearTheirWholeLineAndFiveClearTheCrossThroughTheMiddle()
	{
		StartBoard();
		// Row 3: Y Y G Y ... with a yellow above the green.
		Layout((3, 1, GemType.Yellow), (2, 2, GemType.Yellow));
		Swipe(2, 2, 3, 2);
		Assert.Equal(Enumerable.Range(0, 8).Select(c => (3, c)), Cells(Exploded()));

		Settle();
		// Row 3: Y Y G Y Y with a yellow above the green: the cross is row 3 and column 2.
		Layout((3, 1, GemType.Yellow), (3, 4, GemType.Yellow), (2, 2, GemType.Yellow));
		Swipe(2, 2, 3, 2);
		IEnumerable<(int, int)> cross = Enumerable.Range(0, 8).Select(c => (3, c))
			.Concat(Enumerable.Range(0, 8).Where(r => r != 3).Select(r => (r, 2)));
		Assert.Equal(cross.OrderBy(x => x), Cells(Exploded()));
	}

	[Fact]
	public void ARainbowClearsEveryGemOfItsLinesColourAndTwoClearTheWholeBoard()
	{
		StartBoard();
		// Row 3: O O G ..., a rainbow above the green.
		Layout((3, 0, GemType.Orange), (2, 2, GemType.Rainbow));
		List<(int, int, GemType)> oranges = Gems().Where(g => g.m_gemType == GemType.Orange).Select(g => (g.m_row, g.m_column, g.m_gemType)).ToList();
		Swipe(2, 2, 3, 2);
		Assert.Equal(oranges.Append((3, 2, GemType.Rainbow)).OrderBy(x => x), Exploded());
		Assert.Equal(1, m_watch.Of<EventRainbowGemCombo>().Last().m_rainbowCount);

		Settle();
		// Row 3: O * G ..., a second rainbow above the green.
		Layout((3, 0, GemType.Orange), (3, 1, GemType.Rainbow), (2, 2, GemType.Rainbow));
		Swipe(2, 2, 3, 2);
		Assert.Equal(64, Exploded().Count);
		Assert.Equal(2, m_watch.Of<EventRainbowGemCombo>().Last().m_rainbowCount);
		Settle();
		Assert.Equal(64, Gems().Count(g => g.m_alive));
	}

	[Fact]
	public void ABoardLeftWithoutAMoveIsScrambledAndItsSpecialGemsStay()
	{
		StartBoard();
		m_spareMove = false;
		// Row 0: R R T F; the red under the time gem swaps up and lines up three. Ice walls the
		// three new gems in; the rest keeps no move: only a scramble gives the board one again.
		Layout((0, 0, GemType.Red), (0, 1, GemType.Red), (0, 2, GemType.Time), (1, 2, GemType.Red),
			(0, 3, GemType.Frozen), (1, 0, GemType.Frozen), (1, 1, GemType.Frozen), (1, 3, GemType.Frozen), (2, 2, GemType.Frozen));
		Swipe(1, 2, 0, 2);
		Engine.RunSeconds(3f);

		Assert.Contains(m_watch.Of<Event>(), e => e.m_type == eEvent.BoardReset);
		Assert.Equal(GemType.Time, Gem(1, 2).m_gemType);
		Assert.All(new[] { Gem(0, 3), Gem(1, 0), Gem(1, 1), Gem(1, 3), Gem(2, 2) }, g => Assert.Equal(GemType.Frozen, g.m_gemType));
		Assert.Contains(Gems(), g => g.m_row > 2 && g.m_gemType != Base(g.m_row, g.m_column));
		Assert.NotEmpty(m_board.GetGemList("highlight"));
	}

	[Fact]
	public void TheRoundEndsWhenItsTimeOrItsMovesRunOutAndTheNextBoardGetsItsGems()
	{
		StartBoard();
		Engine.RunSeconds(30f);
		Assert.Equal(0, BoardEnds());
		Engine.RunSeconds(4f);
		Assert.Equal(1, BoardEnds());
		// Every gem and selection marker went back to the pool with the round.
		// (all but the spare gem, which goes back when the board is destroyed).
		Assert.Equal(64 + 5, PoolManager.Instance.GetComponentsInChildren<PoolObject>(true)
			.Count(p => (p.m_poolName == "BattleGem" || p.m_poolName == "Effect_GemSelected") && !p.gameObject.activeSelf));

		// The next round (the post round's Next) makes a new board: a round of one move.
		Battle battle = User.Instance.m_currentBattle;
		battle.m_useTime = false;
		battle.m_rounds[0].m_roundTime = 1;
		EventManager.Instance.AddEvent(new EventGameState(EventGameState.eGameState.WarEnd).AsEvent);
		StartBoard(false);
		Assert.Equal(64, Gems().Count());

		Layout((3, 0, GemType.Orange), (2, 2, GemType.Orange));
		Swipe(5, 5, 5, 6);
		Engine.RunSeconds(1f);
		Assert.Equal(0, m_board.usedMoves);
		Swipe(2, 2, 3, 2);
		Engine.RunSeconds(5f);
		Assert.Equal(1, m_board.usedMoves);
		Assert.Equal(2, BoardEnds());
	}

	[Fact]
	public void AtTheArmyCapAGoldRushStartsAndCombosPayGoldInsteadOfUnits()
	{
		int baseSize = UnitManager.BASE_PLAYER_ARMY_SIZE;
		UnitManager.BASE_PLAYER_ARMY_SIZE = 0;	// the new player's level 1 hero: a cap of 1
		try
		{
			StartBoard();
			Layout((3, 0, GemType.Orange), (2, 2, GemType.Orange));
			Swipe(2, 2, 3, 2);
			Settle();
			Assert.True(m_board.isGoldRush);
			Assert.Single(m_watch.Of<EventGoldRush>());
			Assert.True(m_board.transform.Find("Board/Gold Rush/GoldRush").gameObject.activeSelf);

			int army = ArmyManager.Instance.m_army.Count;
			Layout((3, 0, GemType.Orange), (2, 2, GemType.Orange));
			Swipe(2, 2, 3, 2);
			Settle();
			Assert.Equal(army, ArmyManager.Instance.m_army.Count);
			Assert.Equal("3", m_board.transform.Find("Board/ComboPanel_Left/Panel/goldtext").GetComponent<tk2dTextMesh>().text);
		}
		finally
		{
			UnitManager.BASE_PLAYER_ARMY_SIZE = baseSize;
		}
	}

	// ---- the way to the board, and the board's cells ------------------------------------------

	// A new player's first battle, played until the countdown is over and the board takes input.
	// `setUp` changes the battle once the offline sheet downloads have failed and the bundled
	// battles have been read again.
	void StartBoard(bool fromMap = true, Action setUp = null)
	{
		UnityEngine.Random.InitState(1);
		if (fromMap)
		{
			m_watch = new GameObject("BoardWatch").AddComponent<BoardWatch>();
			Engine.RunSeconds(3f);
			setUp?.Invoke();
			Accept(0);
			Program.Click("ScreenPrebattle/Button_Battle");
		}
		Engine.RunSeconds(1f);
		m_board = BoardManager.Instance;
		Assert.True(RunUntil(m_board.CanInput, 20f));
	}

	// Every cell gets its Base colour (plain), then the given cells their type; the board's gem
	// type lists and hints follow. A spare move at the bottom right (P P Y under a P)
	// keeps the board from being scrambled after a test's match.
	void Layout(params (int r, int c, GemType type)[] cells)
	{
		if (m_spareMove)
			cells = cells.Concat(new[] { (7, 5, GemType.Purple), (7, 6, GemType.Purple), (6, 7, GemType.Purple) }).ToArray();
		foreach (BattleGem g in Gems())
		{
			int k = Array.FindIndex(cells, x => x.r == g.m_row && x.c == g.m_column);
			GemType type = k >= 0 ? cells[k].type : Base(g.m_row, g.m_column);
			m_board.GetGemList(g.m_gemType.ToString().ToLower()).Remove(g);
			m_board.GetGemList("highlight").Remove(g);
			g.m_matches = type == GemType.Frozen ? 9 : 0;
			g.AssignGemType(type, GemSubType.Standard);
			g.ConfirmGemType();
			m_board.GetGemList(type.ToString().ToLower()).Add(g);
		}
	}

	void Swipe(int r1, int c1, int r2, int c2)
	{
		m_explosionsSeen = m_watch.Explosions.Count;
		DragCells(r1, c1, r2, c2);
	}

	// Runs frames until the board blows gems up (takes them back to the top to fall in again);
	// the cells and types they had.
	List<(int r, int c, GemType type)> Exploded()
	{
		RunUntil(() => m_watch.Explosions.Count > m_explosionsSeen);
		return m_watch.Explosions[m_explosionsSeen];
	}

	static IEnumerable<(int, int)> Cells(IEnumerable<(int r, int c, GemType type)> cells)
	{
		return cells.Select(x => (x.r, x.c));
	}

	void Settle()
	{
		Engine.RunSeconds(0.5f);
		RunUntil(m_board.CanInput, 20f);
		Engine.RunSeconds(2f);
	}

	IEnumerable<BattleGem> Gems()
	{
		return m_board.GetComponentsInChildren<BattleGem>().Where(g => g.m_row >= 0 && g.m_column >= 0);
	}

	BattleGem Gem(int r, int c)
	{
		return Gems().Single(g => g.m_row == r && g.m_column == c);
	}

	// Cell (r, c) at world (-3.5 + c, 3.5 - r, -29): the 8x8 cells one unit apart about the origin.
	static Vector3 Centre(int r, int c) { return new Vector3(-3.5f + c, 3.5f - r, -29f); }

	int BoardEnds() { return m_watch.Of<EventGameState>().Count(e => e.m_state == EventGameState.eGameState.BoardEnd); }
}

// Keeps every event the board's tests look at (events live for a frame, so it reads them each
// frame), and every blast: the cells and types of the gems the board takes back to the top.
public class BoardWatch : MonoBehaviour
{
	static readonly eEvent[] Kinds = { eEvent.GemCombo, eEvent.GemBoardWrongMove, eEvent.RainbowGemCombo,
		eEvent.BoardReset, eEvent.GoldRush, eEvent.GameState };
	readonly List<Event> m_seen = new List<Event>();
	public readonly List<List<(int r, int c, GemType type)>> Explosions = new List<List<(int r, int c, GemType type)>>();
	Dictionary<BattleGem, (int r, int c, GemType type)> m_cells = new Dictionary<BattleGem, (int r, int c, GemType type)>();
	HashSet<BattleGem> m_parked = new HashSet<BattleGem>();

	public IEnumerable<T> Of<T>() where T : Event { return m_seen.OfType<T>(); }

	// Made before the board, so this runs before the board's Update: the grid as the board is
	// about to match it.
	void Update()
	{
		foreach (eEvent kind in Kinds)
			while (EventManager.Instance.HasEvent(kind, GetInstanceID()))
				m_seen.Add(EventManager.Instance.NextEvent(kind, GetInstanceID()));
		m_cells.Clear();
		if (BoardManager.Instance != null)
			foreach (BattleGem g in BoardManager.Instance.GetComponentsInChildren<BattleGem>())
				if (g.m_row >= 0 && g.transform.position.y < 3.9f)
					m_cells[g] = (g.m_row, g.m_column, g.m_gemType);
	}

	void LateUpdate()
	{
		if (BoardManager.Instance == null)
			return;
		HashSet<BattleGem> parked = new HashSet<BattleGem>();
		List<(int r, int c, GemType type)> blown = new List<(int r, int c, GemType type)>();
		foreach (BattleGem g in BoardManager.Instance.GetComponentsInChildren<BattleGem>())
		{
			if (g.transform.position.y > 3.9f)
			{
				parked.Add(g);
				if (!m_parked.Contains(g) && m_cells.ContainsKey(g))
					blown.Add(m_cells[g]);
			}
		}
		if (blown.Count > 0)
			Explosions.Add(blown.OrderBy(x => x).ToList());
		m_parked = parked;
	}
}

// The rewarded-ad offer before a round is made only online: this scene is built against the server
// stand-in.
public class BoardOnlineTests : OnlineSceneTest
{
	BoardWatch m_watch;

	[Fact]
	public void OnlineAnAdOfferOpensTheRoundAndOnlyAFinishedAdGivesItsExtraTime()
	{
		Join(m_server.Url);
		Assert.True(RunUntil(Online), "no login");
		m_watch = new GameObject("BoardWatch").AddComponent<BoardWatch>();
		// The scene's settings as an inspector sets them: an offer before every round, always extra time.
		ImpulseAdvertisementSettings ads = ImpulseAdvertisementSettings.Instance;
		ads.m_chanceToAppearGemboard = 100;
		ads.m_chanceToOfferUnitBuffs = ads.m_chanceToOfferGoldBuff = ads.m_chanceToOfferAdditionalHero = ads.m_chanceToOfferIncreaseUnitCap = 0;
		Battle battle = ScreenMap.Instance.GetNode(6).m_battle;
		Assert.True(battle.m_id > ads.m_noOffersOnNodesUnderThisId);
		battle.m_rounds[0].m_roundTime = 2;	// 2 s rounds, for both boards
		// Battle 6 accepted as its inspect popup's Start posts it (a new player's map has it locked).
		Engine.RunSeconds(1f);
		EventManager.Instance.AddEvent(new EventInspectBattle(battle, uiEventAction.Accepted, null).AsEvent);
		Engine.RunSeconds(1f);
		Program.Click("ScreenPrebattle/Button_Battle");

		// Accepted, the stand-in shows no ad: no reward, the round starts with its own time.
		AcceptOffer();
		Assert.Equal(2f, BoardManager.Instance.matchTime);

		// The round over, the next round's board offers again; a finished ad adds 20% to its time.
		Assert.True(RunUntil(() => m_watch.Of<EventGameState>().Any(e => e.m_state == EventGameState.eGameState.BoardEnd)), "no round end");
		EventManager.Instance.AddEvent(new EventGameState(EventGameState.eGameState.WarEnd).AsEvent);
		UnityAdsHelper.SetNextResultForTest(UnityAdsHelper.AdResult.Finished);
		AcceptOffer();
		Assert.Equal(2.4f, BoardManager.Instance.matchTime, 4);
	}

	// The offer shown (the countdown waits for the answer), then taken with its Accept button.
	void AcceptOffer()
	{
		int countdowns = Countdowns();
		Assert.True(RunUntil(() => GameObject.Find("uiPopupMessage(Clone)") != null), "no offer");
		Assert.Equal("Watch an ad for 20% more time.", GameObject.Find("uiPopupMessage(Clone)").GetComponent<uiPopupMessage>().m_body.text);
		Engine.RunSeconds(1f);
		Assert.Equal(countdowns, Countdowns());
		Program.Click("uiPopupMessage(Clone)/Button_Accept");
		Assert.True(RunUntil(BoardManager.Instance.CanInput, 20f), "no round");
		Assert.Equal(countdowns + 1, Countdowns());
	}

	int Countdowns() { return m_watch.Of<EventGameState>().Count(e => e.m_state == EventGameState.eGameState.BoardCountDown); }
}

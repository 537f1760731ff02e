/*
 * Builds the gem board template, the pooled prefabs that the board draws from, and a text view of
 * the live board. BoardPrefab assembles the board hierarchy and adds BoardManager last. The
 * manager is wired to the timer, display and bound objects that were created first, so those
 * creations must stay above it. BuildBoardPrefabs registers gems and board effects with fixed pool
 * sizes. BoardText works only at run time: it reads BoardManager.Instance and the main camera and
 * projects each gem's world position to screen pixels.
 */
using System;
using UnityEngine;
using Briteto;

// The gem board: the template GameManager clones per round, and the board's pools.
public static partial class Scene
{
	static GameObject BoardPrefab()
	{
		GameObject go = Prefab( "GemBoard" );
		Transform t = go.transform;

		Make( "Sprite - Background", t, typeof( MeshRenderer ) );
		Make( "Board_DirectionSpinner", t );
		// LeftBound and RightBound sit 4.5 units on either side of the board's origin, 9 units
		// apart. BoardManager receives them as leftBound and rightBound at the end of this method.
		Transform left = Make( "LeftBound", t ).transform;
		left.localPosition = new Vector3( -4.5f, 0f, 0f );
		Transform right = Make( "RightBound", t ).transform;
		right.localPosition = new Vector3( 4.5f, 0f, 0f );

		GameObject timer = Make( "TimerBackground", t, typeof( MeshRenderer ), typeof( tk2dSprite ) );
		timer.GetComponent<tk2dSprite>().SetSprite( "Board_TimeCounter" );
		Animator ta = Anim( timer );
		Clip( ta, "idle", 1f, true );
		Clip( ta, "blitz", 1f, true );
		Text( timer.transform, "Text - Timer" );
		tk2dTextMesh display = Text( t, "Text - BoardDisplay" );

		Transform board = Make( "Board", t ).transform;
		Make( "Gem Board", board ).AddComponent<GemBoardSpriteManager>();

		GameObject gate = Make( "Gem Board Gate", board );
		Animator ga = Anim( gate );
		Clip( ga, "BoardGate_Closed", 1f, true );
		// The gate transition runs for 2 seconds, and its BoardAnimFinish event is placed at the
		// 1.0 mark. BoardAnimationEvent is added to the same object as the Animator.
		Clip( ga, "BoardGate_Transition", 2f, false, "BoardAnimFinish@1.0" );
		gate.AddComponent<BoardAnimationEvent>();
		GameObject gateLock = Make( "BoardGate_Lock", gate.transform );
		Animator la = Anim( gateLock );
		Clip( la, "BoardGate Idle", 1f, true );
		// CountDown lasts 3 seconds and carries BoardTimeFinish at its end. The lock's own
		// BoardAnimationEvent is added on the lock object a few lines down.
		Clip( la, "CountDown", 3f, false, "BoardTimeFinish@3.0" );
		Clip( la, "BoardGate Pause", 0.5f, false );
		Clip( la, "Fight", 1f, false );
		gateLock.AddComponent<BoardAnimationEvent>();

		GameObject statues = Make( "BoardStatues", board );
		Animator sa = Anim( statues );
		Clip( sa, "BoardStatue_Expand", 0.5f, false );
		Clip( sa, "BoardStatue_Collapse", 0.5f, false );
		// The pause button is made under Statue_Dragon, which is itself a child of BoardStatues.
		// It therefore belongs to the statues' hierarchy rather than sitting directly on the
		// board.
		GameObject pause = Make( "Button_Pause", Make( "Statue_Dragon", statues.transform ).transform, typeof( tk2dUIItem ), typeof( BoxCollider ) );
		Sprite( pause.transform, "Sprite", "Button_Pause" );

		Transform rush = Make( "Gold Rush", board ).transform;
		Make( "GoldRush", rush );
		Make( "GoldRush_BoardBling", rush );

		Clip( Anim( Make( "ScrambleBoard", board ) ), "GoldRush_SlideCompile", 1f, false );

		GameObject timeUp = Make( "TimeUp", board );
		// The TimeUp clip lasts 1.5 seconds, and its Hide event is set at that same point.
		Clip( Anim( timeUp ), "TimeUp", 1.5f, false, "Hide@1.5" );
		timeUp.AddComponent<BoardAnimationEvent>();

		// The left panel gets three texts and the right panel gets one. Their order follows the
		// params array passed in.
		ComboPanel( board, "ComboPanel_Left", "goldtext", "medalliontext", "bufftext" );
		ComboPanel( board, "ComboPanel_Right", "combo" );

		// BoardManager last, its fields set before the clone's Awake.
		BoardManager bm = go.AddComponent<BoardManager>();
		bm.gemSpacer = 0f;
		bm.gemOffset = new Vector2( -3.5f, 3.5f );
		bm.inputLimit = true;
		bm.onlyMatches = true;
		bm.timerBackground = timer;
		bm.boardDisplay = display;
		bm.leftBound = left;
		bm.rightBound = right;
		return go;
	}

	// A combo panel: its animator clips, and its texts on the panel sprite (the board reads them
	// from the panel's first child).
	static void ComboPanel( Transform board, string name, params string[] texts )
	{
		GameObject panel = Make( name, board );
		Animator a = Anim( panel );
		Clip( a, "Idle", 1f, true );
		Clip( a, "Expand", 0.5f, false );
		Clip( a, "Collapse", 0.5f, false );
		Clip( a, "Shake", 0.3f, false );
		// Both panels use the ComboPanel_Right sprite. This sprite must stay the first child made
		// under the panel, because the texts are read from there; making another child before it
		// would shift that position.
		Transform sprite = Sprite( panel.transform, "Panel", "ComboPanel_Right" ).transform;
		foreach( string text in texts )
		{
			Text( sprite, text );
		}
	}

	static void BuildBoardPrefabs()
	{
		// The gems: 64 cells and a spare.
		GameObject gem = Prefab( "BattleGem" );
		BattleGem bg = gem.AddComponent<BattleGem>();
		bg.m_sprite = Sprite( gem.transform, "Sprite" );
		bg.m_subTypeSprite = Sprite( gem.transform, "SubType" );
		bg.m_subTypeSprite.gameObject.SetActive( false );
		bg.m_countText = Text( gem.transform, "Count" );
		bg.m_countText.gameObject.SetActive( false );
		bg.m_highlight = Make( "Highlight", gem.transform );
		bg.m_highlight.SetActive( false );
		bg.m_gooSpread = Make( "GooSpread", gem.transform );
		bg.m_gooSpread.SetActive( false );
		bg.m_gooSpreadTime = 0.5f;
		Pooled( gem, InstanceType.None, 65 );

		GameObject sel = Prefab( "Effect_GemSelected" );
		sel.AddComponent<AnimRendererController>();
		Sprite( sel.transform, "Marker" );
		Pooled( sel, InstanceType.None, 5 );

		// TimedEffect pools 5 combo effects, each returning itself after 1 second through
		// EffectReturn.
		GameObject combo = TimedEffect( "Effect_GemCombo", 5, 1f );
		combo.AddComponent<Effect_Combo>().m_text = Text( combo.transform, "Text" );

		GameObject shock = TimedEffect( "Effect_GemCombo_Explosion", 3, 0.5f );
		GemShockwave gs = shock.AddComponent<GemShockwave>();
		gs.m_horizontal = Make( "Horizontal", shock.transform );
		gs.m_vertical = Make( "Vertical", shock.transform );

		TimedEffect( "Effect_GemExplode_DoubleRainbow", 2, 0.5f );
		TimedEffect( "Effect_BombDebris", 2, 0.5f );

		GameObject icon = Prefab( "Effect_UnitSpawnIcon" );
		Effect_Move move = icon.AddComponent<Effect_Move>();
		move.m_moveTime = 0.5f;
		UnitSpawnIcon usi = icon.AddComponent<UnitSpawnIcon>();
		usi.moveEfx = move;
		usi.classIcon = Sprite( icon.transform, "Icon" );
		Animator ia = Anim( icon );
		Clip( ia, "Idle", 1f, true );
		Clip( ia, "Vanish", 0.3f, false, "Return@0.3" );
		Pooled( icon, InstanceType.None, 10 );

		GameObject hole = Prefab( "BoardHole" );
		Sprite( hole.transform, "Sprite", "BoardHole" );
		Pooled( hole, InstanceType.None, 8 );
	}

	// A plain pooled effect that goes back by itself after seconds.
	static GameObject TimedEffect( string name, int count, float seconds, InstanceType type = InstanceType.None )
	{
		GameObject go = Prefab( name );
		EffectReturn er = go.AddComponent<EffectReturn>();
		er.m_returnTime = seconds;
		return Pooled( go, type, count );
	}

	// The `board` command: the gem grid as letters (row 0 at the top), with the screen point at
	// the centre of every row and column, for `drag` and `touch`.
	public static string BoardText()
	{
		// Returns "no board" when either the board singleton or the main camera is missing.
		BoardManager board = BoardManager.Instance;
		Camera cam = Camera.main;
		if( board == null || cam == null )
		{
			return "no board\n";
		}
		BattleGem[] gems = board.GetComponentsInChildren<BattleGem>();
		// The grid size is one more than the largest row and column index found among the gems.
		// Gems in rows 0 to 7 give rows = 8. With no gems the grid is 0 by 0, and only the header
		// and legend are printed.
		int rows = 0, cols = 0;
		foreach( BattleGem g in gems )
		{
			rows = Mathf.Max( rows, g.m_row + 1 );
			cols = Mathf.Max( cols, g.m_column + 1 );
		}
		string[,] grid = new string[rows, cols];
		float[] xs = new float[cols], ys = new float[rows];
		// This maps an orthographic camera's view to pixels. The half-height of the view is
		// orthographicSize, and the half-width is that size times aspect. At 1920×1080 with size
		// 5, a gem 2 units right of the camera gives 960 + 2/8.89 × 960 ≈ 1176.
		float halfW = Screen.width / 2f, halfH = Screen.height / 2f;
		float aspect = (float)Screen.width / Screen.height;
		foreach( BattleGem g in gems )
		{
			// Gems without a grid position (a negative row or column) are left out of both the
			// letters and the coordinates.
			if( g.m_row < 0 || g.m_column < 0 )
			{
				continue;
			}
			string type = g.m_gemType.ToString();
			// Most gem types print the first character of their enum name. Rainbow and Goo get
			// symbols instead.
			string letter = g.m_gemType == GemType.Rainbow ? "*" : g.m_gemType == GemType.Goo ? "~" : type.Substring( 0, 1 );
			if( g.m_subType != GemSubType.Standard )
			{
				// Any non-Standard subtype turns the letter lower case. The symbols "*" and "~"
				// have no case and stay as they are.
				letter = letter.ToLower();
			}
			grid[g.m_row, g.m_column] = letter;
			Vector3 p = g.transform.position - cam.transform.position;
			// Every gem in a column writes that column's x, and every gem in a row writes that
			// row's y, so the last one processed is kept. Screen y grows upward: a gem 1 unit
			// above the camera at height 1080 and size 5 gives 540 + 1/5 × 540 = 648.
			xs[g.m_column] = halfW + p.x / ( cam.orthographicSize * aspect ) * halfW;
			ys[g.m_row] = halfH + p.y / cam.orthographicSize * halfH;
		}
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Append( "      x:" );
		for( int c = 0; c < cols; c++ )
		{
			// Positions are truncated to whole pixels and padded to 5 characters, matching the
			// width of each grid cell below.
			sb.Append( ( (int)xs[c] ).ToString().PadLeft( 5 ) );
		}
		sb.AppendLine();
		for( int r = 0; r < rows; r++ )
		{
			// "y:" plus a 4-wide number plus two spaces makes 8 characters. This is the same width
			// as the "      x:" header, so the columns line up.
			sb.Append( "y:" ).Append( ( (int)ys[r] ).ToString().PadLeft( 4 ) ).Append( "  " );
			for( int c = 0; c < cols; c++ )
			{
				// Empty cells, including those whose gem was skipped, print as ".".
				sb.Append( ( grid[r, c] ?? "." ).PadLeft( 5 ) );
			}
			sb.AppendLine();
		}
		sb.AppendLine( "(R red, G green, B blue, Y yellow, P purple, O orange, * rainbow, T time, D rock, F ice, ~ goo, " +
			"lower case: carries a coin/medallion/buff/bomb)" );
		return sb.ToString();
	}
}

using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Briteto;

// The first scene of the game, as Unity would load it: one GameObject per manager the scripts
// expect, the screens with their inspector fields, and the prefabs the scripts instantiate or take
// from the pool (blank placeholders with the components, children and animator clips the code
// looks up). Every root is built inactive, its fields set, then switched on in the order the
// managers need (whose Instance others cache in Awake first).
// The parts: Scene.cs (managers and helpers), SceneUi.cs (map, popups, prebattle, post round, HUD),
// SceneBoard.cs (the gem board prefab and its pools), SceneUnits.cs (the war's pooled prefabs).
public static partial class Scene
{
	// Where the game's server stand-in answers when no --server is given: a local port nobody
	// listens on, so the game finds itself offline at once.
	public const string OfflineServer = "http://127.0.0.1:9";

	static Transform s_prefabs;	// inactive root holding every prefab
	static readonly List<GameObject> s_roots = new List<GameObject>();
	static PoolManager s_pool;

	public static void Build( string serverUrl )
	{
		Web.serverSite = string.IsNullOrEmpty( serverUrl ) ? OfflineServer : serverUrl.TrimEnd( '/' );

		s_roots.Clear();
		GameObject prefabs = new GameObject( "Prefabs" );
		prefabs.SetActive( false );
		s_prefabs = prefabs.transform;

		// Cameras: the battle's camera (Camera.main), the map's camera that PanZoom finds by name and
		// moves and scales, and the UI camera holding the nine screen anchors.
		GameObject mainCam = Root( "BattleCamera", typeof( Camera ), typeof( tk2dCamera ) );
		mainCam.tag = "MainCamera";
		mainCam.transform.position = new Vector3( 0f, 0f, -50f );
		mainCam.GetComponent<Camera>().orthographicSize = 5f;
		GameObject mapCam = Root( "tk2dMapCamera", typeof( Camera ), typeof( tk2dCamera ) );
		mapCam.transform.position = new Vector3( 0f, 0f, -50f );
		mapCam.GetComponent<Camera>().orthographicSize = 5f;
		GameObject uiCam = Root( "tk2dUICamera", typeof( Camera ), typeof( tk2dCamera ) );
		uiCam.transform.position = new Vector3( 0f, 0f, -100f );
		uiCam.GetComponent<Camera>().orthographicSize = 5f;
		uiCam.GetComponent<Camera>().enabled = false;	// Camera.main is the battle's

		// Managers whose Instance others cache in Awake come first.
		BuildSettings();
		Root( "EventManager", typeof( EventManager ) );
		Root( "CoroutineManager", typeof( CoroutineManager ) );
		BuildLocalisation();
		BuildPool();
		Root( "VersionManager", typeof( VersionManager ) ).GetComponent<VersionManager>().version = "1.0";
		Root( "ConnectionChecker", typeof( ConnectionChecker ) );
		Root( "NetworkManager", typeof( Briteto.NetworkManager ) );
		Root( "User", typeof( User ) );
		BuildBattleManager();
		BuildUnitManager();
		BuildFragments();
		Root( "PriceManager", typeof( PriceManager ) );
		BuildAudio();
		Root( "MusicManager", typeof( MusicManager ) );
		Root( "GemManager", typeof( GemManager ) );
		Root( "AchievementManager", typeof( AchievementManager ) );
		Root( "ArmyManager", typeof( ArmyManager ) );
		GameObject skills = Root( "SkillManager", typeof( SkillManager ) );
		SpriteRenderer fade = Child<SpriteRenderer>( skills.transform, "ScreenFade" );
		fade.localBounds = new Bounds( Vector3.zero, new Vector3( 40f, 24f, 0f ) );
		skills.GetComponent<SkillManager>().m_screenFade = fade;	// darkens the screen while a spell is aimed
		SpellButtons( skills.GetComponent<SkillManager>() );
		Root( "ImpulseAdvertisementSettings", typeof( ImpulseAdvertisementSettings ) );

		// The game manager before every uiObject (they anchor themselves in Awake).
		BuildGameManager( uiCam.transform );
		Root( "ScreenManager", typeof( ScreenManager ) );
		Root( "TutorialManager", typeof( TutorialManager ) );
		Root( "NotificationManager", typeof( NotificationManager ) );
		Root( "StoreManager", typeof( StoreManager ) );
		BuildTooltip();
		BuildErrorMessage();
		BuildConnectMessage();
		BuildGoldRushBar();

		BuildUiPrefabs();
		BuildBoardPrefabs();
		BuildUnitPrefabs();

		BuildMap();
		BuildBattleInspect();
		BuildPrebattle();
		BuildPostRound();
		BuildShop();
		BuildCredits();
		BuildUnitInspect();

		// Switched on in creation order: Awake and OnEnable run now, Start at the first frame.
		foreach( GameObject root in s_roots )
		{
			root.SetActive( true );
		}
	}

	// ---- managers ----

	static void BuildSettings()
	{
		Settings s = Root( "Settings", typeof( Settings ) ).GetComponent<Settings>();
		// The board's inspector values: gem motion, strict moves, rainbow and medallion gem limits.
		s.m_gemSwapSpeed = 8f;
		s.m_gemFallSpeed = 10f;
		s.m_gemAccelerate = 30f;
		s.m_gemFallSpeedLimit = 20f;
		s.m_gemBounceBackSpeed = 2f;
		s.m_gemBounceDistance = 0.1f;
		s.m_gemOffsetTimed = 0.02f;
		s.m_gemHangTime = 0.5f;
		s.m_gemSquish = true;
		s.m_gemSquishMin = 0.05f;
		s.m_gemSquishMax = 0.15f;
		s.m_gemSquishSpeed = 2f;
		s.m_gemBounce = true;
		s.m_strictMoves = true;
		s.m_slowTimeOnMatch = false;
		s.m_pRainbow = 1;
		s.m_mRainbow = 1;
		s.m_lRainbow = 2;
		s.m_mMedallion = 3;
	}

	// A sheet read from its bundled file; with --server it is downloaded from the server too.
	static SheetFetcher Sheet( Transform parent, string name, string resource, SheetFetcher.CropStyle crop, int cropX, int cropY )
	{
		SheetFetcher f = Make( name + "Fetcher", parent ).AddComponent<SheetFetcher>();
		f.Name = name;
		f.fallbackOnly = Web.serverSite == OfflineServer;
		f.URL = Web.serverSite + "/" + resource + ".csv";
		f.cropStyle = crop;
		f.cropX = cropX;
		f.cropY = cropY;
		f.fallBackFile = Resources.Load( resource ) as TextAsset;
		return f;
	}

	static void BuildLocalisation()
	{
		GameObject go = Root( "LocalisationManager", typeof( LocalisationManager ) );
		LocalisationManager lm = go.GetComponent<LocalisationManager>();
		lm.languageSelected = "en-US";
		lm.localFetcher = Sheet( go.transform, "Localisation", "Localisation", SheetFetcher.CropStyle.None, 0, 0 );
	}

	static void BuildBattleManager()
	{
		GameObject go = Root( "BattleManager", typeof( BattleManager ) );
		go.GetComponent<BattleManager>().mapFetcher = Sheet( go.transform, "Battles", "Battles", SheetFetcher.CropStyle.All, 1, 0 );
	}

	static void BuildUnitManager()
	{
		GameObject go = Root( "UnitManager", typeof( UnitManager ) );
		UnitManager um = go.GetComponent<UnitManager>();
		um.m_statFetcher = Sheet( go.transform, "UnitStats", "UnitStats", SheetFetcher.CropStyle.None, 0, 0 );
		um.m_levelFetcher = Sheet( go.transform, "UnitLevels", "UnitLevels", SheetFetcher.CropStyle.None, 0, 0 );
		um.m_baseMaterial = new Material();
		um.m_baseSpriteMaterial = new Material();
	}

	static void BuildFragments()
	{
		GameObject go = Root( "FragmentManager", typeof( FragmentManager ) );
		go.GetComponent<FragmentManager>().m_fragmentFetcher = Sheet( go.transform, "Fragments", "Fragments", SheetFetcher.CropStyle.None, 0, 0 );
	}

	static void BuildAudio()
	{
		// The clips' holders sit below the manager; their path from it prefixes the event names
		// ("Music/Forest/Gemboard/" + "Start"). The clips themselves are blank placeholders.
		GameObject go = Root( "AudioManager", typeof( AudioManager ) );
		AudioManager am = go.GetComponent<AudioManager>();
		am.m_numPooledAudioSourcePackages = 20;
		foreach( string path in AudioEvents )
		{
			int slash = path.LastIndexOf( '/' );
			Transform holder = Path( go.transform, path.Substring( 0, slash ) );
			AudioClipPackageHolder h = holder.GetComponent<AudioClipPackageHolder>() ?? holder.gameObject.AddComponent<AudioClipPackageHolder>();
			AudioEventPackage p = NewAudioEvent( path, path.Substring( slash + 1 ), path.StartsWith( "Music/" ) );
			List<AudioEventPackage> list = new List<AudioEventPackage>( h.m_audioClipPackages ?? new AudioEventPackage[0] );
			list.Add( p );
			h.m_audioClipPackages = list.ToArray();
		}
	}

	static AudioEventPackage NewAudioEvent( string path, string name, bool music )
	{
		// AudioEventPackage has only a copy constructor: copy from a blank one.
		AudioEventPackage blank = (AudioEventPackage)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject( typeof( AudioEventPackage ) );
		blank.m_audioFiles = new string[] { "Audio/" + path };
		blank.m_eventName = name;
		blank.m_maxInstances = 1;
		blank.m_volume = 1f;
		blank.m_pitch = 1f;
		AudioEventPackage p = new AudioEventPackage( blank );
		p.m_loop = music;
		p.m_audioGroup = music ? AudioEventPackage.AudioGroup.Music : AudioEventPackage.AudioGroup.SFX;
		return p;
	}

	// The audio events the code plays: its fixed names, plus the ones it builds from a region or
	// a side (each plays a blank placeholder clip).
	static string[] AudioEvents
	{
		get
		{
			List<string> names = new List<string>
			{
				"SFX/UI/Click", "SFX/UI/Beep", "SFX/UI/Battle/ReinforcementsHorn", "SFX/UI/PostBattleScreen/ObjectiveComplete",
				"SFX/Gems/Break", "SFX/Gems/Smash", "SFX/Gems/LineBreak", "SFX/Gems/LineBreakLightning", "SFX/Gems/FiveMatchBreak", "SFX/Gems/Reward", "SFX/Gems/RainbowColourBreak", "SFX/Gems/DoubleRainbow",
				"SFX/Gems/GooSpread", "SFX/Gems/BombExplosion", "SFX/GoldRush/Event", "SFX/Coins/Cascade", "SFX/Coins/SmallExplosion",
				"SFX/Stings/PostBattleBigReward", "SFX/Stings/PostBattleReward", "SFX/Characters/Attack/Shoot",
				"SFX/Characters/Attack/Clang", "SFX/Characters/Spawn/Skeleton", "SFX/Spells/Gravity/ImpactHeavy",
				"SFX/Spells/Gravity/ImpactMedium", "SFX/Spells/Gravity/ImpactLight", "Ambience/Battle",
				"Dialog/Battle/Boss/Growl", "Dialog/Battle/Boss/GrowlLong",
				"Music/BattleWin", "Music/BattleLost", "Music/GoldRush",
			};
			foreach( string side in new[] { "Human", "Troll" } )
			{
				foreach( string line in new[] { "BattleCry", "Happy", "Hurt", "Dead", "FewShoutOneShot", "ManyShoutOneShot" } )
				{
					names.Add( "Dialog/Battle/" + side + "/" + line );
				}
			}
			foreach( string region in Enum.GetNames( typeof( eRegion ) ) )
			{
				names.Add( "Music/" + region + "/Gemboard/Start" );
				names.Add( "Music/" + region + "/Gemboard/End" );
				names.Add( "Music/" + region + "/Battle" );
				names.Add( "Music/" + region + "/Battle_Gate" );
			}
			return names.ToArray();
		}
	}

	static void BuildPool()
	{
		// Filled with the prefabs in BuildUnitPrefabs / BuildBoardPrefabs / BuildUiPrefabs.
		GameObject go = Root( "PoolManager", typeof( PoolManager ) );
		PoolManager pm = go.GetComponent<PoolManager>();
		s_pool = pm;
		pm.m_instances = new GameObject[0];
		pm.m_prefabs = new GameObject[0];
		pm.battleTexture = new Texture();
		// The audio sources' pool (m_audioPrefabs, not m_prefabs).
		GameObject audio = Prefab( "AudioSourcePackage", typeof( AudioSource ), typeof( AudioSourcePackage ), typeof( PoolObject ) );
		audio.GetComponent<PoolObject>().m_count = 20;
		pm.m_audioPrefabs = new GameObject[] { audio };
	}

	// A pooled prefab: typed ones go to m_instances, the rest (found by name) to m_prefabs.
	static GameObject Pooled( GameObject prefab, InstanceType type, int count )
	{
		PoolObject po = prefab.GetComponent<PoolObject>() ?? prefab.AddComponent<PoolObject>();
		po.m_type = type;
		po.m_count = count;
		if( type != InstanceType.None )
			s_pool.m_instances = Append( s_pool.m_instances, prefab );
		else
			s_pool.m_prefabs = Append( s_pool.m_prefabs, prefab );
		return prefab;
	}

	static GameObject[] Append( GameObject[] a, GameObject g )
	{
		List<GameObject> l = new List<GameObject>( a );
		l.Add( g );
		return l.ToArray();
	}

	static void BuildGameManager( Transform uiCam )
	{
		GameObject go = Root( "GameManager", typeof( GameManager ) );
		GameManager gm = go.GetComponent<GameManager>();
		gm.m_transitionTime = 0.5f;
		// The nine anchors at the UI camera's corners, edges and centre (screen 1280x720, size 5).
		float w = 5f * Screen.width / Screen.height, h = 5f;
		gm.m_aUpperLeft = Anchor( uiCam, "Anchor_UpperLeft", -w, h );
		gm.m_aUpperCenter = Anchor( uiCam, "Anchor_UpperCenter", 0f, h );
		gm.m_aUpperRight = Anchor( uiCam, "Anchor_UpperRight", w, h );
		gm.m_aMiddleLeft = Anchor( uiCam, "Anchor_MiddleLeft", -w, 0f );
		gm.m_aMiddleCenter = Anchor( uiCam, "Anchor_MiddleCenter", 0f, 0f );
		gm.m_aMiddleRight = Anchor( uiCam, "Anchor_MiddleRight", w, 0f );
		gm.m_aLowerLeft = Anchor( uiCam, "Anchor_LowerLeft", -w, -h );
		gm.m_aLowerCenter = Anchor( uiCam, "Anchor_LowerCenter", 0f, -h );
		gm.m_aLowerRight = Anchor( uiCam, "Anchor_LowerRight", w, -h );

		gm.m_coinPrefab = Prefab( "Coin", typeof( tk2dSprite ) );
		gm.m_purchasePopup = BuyPopup( go.transform );
		gm.m_playerInfo = PlayerInfo( go.transform );
		gm.m_boardPrefab = BoardPrefab();
	}

	static Transform Anchor( Transform parent, string name, float x, float y )
	{
		GameObject a = Make( name, parent );
		a.transform.localPosition = new Vector3( x, y, 100f );
		return a.transform;
	}

	// ---- helpers ----

	// A scene root, built inactive; Build switches the roots on in creation order.
	static GameObject Root( string name, params Type[] comps )
	{
		GameObject go = new GameObject( name );
		go.SetActive( false );
		s_roots.Add( go );
		foreach( Type t in comps )
		{
			go.AddComponent( t );
		}
		return go;
	}

	// A prefab under the inactive "Prefabs" root (no Awake; Instantiate or the pool clones it).
	static GameObject Prefab( string name, params Type[] comps )
	{
		return Make( name, s_prefabs, comps );
	}

	static GameObject Make( string name, Transform parent, params Type[] comps )
	{
		GameObject go = new GameObject( name );
		go.transform.SetParent( parent, false );
		foreach( Type t in comps )
		{
			go.AddComponent( t );
		}
		return go;
	}

	// A child with a component T.
	static T Child<T>( Transform parent, string name ) where T : Component
	{
		return Make( name, parent ).AddComponent<T>();
	}

	// The transform at a slash path under parent, made where missing.
	static Transform Path( Transform parent, string path )
	{
		Transform t = parent;
		foreach( string part in path.Split( '/' ) )
		{
			Transform c = t.Find( part );
			t = c != null ? c : Make( part, t ).transform;
		}
		return t;
	}

	static tk2dTextMesh Text( Transform parent, string name, string text = "" )
	{
		GameObject go = Make( name, parent, typeof( MeshRenderer ) );
		tk2dTextMesh t = go.AddComponent<tk2dTextMesh>();
		t.text = text;
		return t;
	}

	static tk2dSprite Sprite( Transform parent, string name, string sprite = null )
	{
		GameObject go = Make( name, parent, typeof( MeshRenderer ) );
		tk2dSprite s = go.AddComponent<tk2dSprite>();
		if( sprite != null )
		{
			s.SetSprite( sprite );
		}
		return s;
	}

	// Text with its drop shadow: children "Text" and "Shadow".
	static DropShadowText Shadow( Transform parent, string name )
	{
		DropShadowText d = Child<DropShadowText>( parent, name );
		d.m_mainText = Text( d.transform, "Text" );
		d.m_dropShadowText = Text( d.transform, "Shadow" );
		return d;
	}

	// A button: T with a tk2dUIItem, a collider and a child sprite (and optional child text).
	static T Button<T>( Transform parent, string name, string label = null ) where T : uiButton
	{
		GameObject go = Make( name, parent, typeof( tk2dUIItem ), typeof( BoxCollider ) );
		tk2dSprite sprite = Sprite( go.transform, "Sprite" );
		if( label != null )
		{
			Text( go.transform, "Label", label );
		}
		T button = go.AddComponent<T>();
		button.m_baseSprite = sprite;	// set in the inspector: code may use it before the button wakes
		return button;
	}

	// A popup's button: a sliced sprite, a text and a symbol (uiPopupMessage resizes and relabels
	// them).
	static uiButton SlicedButton( Transform parent, string name, string label )
	{
		GameObject go = Make( name, parent, typeof( tk2dUIItem ), typeof( BoxCollider ) );
		tk2dSlicedSprite sprite = Make( "Sprite", go.transform, typeof( MeshRenderer ) ).AddComponent<tk2dSlicedSprite>();
		uiButton button = go.AddComponent<uiButton>();
		button.m_baseSprite = sprite;
		button.m_btnText = Text( go.transform, "Label", label );
		button.m_symbol = Make( "Symbol", go.transform, typeof( MeshRenderer ) ).GetComponent<MeshRenderer>();
		return button;
	}

	static uiButton Button( Transform parent, string name, string label = null )
	{
		return Button<uiButton>( parent, name, label );
	}

	// An animator clip with its animation events ("Function@time").
	static AnimationClip Clip( Animator animator, string name, float length, bool loop, params string[] events )
	{
		List<AnimationEvent> list = new List<AnimationEvent>();
		foreach( string e in events )
		{
			string[] parts = e.Split( '@' );
			AnimationEvent ev = new AnimationEvent();
			ev.functionName = parts[0];
			ev.time = float.Parse( parts[1], System.Globalization.CultureInfo.InvariantCulture );
			list.Add( ev );
		}
		return animator.AddClip( name, length, loop, list.ToArray() );
	}

	static Animator Anim( GameObject go )
	{
		return go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
	}

	// Sets a private [SerializeField] field.
	static void SetField( object target, string field, object value )
	{
		target.GetType().GetField( field, BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( target, value );
	}
}

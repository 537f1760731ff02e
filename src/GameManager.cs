using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Briteto;
using Event = Briteto.Event;

/// <summary>
/// The game's state machine: which screen is up (map, prebattle, battle), the screen anchors the UI
/// hangs from, the pause flag, the buy popup and the coin effects of purchases and rewards.
/// Every change of state runs as a transition; when the new state's screen is up,
/// GameStateTransitionComplete is posted (BoardManager starts its board on it).
/// Must wake before every uiObject, since they anchor themselves in Awake.
/// </summary>
public class GameManager : MonoBehaviour
{
	public static GameManager Instance { get; private set; }

	public enum eState
	{
		MainMenu,		// the map, with its popups (battle inspect, medallion delivery ...)
		Prebattle,		// ScreenPrebattle over the hidden map
		BattleGems,		// the battle: board, war, post round and results
		Reload,			// the player's data was replaced: popups closed, map rebuilt, then MainMenu
	}

	// Sorting layers and layers the renderers are put on
	public const int SORTING_LAYER_ID_DEFAULT	= 0;
	public const int SORTING_LAYER_ID_GROUND	= 1;
	public const int SORTING_LAYER_ID_UI		= 2;
	public const int LAYER_ID_DEFAULT			= 0;

	// Depth that battle effects are drawn at, in front of the units (0) and behind the UI
	public const float EffectsZ = -1f;

	/// <summary>
	/// Reward and purchase coins: numToSpawn coins come up around spawn (x in spawnOffsets.x..y,
	/// y in spawnOffsets.z..w) one every spawnDelay seconds, wait moveDelay, then all fly to
	/// destination together.
	/// </summary>
	[System.Serializable]
	public struct BurstCoin
	{
		public string name;
		public Vector3 spawn;
		public Vector4 spawnOffsets;
		public float spawnDelay;
		public int numToSpawn;
		public float moveDelay;
		public Vector3 destination;
		public System.Action callback;				// every coin has arrived
		public System.Action onCoinsStartMoving;	// the coins leave the spawn

		public BurstCoin( string in_name, Vector3 in_spawn, Vector4 in_spawnOffsets, float in_spawnDelay, int in_numToSpawn, float in_moveDelay, Vector3 in_destination, System.Action in_callback, System.Action in_onCoinsStartMoving )
		{
			name				= in_name;
			spawn				= in_spawn;
			spawnOffsets		= in_spawnOffsets;
			spawnDelay			= in_spawnDelay;
			numToSpawn			= in_numToSpawn;
			moveDelay			= in_moveDelay;
			destination			= in_destination;
			callback			= in_callback;
			onCoinsStartMoving	= in_onCoinsStartMoving;
		}
	}

	/// <summary>
	/// A stream of coins: for the length of the effect a coin comes up around spawn every
	/// spawnDelay seconds (every frame at 0) and flies straight on to destination, each taking
	/// between travelTime.x and travelTime.y seconds.
	/// </summary>
	[System.Serializable]
	public class FlowyCoin
	{
		public string name;
		public Vector3 spawn;
		public Vector4 spawnOffsets;
		public float spawnDelay;
		public Vector2 travelTime;
		public Vector3 destination;
		public System.Action callback;
		public System.Action onCoinsStartMoving;

		public FlowyCoin( string in_name, Vector3 in_spawn, Vector4 in_spawnOffsets, float in_spawnDelay, Vector2 in_travelTime, Vector3 in_destination, System.Action in_callback, System.Action in_onCoinsStartMoving )
		{
			name				= in_name;
			spawn				= in_spawn;
			spawnOffsets		= in_spawnOffsets;
			spawnDelay			= in_spawnDelay;
			travelTime			= in_travelTime;
			destination			= in_destination;
			callback			= in_callback;
			onCoinsStartMoving	= in_onCoinsStartMoving;
		}
	}

	// Screen anchors (children of the UI camera, at its corners, edges and centre)
	public Transform m_aUpperLeft;
	public Transform m_aUpperCenter;
	public Transform m_aUpperRight;
	public Transform m_aMiddleLeft;
	public Transform m_aMiddleCenter;
	public Transform m_aMiddleRight;
	public Transform m_aLowerLeft;
	public Transform m_aLowerCenter;
	public Transform m_aLowerRight;

	public uiPlayerInfo m_playerInfo = null;		// the gold, medallion and star counters
	public GameObject m_boardPrefab = null;			// the gem board (BoardManager), made for every round
	public uiBuyPopup m_purchasePopup = null;		// the purchase confirmation, hidden until PurchasePopup
	public GameObject m_coinPrefab = null;			// one coin of the purchase effects (a tk2d sprite, "Icon_<name>")
	public float m_transitionTime = 0.5f;			// seconds from a screen change to GameStateTransitionComplete

	private eState m_state = eState.MainMenu;
	private Coroutine m_transition = null;	// the change of state running, if any
	private EventManager m_eventManager = null;
	private GameObject m_board = null;
	private float m_timeScaleBeforePause = 1f;
	private bool m_battleDecided = false;	// a BattleResult came for the battle being fought

	public eState GameState
	{
		get { return m_state; }
	}

	public bool Paused { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		m_eventManager = EventManager.Instance;
		m_purchasePopup.gameObject.SetActive( false );

		// The map is the first screen.
		TryChangeState( eState.MainMenu, true );
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void Update()
	{
		UpdateEvents();

		// Escape is the phone's back button.
		if( Input.GetKeyDown( KeyCode.Escape ) )
		{
			switch( m_state )
			{
			case eState.MainMenu:
				m_eventManager.AddEvent( new Event( eEvent.ClosePopups ) );
				break;
			case eState.Prebattle:
				ScreenPrebattle.Instance.Back();
				break;
			case eState.BattleGems:
				m_eventManager.AddEvent( new Event( eEvent.BackButtonPressed ) );
				break;
			}
		}
	}

	private void UpdateEvents()
	{
		int id = GetInstanceID();

		while( m_eventManager.HasEvent( eEvent.InspectBattle, id ) )
		{
			EventInspectBattle inspect = (EventInspectBattle)m_eventManager.NextEvent( eEvent.InspectBattle, id );
			if( inspect.m_action == uiEventAction.Accepted )
			{
				TryChangeState( eState.Prebattle, false );
			}
		}

		while( m_eventManager.HasEvent( eEvent.BattleResult, id ) )
		{
			m_eventManager.NextEvent( eEvent.BattleResult, id );
			m_battleDecided = true;
		}

		while( m_eventManager.HasEvent( eEvent.GameState, id ) )
		{
			EventGameState gameState = (EventGameState)m_eventManager.NextEvent( eEvent.GameState, id );
			switch( gameState.m_state )
			{
			case EventGameState.eGameState.GameBattle:
				TryChangeState( eState.BattleGems, false );
				break;
			// The post round's Next: a battle not yet decided goes on with a new board for the
			// next round.
			case EventGameState.eGameState.WarEnd:
				if( m_state == eState.BattleGems && m_battleDecided == false )
				{
					TryChangeState( eState.BattleGems, true );
				}
				break;
			// The results' Continue: back to the map.
			case EventGameState.eGameState.BattleEnd:
				TryChangeState( eState.MainMenu, false );
				break;
			}
		}

		// Buy or cancel on the purchase popup closes it; Buy's own action was run by the button.
		while( m_eventManager.HasEvent( eEvent.PurchasePopup, id ) )
		{
			EventPurchasePopup purchase = (EventPurchasePopup)m_eventManager.NextEvent( eEvent.PurchasePopup, id );
			if( purchase.m_action == uiEventAction.Accepted || purchase.m_action == uiEventAction.Closed )
			{
				m_purchasePopup.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Starts the change to newState. Refused while another change runs or when already in that
	/// state, unless forced (a forced change to the same state runs it again: BattleGems then
	/// makes a new board for the next round).
	/// </summary>
	public void TryChangeState( eState newState, bool force )
	{
		if( force == false && ( m_transition != null || newState == m_state ) )
		{
			if( Settings.Instance.m_logMessages )
			{
				TDebug.LogWarning( "GameManager: change from " + m_state + " to " + newState + " refused." );
			}
			return;
		}

		if( m_transition != null )
		{
			StopCoroutine( m_transition );
		}
		m_transition = StartCoroutine( ChangeState( newState ) );
	}

	private IEnumerator ChangeState( eState newState )
	{
		eState oldState = m_state;

		if( Settings.Instance.m_logMessages )
		{
			TDebug.Log( "GameManager: " + oldState + " -> " + newState );
		}

		ExitState( oldState, newState );
		m_state = newState;

		// One frame, so every listener has handled the events that asked for this change (User
		// sets the accepted battle before the prebattle screen reads it).
		yield return null;

		switch( newState )
		{
		case eState.MainMenu:
			ScreenMap.Instance.gameObject.SetActive( true );
			m_eventManager.AddEvent( new EventGameState( EventGameState.eGameState.GameMain, 0, 0 ).AsEvent );
			if( oldState == eState.Prebattle )
			{
				// Backing out of the prebattle drops the accepted battle.
				m_eventManager.AddEvent( new EventInspectBattle( null, uiEventAction.Closed, null ).AsEvent );
			}
			if( oldState == eState.Prebattle || oldState == eState.BattleGems )
			{
				// Saving is allowed again, the map camera comes back and nodes a battle unlocked
				// are opened on the map.
				m_eventManager.AddEvent( new Event( eEvent.GameCanSave ) );
			}
			ScreenMap.Instance.RefreshNodes();
			break;

		case eState.Prebattle:
			ScreenMap.Instance.gameObject.SetActive( false );
			ScreenPrebattle.Instance.gameObject.SetActive( true );
			break;

		case eState.BattleGems:
			if( oldState != eState.BattleGems )
			{
				m_battleDecided = false;
			}
			ScreenMap.Instance.gameObject.SetActive( false );
			m_playerInfo.SetInBattleDisplay( true );

			m_board = (GameObject)Instantiate( m_boardPrefab );
			m_board.name = m_boardPrefab.name;
			m_board.SetActive( true );
			BoardManager.Instance.pauseButton.OnClick += PauseClicked;

			// The board starts and polls its events from its first frames on.
			yield return null;
			yield return null;
			if( oldState != eState.BattleGems )
			{
				m_eventManager.AddEvent( new EventGameState( EventGameState.eGameState.BattleStart, 0, 0 ).AsEvent );
			}
			break;

		case eState.Reload:
			m_eventManager.AddEvent( new Event( eEvent.ClosePopups ) );
			// The new data is loaded right after the change was asked for.
			while( User.Instance.Loggedin == false )
			{
				yield return null;
			}
			yield return null;
			break;
		}

		yield return new WaitForSeconds( m_transitionTime );

		m_eventManager.AddEvent( new Event( eEvent.GameStateTransitionComplete ) );
		m_transition = null;

		if( newState == eState.Reload )
		{
			TryChangeState( eState.MainMenu, true );
		}
	}

	private void ExitState( eState oldState, eState newState )
	{
		switch( oldState )
		{
		case eState.Prebattle:
			if( newState != eState.Prebattle )
			{
				ScreenPrebattle.Instance.gameObject.SetActive( false );
			}
			break;

		case eState.BattleGems:
			SetPaused( false );
			if( m_board != null )
			{
				Destroy( m_board );
				m_board = null;
			}
			if( newState != eState.BattleGems )
			{
				m_playerInfo.SetInBattleDisplay( false );
			}
			break;
		}
	}

	private void PauseClicked()
	{
		SetPaused( !Paused );
	}

	private void SetPaused( bool paused )
	{
		if( paused == Paused )
		{
			return;
		}

		Paused = paused;
		if( paused )
		{
			m_timeScaleBeforePause = Time.timeScale;
			Time.timeScale = 0f;
			m_eventManager.AddEvent( new Event( eEvent.GamePaused ) );
		}
		else
		{
			Time.timeScale = m_timeScaleBeforePause;
			m_eventManager.AddEvent( new Event( eEvent.GameUnPaused ) );
		}
	}

	/// <summary>
	/// Called with SendMessage by the prebattle screen's back: to the map.
	/// </summary>
	public void BackClicked()
	{
		if( m_state == eState.Prebattle )
		{
			TryChangeState( eState.MainMenu, false );
		}
	}

	public Transform Anchor( tk2dBaseSprite.Anchor anchor )
	{
		switch( anchor )
		{
		case tk2dBaseSprite.Anchor.UpperLeft:		return m_aUpperLeft;
		case tk2dBaseSprite.Anchor.UpperCenter:		return m_aUpperCenter;
		case tk2dBaseSprite.Anchor.UpperRight:		return m_aUpperRight;
		case tk2dBaseSprite.Anchor.MiddleLeft:		return m_aMiddleLeft;
		case tk2dBaseSprite.Anchor.MiddleCenter:	return m_aMiddleCenter;
		case tk2dBaseSprite.Anchor.MiddleRight:		return m_aMiddleRight;
		case tk2dBaseSprite.Anchor.LowerLeft:		return m_aLowerLeft;
		case tk2dBaseSprite.Anchor.LowerCenter:		return m_aLowerCenter;
		case tk2dBaseSprite.Anchor.LowerRight:		return m_aLowerRight;
		}
		return m_aMiddleCenter;
	}

	/// <summary>
	/// Asks to confirm a medallion purchase: the buy popup shows cost and description in front of
	/// the screen centre (offset from it); Buy runs onBuy, Buy or Cancel closes it.
	/// </summary>
	public void PurchasePopup( int cost, string description, System.Action onBuy, Vector3 offset )
	{
		m_purchasePopup.transform.parent = Anchor( tk2dBaseSprite.Anchor.MiddleCenter );
		m_purchasePopup.transform.localPosition = offset;
		m_purchasePopup.gameObject.SetActive( true );
		// SetData greys Buy when it is too dear; a new purchase starts from an enabled Buy.
		m_purchasePopup.m_buyBtn.Enable();
		m_purchasePopup.SetData( cost, description, onBuy );
	}

	/// <summary>
	/// The coins of a BurstCoin; run it as a coroutine. Unscaled time, so it also plays while the
	/// game is paused. duration is the flight from spawn to destination.
	/// </summary>
	public IEnumerator PurchaseEffectsBurst( BurstCoin data, float duration )
	{
		List<Transform> coins = new List<Transform>();
		List<Vector3> starts = new List<Vector3>();

		for( int i = 0; i < data.numToSpawn; i++ )
		{
			Transform coin = SpawnCoin( data.name, data.spawn, data.spawnOffsets );
			coins.Add( coin );
			starts.Add( coin.position );
			if( data.spawnDelay > 0f )
			{
				yield return WaitUnscaled( data.spawnDelay );
			}
		}

		if( data.moveDelay > 0f )
		{
			yield return WaitUnscaled( data.moveDelay );
		}

		if( data.onCoinsStartMoving != null )
		{
			data.onCoinsStartMoving();
		}

		float time = 0f;
		while( time < duration )
		{
			time += Time.unscaledDeltaTime;
			float t = duration > 0f ? Mathf.Clamp01( time / duration ) : 1f;
			for( int i = 0; i < coins.Count; i++ )
			{
				coins[i].position = Vector3.Lerp( starts[i], data.destination, t );
			}
			yield return null;
		}

		for( int i = 0; i < coins.Count; i++ )
		{
			Destroy( coins[i].gameObject );
		}

		if( data.callback != null )
		{
			data.callback();
		}
	}

	/// <summary>
	/// The coins of a FlowyCoin, for duration seconds; run it as a coroutine. unscaledTime runs it
	/// on unscaled time, so it also plays while the game is paused.
	/// </summary>
	public IEnumerator PurchaseEffects( FlowyCoin data, float duration, bool unscaledTime )
	{
		List<Transform> coins = new List<Transform>();
		List<Vector3> starts = new List<Vector3>();
		List<float> ages = new List<float>();
		List<float> travels = new List<float>();

		float time = 0f;
		float nextSpawn = 0f;
		bool started = false;

		// Coins come up while the effect lasts; it ends when the last one has arrived.
		while( time < duration || coins.Count > 0 )
		{
			if( time < duration && time >= nextSpawn )
			{
				Transform coin = SpawnCoin( data.name, data.spawn, data.spawnOffsets );
				coins.Add( coin );
				starts.Add( coin.position );
				ages.Add( 0f );
				travels.Add( Random.Range( data.travelTime.x, data.travelTime.y ) );
				nextSpawn = time + data.spawnDelay;

				if( started == false )
				{
					started = true;
					if( data.onCoinsStartMoving != null )
					{
						data.onCoinsStartMoving();
					}
				}
			}

			yield return null;

			float delta = unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			time += delta;

			for( int i = coins.Count - 1; i >= 0; i-- )
			{
				ages[i] += delta;
				float t = travels[i] > 0f ? Mathf.Clamp01( ages[i] / travels[i] ) : 1f;
				coins[i].position = Vector3.Lerp( starts[i], data.destination, t );
				if( t >= 1f )
				{
					Destroy( coins[i].gameObject );
					coins.RemoveAt( i );
					starts.RemoveAt( i );
					ages.RemoveAt( i );
					travels.RemoveAt( i );
				}
			}
		}

		if( data.callback != null )
		{
			data.callback();
		}
	}

	private Transform SpawnCoin( string coinName, Vector3 spawn, Vector4 offsets )
	{
		GameObject coin = (GameObject)Instantiate( m_coinPrefab );
		coin.SetActive( true );
		coin.transform.position = spawn + new Vector3( Random.Range( offsets.x, offsets.y ), Random.Range( offsets.z, offsets.w ), 0f );

		coin.GetComponent<tk2dBaseSprite>().SetSprite( "Icon_" + coinName );
		return coin.transform;
	}

	private IEnumerator WaitUnscaled( float seconds )
	{
		float end = Time.unscaledTime + seconds;
		while( Time.unscaledTime < end )
		{
			yield return null;
		}
	}
}

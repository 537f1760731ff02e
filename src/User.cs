/*
 * Holds the player's progress in one scene-wide component: currency, unit and hero levels,
 * knock-out timers, spell and fragment loadouts, and one save string per map node. Each frame,
 * Update first drains this object's queues from the EventManager, then writes a save if one is
 * both requested and allowed, then steps the medallion counter toward its target. Battle
 * objectives reach the bound battle through the eventCalled delegate, which SetBattle rewires
 * whenever the current battle changes. LoadData reads either PlayerPrefs or a web reply and then
 * runs LoadDataFinalize, which sets Loggedin. Saving needs Loggedin, m_canSave and m_shouldSave
 * together and writes PlayerPrefs, plus a network upload when online.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Briteto;

/// <summary>
/// Awake publishes the component as Instance, so other code reaches the player's data through
/// User.Instance.
/// </summary>
public class User : MonoBehaviour {

	/// <summary>
	/// Signature shared by objective listeners; SetBattle adds and removes the current battle's
	/// ProcessObjectiveEvent with it.
	/// </summary>
	public delegate void EventCallDelegate( Briteto.Event in_evnt );

	/// <summary>
	/// Multicast hook for objective events. It is null while no battle is bound, which is why
	/// CanUpdateObjectives is checked before each invoke.
	/// </summary>
	private EventCallDelegate eventCalled;	

	#region PlayerInfo
	/// <summary>
	/// Prefixes the per-player PlayerPrefs keys below. OnApplicationFocus skips play-time tracking
	/// while it is 0, and LoadDataFromPrefs falls back to -2 when no id was stored.
	/// </summary>
	public int m_playerId;
	#endregion

	#region PlayerRewards (resources)
	public int m_gold;
	private int m_medallion;
	/// <summary>
	/// The value the displayed m_medallion climbs toward; the two are equal except during an
	/// animated add.
	/// </summary>
	private int m_targetMedallion;
	/// <summary>
	/// Units per second for UpdateMedallionCount. An animated add sets it to the whole gap, so the
	/// count reaches its target in about one second.
	/// </summary>
	private int m_medallionCountSpeed;
	#endregion

	#region MapData
	/// <summary>
	/// Recounted from m_mapNodeData by AssertStarCount and LoadMapData; between recounts, each
	/// newly completed objective adds one.
	/// </summary>
	public int m_stars;
	public eRegion m_furthestRegion;
	public int m_furthestNode;
	/// <summary>
	/// One save string per map node, indexed by battle id. Characters 0 to 2 are star flags, where
	/// '1' counts one star. Character 3 is the node status: '0' is locked, '1' marks the furthest
	/// reachable node and '2' a completed one.
	/// </summary>
	public List<string> m_mapNodeData;
	public bool m_revealRegion;
	#endregion

	#region BattleData
	/// <summary>
	/// Incremented on a won round and decremented on a lost one. A fresh battle resets it to 0, and
	/// every battle result sets it to 3.
	/// </summary>
	public int m_battleRound;
	public int m_unlockedFragments;
	public int m_completedNodes;

	/// <summary>
	/// True when an accepted battle resumes a last-played game instead of starting a new one.
	/// </summary>
	public bool m_continuedGame;
	#endregion

	#region SaveStates
	/// <summary>
	/// UpdateSave runs only while this and m_shouldSave are both true, and it clears both. A later
	/// save therefore needs this reopened by a GameCanSave event, the GameMain state, or ForceSave.
	/// </summary>
	public bool m_canSave;
	public bool m_shouldSave;

	/// <summary>
	/// Read by NetworkCallback. Store transaction data is cleared only after an upload that
	/// succeeds, and the flag then resets.
	/// </summary>
	public bool m_clearTransactionDataOnSave;
	/// <summary>
	/// Set when a first win unlocks nodes. The next GameCanSave event that finds a map screen
	/// writes those nodes into m_mapNodeData and clears this flag.
	/// </summary>
	private bool m_needToUnlockNodes;
	/// <summary>
	/// Set after each battle result, so the next accepted battle starts fresh even if it is marked
	/// last played. A fresh start clears it again.
	/// </summary>
	private bool m_forceNewGame;
	/// <summary>
	/// One less than the length of the array LoadMapData receives; FurthestNode is capped at this
	/// count minus one.
	/// </summary>
	private int m_mapNodeCount;
	#endregion

	#region HeroData
	public UnitClass m_selectedHero;

	public Battle m_currentBattle;
	public Battle[] m_nextBattles;

	/// <summary>
	/// Each colour trio holds one class's unit level, hero level and down time. The down time is a
	/// server timestamp. Code here pairs red with Swordman, green with Archer, blue with Infantry,
	/// purple with Heavy, yellow with Thrower and cyan with Lancer. A hero level of 0 marks a
	/// locked hero; a down time in the past means the hero is ready.
	/// </summary>
	public int m_redUnitLevel;
	public int m_redHeroLevel;
	public int m_redDownTime;

	public int m_greenUnitLevel;
	public int m_greenHeroLevel;
	public int m_greenDownTime;

	public int m_blueUnitLevel;
	public int m_blueHeroLevel;
	public int m_blueDownTime;

	public int m_purpleUnitLevel;
	public int m_purpleHeroLevel;
	public int m_purpleDownTime;

	public int m_yellowUnitLevel;
	public int m_yellowHeroLevel;
	public int m_yellowDownTime;

	public int m_cyanUnitLevel;
	public int m_cyanHeroLevel;
	public int m_cyanDownTime;

	/// <summary>
	/// KnockoutHero waits this base time plus the per-hero time for each unlocked hero after the
	/// first. For example, three heroes give 120 + 2 × 345 = 810 seconds.
	/// </summary>
	public int m_baseHeroReviveTimeInSeconds = 120;
	public int m_heroReviveTimeInSecondsPerAvailableHero = 345;

	//array of Loadout datas
	private FragmentLoadout[] m_fragmentLoadouts;

	/// <summary>
	/// One bit per unlocked spell, built with Spell.AsBitMask and read back with AsSpellArray.
	/// </summary>
	private int m_unlockedSpellsBitMask;

	//data representing num spells unlocked to each hero
	private int[] m_aHeroSpellSlots;
	//data representing array of spells equipped to each hero
	private Spell[,] m_aEquippedHeroSpells;

	/// <summary>
	/// These getters return the arrays themselves, so a write through them changes this user's data
	/// directly.
	/// </summary>
	public int[] HeroSpellSlotCount{ get{ return m_aHeroSpellSlots; } }
	public Spell[,] HeroEquippedSpells{ get{ return m_aEquippedHeroSpells; } }
	public FragmentLoadout[] HeroFragmentLoadout{ get{ return m_fragmentLoadouts; } }
	public int UnlockedSpellsBitMask{ get{ return m_unlockedSpellsBitMask; } }
	/// <summary>
	/// One bit per hero class index, set by AddAlliedHero and ToggleAlliedHero and read by Heroes.
	/// </summary>
	private int m_alliedHeroesFlags;
	#endregion

	public bool rewardFacebook;
	/// <summary>
	/// Time.time when the current focused session began; OnApplicationFocus uses it to measure play
	/// time.
	/// </summary>
	private float m_sessionStartTime;

	/// <summary>
	/// Sets starting values before any load. The per-hero arrays are built later in Start, because
	/// their size comes from Settings.
	/// </summary>
	public User() {
		m_gold = 1;
		m_medallion = 1;
		m_targetMedallion = 1;
		m_medallionCountSpeed = 1;
		m_furthestRegion = eRegion.Forest;
		m_mapNodeData = new List<string>();
		m_redUnitLevel = 1;
		m_greenUnitLevel = 1;
		m_blueUnitLevel = 1;
		m_purpleUnitLevel = 1;
		m_yellowUnitLevel = 1;
		m_cyanUnitLevel = 1;

		//Make Fire Spell Unlocked By Default.
		m_unlockedSpellsBitMask = Spell.Fire.AsBitMask();
		// An empty cache means no fragment data is waiting for FragmentsLoaded.
		cachedFragmentData = string.Empty;
	}

	public int Medallions {
		get { return m_medallion; }
	}

	public int FurthestNode{
		get { return m_furthestNode; }
		// Keeps the stored node inside the loaded map. For example, with m_mapNodeCount 109, a
		// value of 120 stores 108 and a value of -3 stores 0.
		set { m_furthestNode = Mathf.Clamp( value, 0, m_mapNodeCount - 1); }
	}

	/// <summary>
	/// Lists the selected hero first, then each ally whose bit is set, in the order tested below.
	/// Because AddUnique is used, the selected hero appears once even when its ally bit is also
	/// set.
	/// </summary>
	public UnitClass[] Heroes {
		get { 
			List<UnitClass> heroes = new List<UnitClass>();

			heroes.AddUnique( m_selectedHero );
			
			if( (m_alliedHeroesFlags & 1<<0) != 0 ){
				heroes.AddUnique( UnitClass.Swordman );
			}

			if( (m_alliedHeroesFlags & 1<<1) != 0 ){
				heroes.AddUnique( UnitClass.Archer );
			}

			if( (m_alliedHeroesFlags & 1<<2) != 0 ){
				heroes.AddUnique( UnitClass.Infantry );
			}

			if( (m_alliedHeroesFlags & 1<<5) != 0 ){
				heroes.AddUnique( UnitClass.Heavy );
			}

			if( (m_alliedHeroesFlags & 1<<4) != 0 ){
				heroes.AddUnique( UnitClass.Thrower );
			}

			if( (m_alliedHeroesFlags & 1<<3) != 0 ){
				heroes.AddUnique( UnitClass.Lancer );
			}

			return heroes.ToArray();
		}
	}

	#region UserPreferences
	/// <summary>
	/// Each preference lives in PlayerPrefs under a key prefixed by the player id, so they are kept
	/// per player. Booleans are stored as 1 or 0. Confirmations default to off and notifications to
	/// on.
	/// </summary>
	public bool PlayerPrefsPurchaseConfirmationsEnabled {
		get { return PlayerPrefs.GetInt( m_playerId + "_PurchaseConfirmationsEnabled", 0) == 1; }
		set { PlayerPrefs.SetInt( m_playerId + "_PurchaseConfirmationsEnabled", value ? 1 : 0); }
	}

	public bool PlayerPrefsNotificationsEnabled {
		get { return PlayerPrefs.GetInt( m_playerId + "_NotificationsEnabled", 1) == 1; }
		set { PlayerPrefs.SetInt( m_playerId + "_NotificationsEnabled", value ? 1 : 0); }
	}

	public float PlayerPrefsTotalPlayTime {
		get { return PlayerPrefs.GetFloat( m_playerId + "_TotalPlayTime", 0.0f); }
		set { PlayerPrefs.SetFloat( m_playerId + "_TotalPlayTime", value); }
	}
	
	/// <summary>
	/// This key has no underscore after the id. The stored int is cast back to a UnitClass by
	/// LoadDataFinalize.
	/// </summary>
	public int PlayerPrefsSelectedHero {
		get { return PlayerPrefs.GetInt( m_playerId + "selectedHero", 1); }
		set { PlayerPrefs.SetInt( m_playerId + "selectedHero", value); }
	}
	
	public int PlayerPrefsGemboardAdvertImpulseOffersMade {
		get { return PlayerPrefs.GetInt( m_playerId + "_gemboardImpulseOffersMade", 0); }
		set { PlayerPrefs.SetInt( m_playerId + "_gemboardImpulseOffersMade", value); }
	}
	
	public int PlayerPrefsGemboardAdvertImpulseOffersAccepted {
		get { return PlayerPrefs.GetInt( m_playerId + "_gemboardImpulseOffersAccepted", 0); }
		set { PlayerPrefs.SetInt( m_playerId + "_gemboardImpulseOffersAccepted", value); }
	}

	public int PlayerPrefsGemboardAdvertImpulseOffersDeclined {
		get { return PlayerPrefs.GetInt( m_playerId + "_gemboardImpulseOffersDeclined", 0); }
		set { PlayerPrefs.SetInt( m_playerId + "_gemboardImpulseOffersDeclined", value); }
	}
	#endregion


	#region SaveVars
	/// <summary>
	/// Set only at the end of LoadDataFinalize. Until then UpdateSave writes nothing, and a
	/// GameOffline event triggers a load from PlayerPrefs.
	/// </summary>
	public bool Loggedin{ get; private set; }
	#endregion

	#region Singleton
	static public User Instance { get; private set; }

	/// <summary>
	/// The last User to wake becomes Instance. SetBattle(null) starts it with no battle bound to
	/// eventCalled.
	/// </summary>
	private void Awake(){
		Instance = this;
		SetBattle( null );
	}
	#endregion

	#region StandardFunctions
	/// <summary>
	/// Caches the managers, clears allies and builds the per-hero spell arrays from the hero count
	/// and Settings' slot count. Every hero starts with one slot, all slots hold None, and each
	/// class then gets a default first spell. LoadData and the spell getters index these arrays, so
	/// they need Start to have run first.
	/// </summary>
	private void Start(){
		m_eventManager = EventManager.Instance;
		m_networkManager = NetworkManager.Instance;
		m_settings = Settings.Instance;
		m_alliedHeroesFlags = 0;
		int numHeroes = (int)UnitClass.HeroUnitClassCount;
		int numSpellSlots = m_settings.m_maxSpellSlots;

		m_aHeroSpellSlots = new int[numHeroes];
		m_aEquippedHeroSpells = new Spell[numHeroes, numSpellSlots];
		m_fragmentLoadouts = new FragmentLoadout[numHeroes];
		for( int i = 0; i < numHeroes; i++ ){
			m_aHeroSpellSlots[i] = 1;
			for ( int j = 0; j < numSpellSlots; j++ ){
				m_aEquippedHeroSpells[i,j] = Spell.None;
			}
		}

		m_aEquippedHeroSpells[(int)UnitClass.Swordman, 0] = Spell.Fire;
		m_aEquippedHeroSpells[(int)UnitClass.Archer, 0] = Spell.GaleForceWinds;
		m_aEquippedHeroSpells[(int)UnitClass.Heavy, 0] = Spell.Freeze;
		m_aEquippedHeroSpells[(int)UnitClass.Lancer, 0] = Spell.ChainLightning;
		m_aEquippedHeroSpells[(int)UnitClass.Thrower, 0] = Spell.Whirlwind;
		m_aEquippedHeroSpells[(int)UnitClass.Infantry, 0] = Spell.Lightning;
	}

	/// <summary>
	/// The order matters within a frame. Events may request a save or move the medallion target,
	/// and UpdateSave then writes those changes in the same frame if saving is open.
	/// </summary>
	private void Update(){
		UpdateEvents ();
		UpdateSave ();
		UpdateMedallionCount ();
	}

	/// <summary>
	/// Losing focus adds the time since m_sessionStartTime to the stored total and logs both values
	/// in minutes. For example, a session started at Time.time 100 and left at 400 adds 300 seconds
	/// and logs 5 minutes. Gaining focus, or having no player id, only restarts the session clock.
	/// </summary>
	void OnApplicationFocus( bool focusState ) {
		if( m_playerId != 0 ) {
			if( focusState == false ) {
				float totalPlayTime = PlayerPrefsTotalPlayTime;
				float sessionTime = Time.time - m_sessionStartTime;
				totalPlayTime += sessionTime;
				GameLogger.LogEvent( "User:GameTime:Total", totalPlayTime / 60.0f );
				GameLogger.LogEvent( "User:GameTime:Session", sessionTime / 60.0f );
				PlayerPrefsTotalPlayTime = totalPlayTime;
				m_sessionStartTime = Time.time;
			} else {
				m_sessionStartTime = Time.time;
			}
		} else {
			m_sessionStartTime = Time.time;
		}
	}

	#endregion

	#region EventCalls
	/// <summary>
	/// Drains each event type queued for this instance ID in a fixed order, handling every pending
	/// event of one type before the next. Gameplay objective events are pulled only while a
	/// listener is bound, so they stay queued otherwise.
	/// </summary>
	private void UpdateEvents(){
		
		if( CanUpdateObjectives() ) {
			UpdateObjectiveEvents();
		}
		
		// A prefs load happens only before the first load; afterwards these events are drained
		// with no effect.
		while( m_eventManager.HasEvent( eEvent.GameOffline, GetInstanceID() ) ){
			m_eventManager.NextEvent( eEvent.GameOffline, GetInstanceID() );
			if( Loggedin == false ) {
				LoadData();
			}
		}
		
		// Opens fragment loading and replays data that LoadCombatFragments cached because it
		// arrived before the fragment manager was ready.
		while( m_eventManager.HasEvent( eEvent.FragmentsLoaded, GetInstanceID() ) ){
			m_eventManager.NextEvent( eEvent.FragmentsLoaded, GetInstanceID() );
			canLoadFragmentData = true;
			if( cachedFragmentData != null && cachedFragmentData.Length > 0 ) {
				LoadCombatFragments( cachedFragmentData );
			}

			// Once logged in, the drop list is rebuilt and each hero loadout reloads its fragment,
			// so they match the freshly loaded fragments.
			if( Loggedin ) {
				FragmentManager.Instance.UpdateDropList();
				for( int i = 0; i < m_fragmentLoadouts.Length; i++ ) {
					m_fragmentLoadouts[i].ReloadFragment();
				}
			}
		}
		
		while( m_eventManager.HasEvent( eEvent.GoldAdd, GetInstanceID() ) ){
			
			EventGoldAdd goldAdd = (EventGoldAdd)m_eventManager.NextEvent( eEvent.GoldAdd, GetInstanceID() );
			// Gold is capped at Settings' maximum; this handler sets no lower bound.
			m_gold = Mathf.Min( m_gold + goldAdd.m_gold, m_settings.m_maxUserGold );
		}
		
		
		while( m_eventManager.HasEvent( eEvent.MedallionAdd, GetInstanceID() ) ){
			EventMedallionAdd medallionAdd = (EventMedallionAdd)m_eventManager.NextEvent( eEvent.MedallionAdd, GetInstanceID() );
			// An animated add moves only the target and sets the speed to the gap. For example, 50
			// medallions plus 30 gives a target of 80 and a speed of 30, so the count climbs over
			// about a second. An immediate add changes the value and the target together and
			// requests a save.
			if ( medallionAdd.m_setTargetMedallions ) {
				m_targetMedallion = Mathf.Clamp(m_medallion + medallionAdd.m_medallion, 0, m_settings.m_maxUserMedallions );
				m_medallionCountSpeed = m_targetMedallion - m_medallion;
			} else {
				m_medallion = Mathf.Clamp(m_medallion + medallionAdd.m_medallion, 0, m_settings.m_maxUserMedallions );
				m_targetMedallion = m_medallion;
				QueueSave();
			}
		}
		
		while( m_eventManager.HasEvent( eEvent.MedallionSpend, GetInstanceID() ) ){
			EventMedallionSpend medallionSpend = (EventMedallionSpend)m_eventManager.NextEvent( eEvent.MedallionSpend, GetInstanceID() );
			// Spending clamps the balance at 0 and keeps the target equal to it, so nothing is
			// left to animate.
			m_medallion = Mathf.Clamp(m_medallion - medallionSpend.m_medallionCost, 0, m_settings.m_maxUserMedallions );
			m_targetMedallion = m_medallion;
			QueueSave();
		}
		
		while( m_eventManager.HasEvent( eEvent.HeroSelect, GetInstanceID() ) ) {
			EventHeroSelect heroSelect = (EventHeroSelect)m_eventManager.NextEvent( eEvent.HeroSelect, GetInstanceID() );
			if( heroSelect.m_allyHero ) {
			} else {
				
				// Toggle away from hero if they're already equipped.
				heroSelect.m_class = (heroSelect.m_class == m_selectedHero) ? UnitClass.None : heroSelect.m_class;
				
				// A hero class must be unlocked; None (the toggle away) passes without a level check.
				if(((int)heroSelect.m_class >= (int)UnitClass.HeroUnitClassCount ) ||
				   HeroToLevel( heroSelect.m_class ) >= 1) {
					
					// The choice is also written to PlayerPrefs, and LoadDataFinalize restores it
					// from there.
					m_selectedHero = heroSelect.m_class;
					PlayerPrefsSelectedHero = (int)m_selectedHero;
					
					if( Settings.Instance.m_logMessages ) {
						TDebug.Log( "Selected hero: " + m_selectedHero );
					}
					
				} else {
					if( Settings.Instance.m_logMessages ) {
						TDebug.LogWarning( "Hero class: " + heroSelect.m_class + " is locked." );
					}
				}
			}
		}
		
		// Closing unbinds the battle. Accepting binds it and closes saving for the length of play.
		// A battle marked last played continues unless a battle result set m_forceNewGame;
		// otherwise the round counter restarts at 0.
		while( m_eventManager.HasEvent( eEvent.InspectBattle, GetInstanceID() ) ){
			EventInspectBattle inspect = (EventInspectBattle)m_eventManager.NextEvent( eEvent.InspectBattle, GetInstanceID() );

			switch( inspect.m_action ) {
			case uiEventAction.Opened:
				break;
			case uiEventAction.Closed:
				SetBattle( null );
				break;
			case Briteto.uiEventAction.Accepted:
				SetBattle( inspect.m_inspected );
				m_canSave = false;
				if( m_forceNewGame == false && m_currentBattle.m_lastPlayed ) {
					m_continuedGame = true;
				} else {
					m_battleRound = 0;
					m_continuedGame = false;
					m_forceNewGame = false;
				}
				break;
			}
		}
		
		while( m_eventManager.HasEvent( eEvent.RoundResult, GetInstanceID() ) ){
			
			EventRoundResult roundResult = (EventRoundResult)m_eventManager.NextEvent( eEvent.RoundResult, GetInstanceID() );
			
			// A won round adds one and a lost round subtracts one; any other result leaves the
			// counter unchanged.
			switch( roundResult.m_result ) {
			case eResult.Won:
				m_battleRound++;
				break;
			case eResult.Lost:
				m_battleRound--;
				break;
			}

			// Round results are also passed on to the bound battle's objective handler.
			if( CanUpdateObjectives() ) {
				eventCalled(roundResult.AsEvent);
			}


		}
		
		// Settles objectives, progress and the map save for m_currentBattle. That battle must have
		// been bound by an earlier accepted InspectBattle.
		while( m_eventManager.HasEvent( eEvent.BattleResult, GetInstanceID() ) ){
			
			EventBattleResult battleResult = (EventBattleResult)m_eventManager.NextEvent( eEvent.BattleResult, GetInstanceID() );
			
			// Go through non-gate objectives and check results
			if( m_currentBattle.m_isGate == false ) {
				if( m_settings.m_logNodeMessages ) {
					TDebug.Log( "Assessing objectives on node: " + m_currentBattle.m_id );
				}

				// An objective that reached its aim completes only if its condition matches the
				// outcome: Finish always, Win on a win, Lose on a loss. Completing pins the value
				// at the aim, adds a star and queues EventObjectiveCompleted with the objective's
				// index. Any other unfinished objective has its value reset to 0 for the next
				// attempt.
				for( int i = 0; i < m_currentBattle.m_objectives.Length; i++ ) {
					Objective objective = m_currentBattle.m_objectives[i];

					bool forceComplete = false;
					if( objective.m_complete == false && objective.m_value >= objective.m_aim ) {
						
						switch( objective.m_condition ) {
						case Objective.GameCondition.Finish:
							forceComplete = true;
							break;

						case Objective.GameCondition.Win:
							if( battleResult.m_result == eResult.Won ) {
								forceComplete = true;
							}
							break;

						case Objective.GameCondition.Lose:
							if( battleResult.m_result == eResult.Lost ) {
								forceComplete = true;
							}
							break;
						}

						if( forceComplete ) {
							objective.m_value = objective.m_aim;
							objective.m_complete = true;
							m_stars++;
							m_eventManager.AddEvent( new EventObjectiveCompleted( i ) );
						} else {
							objective.m_value = 0;
						}
					}else if( objective.m_complete == false && objective.m_value < objective.m_aim ) {
						objective.m_value = 0;
					}

					if( m_settings.m_logNodeMessages ) {
						TDebug.Log( "Objective[" + i + "]: Complete: " + forceComplete + " Value: " + objective.m_value + "/" + objective.m_aim );
					}
				}
			}

			switch( battleResult.m_result ) {
			case eResult.Won:	
				// Raising m_shouldSave alone waits for saving to reopen; the GameCanSave handler
				// below then writes the save.
				m_shouldSave = true; //In case there was no star update this can be used to ask for a save
				if( m_settings.m_logNodeMessages ) {
					TDebug.Log( "You beat the level!" );
				}
				
				// A gate beaten for the first time advances m_furthestRegion by one enum step,
				// raises m_revealRegion and rebuilds the fragment drop list. EventGateBeat carries
				// the region from before the step. A feed post is made only if the Facebook SDK
				// reports a login.
				if( m_currentBattle.m_isGate && m_currentBattle.HasBeenBeat() == false ) {

					if( FB.IsLoggedIn ) {
						// Post Screenshot
						FB.Feed( FB.UserId, null, "Link Name", "Link Caption", "Link Description", "https://cdn.example/share/gate_beaten.png", null, null, null, null, null, null );
					}

					// Captured before the region changes, so the log can show both the old and the
					// new value.
					string debugString = "Changing furthest region from " + m_furthestRegion.ToString();
					
					m_eventManager.AddEvent( new EventGateBeat( m_furthestRegion ) );
					m_furthestRegion = m_furthestRegion + 1;
					m_revealRegion = true;
					FragmentManager.Instance.UpdateDropList();
					
					if( m_settings.m_logNodeMessages ) {
						debugString += " too, " + m_furthestRegion.ToString();
						TDebug.Log( debugString );
					}
				}

				// First completion only: completes the battle, unlocks and saves each node it
				// opens, and moves FurthestNode to the next id, clamped to the map.
				if( m_currentBattle.IsComplete() == false ) {
					if( m_settings.m_logNodeMessages ) {
						TDebug.Log( "First time beating this " );
					}

					m_currentBattle.Complete();
					// Every node this battle unlocks is written into m_mapNodeData, padded up to it.
					for( int i = 0; i < m_nextBattles.Length; i++ ) {
						m_nextBattles[i].Unlock(true, true);
						while( m_mapNodeData.Count <= m_nextBattles[i].m_id ) {
							m_mapNodeData.Add( "0000" );
						}
						m_mapNodeData[m_nextBattles[i].m_id] = m_nextBattles[i].GetSaveRaw();
					}

					// The map strings for newly opened nodes are written again on the next
					// GameCanSave, once the map screen can provide them.
					m_needToUnlockNodes = true;
					FurthestNode = m_currentBattle.m_id + 1;
				}
				break;
			case eResult.Lost:
				// A loss knocks out the selected hero, because KnockoutHero with no argument
				// targets m_selectedHero.
				KnockoutHero();
				break;
			}
			
			// The battle's own save runs after both wins and losses.
			m_currentBattle.Save();

			// Pads the list so the index of the current battle's id exists before it is read
			// below.
			int targetSize = m_currentBattle.m_id + 1;
			while( m_mapNodeData.Count < targetSize ) {
				m_mapNodeData.Add( "0000" );
			}
			
			// A win counts toward m_completedNodes only if the stored status was not yet '2', so
			// replays do not count twice. The old string is read here before the next line
			// overwrites it.
			if( m_mapNodeData[m_currentBattle.m_id][3] != '2' && battleResult.m_result == eResult.Won ) {
				m_completedNodes++;
			}

			m_mapNodeData[m_currentBattle.m_id] = m_currentBattle.GetSaveRaw();

			// Resets the per-battle state. m_forceNewGame makes the next accepted battle start
			// from round 0.
			m_battleRound = 3;
			m_currentBattle.m_lastPlayed = false;
			m_continuedGame = false;
			m_forceNewGame = true;
		}

		while( m_eventManager.HasEvent( eEvent.GameCannotSave, GetInstanceID() ) ) {
			m_eventManager.NextEvent(eEvent.GameCannotSave, GetInstanceID() );
			// Closes saving; UpdateSave then skips until something reopens it.
			m_canSave = false;

		}

		// Recounts stars from the map strings and reopens saving. If a first win left nodes to
		// unlock and a map screen exists, it also writes the save strings of those nodes.
		while( m_eventManager.HasEvent( eEvent.GameCanSave, GetInstanceID() ) ) {
			m_eventManager.NextEvent(eEvent.GameCanSave, GetInstanceID() );
			AssertStarCount();
			m_canSave = true;
			
			if( m_needToUnlockNodes && ScreenMap.Instance != null ) {
				if( m_currentBattle != null ) {
					for( int i = 0; i < m_currentBattle.m_unlocks.Length; i++ ) {
						Battle newBattle = ScreenMap.Instance.GetNode( m_currentBattle.m_unlocks[i] ).m_battle;

						// Instantiate all new battle saves up to the considered battle's save
						while( m_mapNodeData.Count <= newBattle.m_id ) {
							// Each missing index takes that map node's default save: the full form
							// is queued for upload through CommitSave, and the raw form is
							// appended, so list indices stay aligned with battle ids.
							string defaultSave = ScreenMap.Instance.GetNode( m_mapNodeData.Count ).m_battle.GetSave();
							string defaultSaveRaw = ScreenMap.Instance.GetNode( m_mapNodeData.Count ).m_battle.GetSaveRaw();
							CommitSave( SaveType.Map, defaultSave );
							m_mapNodeData.Add( defaultSaveRaw );
						}

						m_mapNodeData[newBattle.m_id] = newBattle.GetSaveRaw();
					}
				} else {
					TDebug.LogWarning( "For some reason, battle has been nulled." );
					// With no battle bound, the node at the last index of m_mapNodeData is
					// unlocked and its save string rewritten instead.
					Battle newBattle = ScreenMap.Instance.GetNode( m_mapNodeData.Count - 1 ).m_battle;
					newBattle.Unlock(true, true);
					m_mapNodeData[newBattle.m_id] = newBattle.GetSaveRaw();
				}

				// Unbinding the battle also detaches its objective handler; the map then redraws
				// its nodes from the new states.
				SetBattle( null );
				m_needToUnlockNodes = false;
				ScreenMap.Instance.RefreshNodes();
			}
		}

		while( m_eventManager.HasEvent( eEvent.GameState, GetInstanceID() ) ) {
			EventGameState gameState = (EventGameState)m_eventManager.NextEvent( eEvent.GameState, GetInstanceID() );
			
			// Reaching the main game state reopens saving; every state change is also passed to
			// the bound battle's objective handler.
			if( gameState.m_state == EventGameState.eGameState.GameMain ) {
				m_canSave = true;	
			}

			if( CanUpdateObjectives() ) {
				eventCalled(gameState.AsEvent);
			}
		}
	}

	/// <summary>
	/// Forwards six gameplay event types to the bound listeners unchanged. It is called only when
	/// CanUpdateObjectives holds, so eventCalled is not null here.
	/// </summary>
	private void UpdateObjectiveEvents()
	{
		while( m_eventManager.HasEvent( eEvent.GemCombo, GetInstanceID() ) ){
			Briteto.Event gemCombo = m_eventManager.NextEvent( eEvent.GemCombo, GetInstanceID() );
			eventCalled( gemCombo );
		}
		
		while( m_eventManager.HasEvent( eEvent.UnitDied, GetInstanceID() ) ){
			Briteto.Event unitDied = m_eventManager.NextEvent( eEvent.UnitDied, GetInstanceID() );
			eventCalled( unitDied );
		}
		
		while( m_eventManager.HasEvent( eEvent.UnitSpawned, GetInstanceID() ) ){
			Briteto.Event unitSpawned = m_eventManager.NextEvent( eEvent.UnitSpawned, GetInstanceID() );
			eventCalled( unitSpawned );
		}
		
		while( m_eventManager.HasEvent( eEvent.GoldRush, GetInstanceID() ) ){
			Briteto.Event goldRush = m_eventManager.NextEvent( eEvent.GoldRush, GetInstanceID() );
			eventCalled( goldRush );
		}
		
		while ( m_eventManager.HasEvent( eEvent.SpellCast, GetInstanceID() ) ) {
			Briteto.Event spellCast = m_eventManager.NextEvent( eEvent.SpellCast, GetInstanceID() );
			eventCalled( spellCast );
		}

		while ( m_eventManager.HasEvent( eEvent.ExplodeSpecialGem, GetInstanceID() ) ) {
			Briteto.Event explodeSpecialGem = m_eventManager.NextEvent( eEvent.ExplodeSpecialGem, GetInstanceID() );
			eventCalled( explodeSpecialGem );
		}
	}

	private bool CanUpdateObjectives()
	{
		// True only while at least one handler is attached; SetBattle is what attaches one.
		return eventCalled != null && eventCalled.GetInvocationList().Length > 0;
	}

	/// <summary>
	/// Moves the count up by ceil(speed × deltaTime) each frame, never past the target. For
	/// example, a speed of 30 at 60 fps gives ceil(0.5) = 1 per frame.
	/// </summary>
	private void UpdateMedallionCount() {
		if(m_targetMedallion != m_medallion){
			int step = Mathf.CeilToInt(m_medallionCountSpeed*Time.deltaTime);
			m_medallion = Mathf.Min(m_medallion + step, m_targetMedallion);
		}
	}
	
	/// <summary>
	/// After a successful upload, the queued map saves were sent, so they are dropped; store
	/// transaction data is cleared if that was requested. After a failure, mapSaves stays as it is
	/// for the next upload.
	/// </summary>
	private void NetworkCallback( NetworkManager.NetworkResult result ){
		
		switch (result) {
		case NetworkManager.NetworkResult.Success:
			mapSaves.Clear();
			if( m_clearTransactionDataOnSave ) {
				Briteto.StoreManager.Instance.ClearTransactionData();
			}
			m_clearTransactionDataOnSave = false;
			break;
		case NetworkManager.NetworkResult.None:
			break;
		case NetworkManager.NetworkResult.Fail:
			break;
		}
	}
	#endregion

	/// <summary>
	/// Detaches the old battle's objective handler, attaches the new one, and caches the battles it
	/// unlocks from the map screen. Delegate removal matches by target and method, so a new
	/// delegate instance removes the earlier one. A non-null battle needs ScreenMap.Instance to
	/// exist.
	/// </summary>
	private void SetBattle( Battle in_battle ) {
		if( m_currentBattle != null ) {
			eventCalled -= new EventCallDelegate( m_currentBattle.ProcessObjectiveEvent );
		}

		m_currentBattle = in_battle;
		if( m_currentBattle != null ) {

			m_nextBattles = new Battle[m_currentBattle.m_unlocks.Length];
			for( int i = 0; i < m_nextBattles.Length; i++ ) {
				m_nextBattles[i] = ScreenMap.Instance.GetNode( m_currentBattle.m_unlocks[i] ).m_battle;
			}
			
			eventCalled += new EventCallDelegate( m_currentBattle.ProcessObjectiveEvent );
		}
	}

	#region HeroStats/Functions
	//Returns level of passed in class.
	public int ClassToLevel( UnitClass in_c ){
		// Returns the unit level for the class. HeroUnitClassCount returns 1 without a warning;
		// any other unlisted class logs a warning and also returns 1.
		switch( in_c ){
		case UnitClass.Swordman:
			return m_redUnitLevel;
		case UnitClass.Archer:
			return m_greenUnitLevel;
		case UnitClass.Infantry:
			return m_blueUnitLevel;
		case UnitClass.Thrower:
			return m_yellowUnitLevel;
		case UnitClass.Heavy:
			return m_purpleUnitLevel;
		case UnitClass.Lancer:
			return m_cyanUnitLevel;
		case UnitClass.HeroUnitClassCount:
			return 1;
		default:
			TDebug.LogWarning( "Cannot find level for class: " + in_c );
			return 1;
		}
	}
	
	/// <summary>
	/// A hero level of 0 means locked. Any unlisted class, including None, logs a warning and
	/// returns 1.
	/// </summary>
	public int HeroToLevel( UnitClass in_c ){
		switch( in_c ){
		case UnitClass.Swordman:
			return m_redHeroLevel;
		case UnitClass.Archer:
			return m_greenHeroLevel;
		case UnitClass.Infantry:
			return m_blueHeroLevel;
		case UnitClass.Thrower:
			return m_yellowHeroLevel;
		case UnitClass.Heavy:
			return m_purpleHeroLevel;
		case UnitClass.Lancer:
			return m_cyanHeroLevel;
		default:
			TDebug.LogWarning( "Cannot find level for hero class: " + in_c );
			return 1;
		}
	}
	
	public int UnitToLevel( UnitClass in_c, bool isHero ) {
		return isHero ? HeroToLevel( in_c ) : ClassToLevel( in_c );
	}
	
	/// <summary>
	/// Seconds until the hero is back, taken from its stored timestamp and the network clock, or 0
	/// once that time has passed. For example, a down time of 1000 at time 880 gives 120. While the
	/// Tutorial_11 flag is 0, a knocked-out selected hero reports the base revive time instead of
	/// its real remainder. Every call also runs CheckFacebookHeroDownTime.
	/// </summary>
	public int HeroDownTime( UnitClass in_c ){
		int returnVal = 0;
		int currentTime = Briteto.NetworkManager.Instance.GetCurrentTime();
		switch( in_c ){
		case UnitClass.Swordman:
			returnVal = (m_redDownTime <= currentTime) ? 0 : m_redDownTime - currentTime;
			break;
		case UnitClass.Archer:
			returnVal = (m_greenDownTime <= currentTime) ? 0 : m_greenDownTime - currentTime;
			break;
		case UnitClass.Infantry:
			returnVal = (m_blueDownTime <= currentTime) ? 0 : m_blueDownTime - currentTime;
			break;
		case UnitClass.Thrower:
			returnVal = (m_yellowDownTime <= currentTime) ? 0 : m_yellowDownTime - currentTime;
			break;
		case UnitClass.Heavy:
			returnVal = (m_purpleDownTime <= currentTime) ? 0 : m_purpleDownTime - currentTime;
			break;
		case UnitClass.Lancer:
			returnVal = (m_cyanDownTime <= currentTime) ? 0 : m_cyanDownTime - currentTime;
			break;
		default:
			TDebug.LogWarning( "Cannot find downtime for hero class: " + in_c );
			break;
		}

		if( (in_c == m_selectedHero) && 
		    (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_11) == 0) && 
		    returnVal > 0){
			returnVal = m_baseHeroReviveTimeInSeconds;
		}

		if( returnVal < 0 ) {
			returnVal = 0;
		}
		
		CheckFacebookHeroDownTime( currentTime );

		return returnVal;
	}

	/// <summary>
	/// Compares the raw stored timestamps, not seconds remaining.
	/// </summary>
	public int GetHighestHeroDownTime() {
		return Mathf.Max(new int[] {m_redDownTime, m_greenDownTime, m_blueDownTime, 
			m_yellowDownTime,  m_purpleDownTime, m_cyanDownTime} );
	}
	
	/// <summary>
	/// A flat fee plus a per-minute fee for each started minute. For example, 130 seconds left
	/// rounds up to 3 minutes, giving reviveHeroMap + 3 × reviveHeroPerMinute. A ready hero costs
	/// only the flat fee.
	/// </summary>
	public int HeroReviveCost( UnitClass in_c ){
		PriceManager priceManager = PriceManager.Instance;
		int reviveCost = priceManager.reviveHeroMap + 
			(Mathf.CeilToInt( HeroDownTime(in_c)/60.0f ) * priceManager.reviveHeroPerMinute);
		return reviveCost;
	}
	
	
	/// <summary>
	/// Raises the unit level to 1 only if it is 0 or below, so an already unlocked unit keeps its
	/// level. The event and the save request happen for every class, including unknown ones.
	/// </summary>
	public void UnlockUnit( UnitClass in_c){
		switch( in_c ){
		case UnitClass.Swordman:
			if( m_redUnitLevel <= 0 ){
				m_redUnitLevel = 1;
			}
			break;
		case UnitClass.Archer:
			if( m_greenUnitLevel <= 0 ){
				m_greenUnitLevel = 1;
			}
			break;
		case UnitClass.Infantry:
			if( m_blueUnitLevel <= 0 ){
				m_blueUnitLevel = 1;
			}
			break;
		case UnitClass.Thrower:
			if( m_yellowUnitLevel <= 0 ){
				m_yellowUnitLevel = 1;
			}
			break;
		case UnitClass.Heavy:
			if( m_purpleUnitLevel <= 0 ){
				m_purpleUnitLevel = 1;
			}
			break;
		case UnitClass.Lancer:
			if( m_cyanUnitLevel <= 0 ){
				m_cyanUnitLevel = 1;
			}
			break;
		default:
			TDebug.LogWarning( "Cannot unit to unlock for class: " + in_c );
			break;
		}
		
		m_eventManager.AddEvent( new EventUnitUnlocked( in_c ).AsEvent );
		m_shouldSave = true;
	}


	/// <summary>
	/// Same pattern as UnlockUnit, applied to hero levels: only a locked hero is raised to level 1.
	/// </summary>
	public void UnlockHero( UnitClass in_c ) {
		switch( in_c ){
		case UnitClass.Swordman:
			if( m_redHeroLevel <= 0 )
				m_redHeroLevel = 1;
			break;
		case UnitClass.Archer:
			if( m_greenHeroLevel <= 0 )
				m_greenHeroLevel = 1;
			break;
		case UnitClass.Infantry:
			if( m_blueHeroLevel <= 0 )
				m_blueHeroLevel = 1;
			break;
		case UnitClass.Thrower:
			if( m_yellowHeroLevel <= 0 )
				m_yellowHeroLevel = 1;
			break;
		case UnitClass.Heavy:
			if( m_purpleHeroLevel <= 0 )
				m_purpleHeroLevel = 1;
			break;
		case UnitClass.Lancer:
			if( m_cyanHeroLevel <= 0 )
				m_cyanHeroLevel = 1;
			break;
		default:
			TDebug.LogWarning( "Cannot hero to unlock for class: " + in_c );
			break;
		}
		
		m_eventManager.AddEvent( new EventHeroUnlocked( in_c ).AsEvent );
		m_shouldSave = true;
	}
	
	/// <summary>
	/// Heroes with a level of at least 1, in a fixed class order. KnockoutHero uses the count to
	/// size the revive wait.
	/// </summary>
	public UnitClass[] AvailableHeroes(){
		List<UnitClass> availableHeroes = new List<UnitClass>();
		if( m_redHeroLevel >= 1 ){
			availableHeroes.Add( UnitClass.Swordman );
		}
		if( m_greenHeroLevel >= 1 ){
			availableHeroes.Add( UnitClass.Archer );
		}
		if( m_blueHeroLevel >= 1 ){
			availableHeroes.Add( UnitClass.Infantry );
		}
		if( m_purpleHeroLevel >= 1 ){
			availableHeroes.Add( UnitClass.Heavy );
		}
		if( m_yellowHeroLevel >= 1 ){
			availableHeroes.Add( UnitClass.Thrower );
		}
		if( m_cyanHeroLevel >= 1 ){
			availableHeroes.Add( UnitClass.Lancer );
		}
		
		return availableHeroes.ToArray();
	}
	
	/// <summary>
	/// Increments either the hero level or the unit level of the class, announces the new level and
	/// requests a save. An unknown class returns 0 and still raises the event.
	/// </summary>
	public int LevelupClass( UnitClass in_c, bool hero ){
		int newLevel = 0;
		switch( in_c ){
		case UnitClass.Swordman:
			//not class isn't hero then dont increase hero level otherwise do
			if(hero){
				m_redHeroLevel++;
				newLevel = m_redHeroLevel;
			}else{
				m_redUnitLevel++;
				newLevel = m_redUnitLevel;
			}
			break;
		case UnitClass.Archer:
			if(hero){
				m_greenHeroLevel++;
				newLevel = m_greenHeroLevel;
			}else{
				m_greenUnitLevel++;
				newLevel = m_greenUnitLevel;
			}
			break;
		case UnitClass.Infantry:
			if(hero){
				m_blueHeroLevel++;
				newLevel = m_blueHeroLevel;
			}else{
				m_blueUnitLevel++;
				newLevel = m_blueUnitLevel;
			}
			break;
		case UnitClass.Thrower:
			if(hero){
				m_yellowHeroLevel++;
				newLevel = m_yellowHeroLevel;
			}else{
				m_yellowUnitLevel++;
				newLevel = m_yellowUnitLevel;
			}
			break;
		case UnitClass.Heavy:
			if(hero){
				m_purpleHeroLevel++;
				newLevel = m_purpleHeroLevel;
			}else{
				m_purpleUnitLevel++;
				newLevel = m_purpleUnitLevel;
			}
			break;
		case UnitClass.Lancer:
			if(hero){
				m_cyanHeroLevel++;
				newLevel = m_cyanHeroLevel;
			}else{
				m_cyanUnitLevel++;
				newLevel = m_cyanUnitLevel;
			}
			break;
		default:
			TDebug.LogWarning( "Cannot level up class: " + in_c );
			newLevel = 0;
			break;
		}
		
		
		EventUnitLevelUp evnt = new EventUnitLevelUp( in_c, hero, newLevel);
		m_eventManager.AddEvent( evnt.AsEvent );
		

		QueueSave();
		
		
		return newLevel;
	}
	
	/// <summary>
	/// Knocks out every hero class through KnockoutHero, then schedules a single local notification
	/// for when the last of them is back.
	/// </summary>
	public void KnockoutAllHero() {
		int serverTime = Briteto.NetworkManager.Instance.GetCurrentTime();
		m_redDownTime = serverTime + (60 * HeroToLevel( UnitClass.Swordman ));
		int furthestTime =  m_redDownTime;
		for( int i = 0, n = (int)UnitClass.HeroUnitClassCount; i < n; i++ ) {
			KnockoutHero( (UnitClass)i );
		}
		furthestTime = m_greenDownTime > furthestTime? m_greenDownTime: furthestTime;
		furthestTime = m_blueDownTime > furthestTime? m_blueDownTime: furthestTime;
		furthestTime = m_yellowDownTime > furthestTime? m_yellowDownTime: furthestTime;
		furthestTime = m_purpleDownTime > furthestTime? m_purpleDownTime: furthestTime;
		furthestTime = m_cyanDownTime > furthestTime? m_cyanDownTime: furthestTime;
		// Replaces the notification that each KnockoutHero call in the loop rescheduled, using the
		// latest timer instead.
		if( NotificationManager.Instance != null ) {
			NotificationManager.Instance.CancelID(133701);
			NotificationManager.Instance.LocalNotification(133701, furthestTime - serverTime, "Crystal Crusade", LocalisationManager.Instance.GetString("Notification_01"));
		}
	}
	
	/// <summary>
	/// None targets the selected hero. The wait grows with the number of unlocked heroes: one hero
	/// gives 120 seconds, and four give 120 + 3 × 345 = 1155. The hero's timestamp becomes server
	/// time plus the wait, and the local notification is rescheduled for that same delay.
	/// </summary>
	public void KnockoutHero( UnitClass heroToKnockout = UnitClass.None ){
		if( heroToKnockout == UnitClass.None ) {
			heroToKnockout = m_selectedHero;
		}

		int extraHeroes = Mathf.Max(AvailableHeroes().Length - 1,0);
		int timeInSeconds = m_baseHeroReviveTimeInSeconds + 
			(extraHeroes * m_heroReviveTimeInSecondsPerAvailableHero);
		int serverTime = Briteto.NetworkManager.Instance.GetCurrentTime();
		
		switch( heroToKnockout ){
		case UnitClass.Swordman:
			m_redDownTime = serverTime + timeInSeconds;
			break;
		case UnitClass.Archer:
			m_greenDownTime = serverTime + timeInSeconds;
			break;
		case UnitClass.Infantry:
			m_blueDownTime = serverTime + timeInSeconds;
			break;
		case UnitClass.Thrower:
			m_yellowDownTime = serverTime + timeInSeconds;
			break;
		case UnitClass.Heavy:
			m_purpleDownTime = serverTime + timeInSeconds;
			break;
		case UnitClass.Lancer:
			m_cyanDownTime = serverTime + timeInSeconds;
			break;
		}
		if( NotificationManager.Instance != null ) {
			NotificationManager.Instance.CancelID(133701);
			NotificationManager.Instance.LocalNotification(133701, timeInSeconds, "Crystal Crusade", LocalisationManager.Instance.GetString("Notification_01"));
		}
	}

	/// <summary>
	/// Goes through HeroDownTime, so the tutorial override and the Facebook check also apply here.
	/// </summary>
	public bool HeroIsKnockedout() {
		if( HeroDownTime(UnitClass.Swordman) > 0 ||
			HeroDownTime(UnitClass.Archer) > 0 ||
			HeroDownTime(UnitClass.Infantry) > 0 ||
			HeroDownTime(UnitClass.Lancer) > 0 ||
			HeroDownTime(UnitClass.Heavy) > 0 ||
			HeroDownTime(UnitClass.Thrower) > 0 ) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Clearing the down time makes the hero ready at once. The pending notification is cancelled
	/// only when no hero is still down.
	/// </summary>
	public void ReviveHero( UnitClass in_c,  bool changeSelectedHero = true){
		
		switch( in_c ){
		case UnitClass.Swordman:
			m_redDownTime = 0;
			break;
		case UnitClass.Archer:
			m_greenDownTime = 0;
			break;
		case UnitClass.Infantry:
			m_blueDownTime = 0;
			break;
		case UnitClass.Thrower:
			m_yellowDownTime = 0;
			break;
		case UnitClass.Heavy:
			m_purpleDownTime = 0;
			break;
		case UnitClass.Lancer:
			m_cyanDownTime = 0;
			break;
		}
		if( HeroIsKnockedout() == false && NotificationManager.Instance != null ) {
			NotificationManager.Instance.CancelID(133701);
		}
		if( changeSelectedHero ) {
			m_selectedHero = in_c;
		}
		
		m_shouldSave = true;
	}
	
	/// <summary>
	/// Picks the highest-level hero that is unlocked and whose down time has passed (0 after a
	/// revive). On a tie, the hero checked first keeps the spot. Returns None when nobody qualifies.
	/// </summary>
	public UnitClass NextSelectableHero(){
		UnitClass returnClass = UnitClass.None;
		int returnClassLevel = 0;
		int currentTime = Briteto.NetworkManager.Instance.GetCurrentTime();
		if( m_redHeroLevel >= 1 &&
		    m_redDownTime <= currentTime){
			if( returnClass == UnitClass.None || m_redHeroLevel > returnClassLevel ){
				returnClass = UnitClass.Swordman;
				returnClassLevel = m_redHeroLevel;
			}
		}
		if( m_greenHeroLevel >= 1 &&
		    m_greenDownTime <= currentTime){
			if( returnClass == UnitClass.None || m_greenHeroLevel > returnClassLevel ){
				returnClass = UnitClass.Archer;
				returnClassLevel = m_greenHeroLevel;
			}
		}
		if( m_blueHeroLevel >= 1 &&
		    m_blueDownTime <= currentTime){
			if( returnClass == UnitClass.None || m_blueHeroLevel > returnClassLevel ){
				returnClass = UnitClass.Infantry;
				returnClassLevel = m_blueHeroLevel;
			}
		}
		if( m_yellowHeroLevel >= 1 &&
		    m_yellowDownTime <= currentTime){
			if( returnClass == UnitClass.None || m_yellowHeroLevel > returnClassLevel ){
				returnClass = UnitClass.Thrower;
				returnClassLevel = m_yellowHeroLevel;
			}
		}
		if( m_purpleHeroLevel >= 1 &&
		    m_purpleDownTime <= currentTime){
			if( returnClass == UnitClass.None || m_purpleHeroLevel > returnClassLevel ){
				returnClass = UnitClass.Heavy;
				returnClassLevel = m_purpleHeroLevel;
			}
		}
		if( m_cyanHeroLevel >= 1 &&
		    m_cyanDownTime <= currentTime){
			if( returnClass == UnitClass.None || m_cyanHeroLevel > returnClassLevel ){
				returnClass = UnitClass.Lancer;
				returnClassLevel = m_cyanHeroLevel;
			}
		}
		
		return returnClass;
	}
	#endregion

	#region Spells
	public int ManaSlots(){ //Base of 1, plus additional for every 5 levels of hero.
		return 1 + Mathf.FloorToInt(HeroToLevel(m_selectedHero) / 5);
	}

	/// <summary>
	/// Class values at or beyond the hero count, such as None, mean the selected hero. Before Start
	/// has built the array, 1 is returned.
	/// </summary>
	public int GetNumSpellSlotsForHero( UnitClass heroClass = UnitClass.None ) {
		if( (int)heroClass >= (int)UnitClass.HeroUnitClassCount ) {
			heroClass = m_selectedHero;
		}
		return (m_aHeroSpellSlots == null) ? 1 : m_aHeroSpellSlots[(int)heroClass];
	}

	/// <summary>
	/// The index is clamped to the physical slots, not the unlocked ones. For example, with 3
	/// maximum slots an index of 5 reads slot 2.
	/// </summary>
	public Spell GetSpell( int index, UnitClass heroClass = UnitClass.None ) {
		if( (int)heroClass >= (int)UnitClass.HeroUnitClassCount ) {
			heroClass = m_selectedHero;
		}
		index = Mathf.Clamp( index, 0, m_settings.m_maxSpellSlots - 1);
		return m_aEquippedHeroSpells[(int)heroClass, index];
	}
	#endregion

	#region Rewards
	/// <summary>
	/// An immediate add: the value and the target move together, so no counting animation runs.
	/// </summary>
	private void ApplyRewards( int ammount ){
		m_medallion += ammount;
		m_targetMedallion = m_medallion;
	}
	
	#endregion

	#region Fragments

    /// <summary>
    /// Only combat fragments are stored in a loadout, so gem and spell types always return null.
    /// </summary>
    public Fragment GetEquippedFragment(UnitClass hero, Fragment.Type type)
    {
        switch (type)
        {
            case Fragment.Type.Combat:
                return m_fragmentLoadouts[(int)hero].combatFragment;
            case Fragment.Type.Gem:
                return null;
            case Fragment.Type.Spell:
                return null;
        }

        return null;
    }

    /// <summary>
    /// ForceSave also reopens saving, so once logged in the loadout change is written on the next
    /// Update.
    /// </summary>
    public void UnequipFragmentToHero(Fragment.Type type, UnitClass heroClass)
    {
        m_fragmentLoadouts[(int)heroClass].UnequipFragment(type);
        ForceSave();
    }
    
    public void EquipFragmentToHero(Fragment frag, UnitClass heroClass)
    {
        m_fragmentLoadouts[(int)heroClass].EquipFragment( frag );
        ForceSave();
    }
    
    public void EquipFragment(Fragment frag)
    {
        m_fragmentLoadouts[(int)m_selectedHero].EquipFragment(frag);
        ForceSave();
	}
	
	#endregion
	
	/// <summary>
	/// Rolls for a fragment drop from the current battle. There is no drop if the manager has
	/// nothing to drop, or if the tutorial has played one round or fewer. Otherwise a roll from 0
	/// to 99 drops whenever it is at most the battle's m_fragmentChance.
	/// </summary>
	public bool FindFragment( out GemType type, out string fragName ) {
        fragName = string.Empty;
		type = GemType.Count;
		
		FragmentManager fm = FragmentManager.Instance;
		if( fm == null || fm.FragmentDropList.Count <= 0 ) {
			return false;
		}

		if( TutorialManager.Instance && TutorialManager.Instance.playedRounds <= 1 ) {
			return false;
		}

		int chance = m_currentBattle.m_fragmentChance;
		int random = UnityEngine.Random.Range( 0, 100 );

		// Forcing the roll to 0 makes the drop certain whenever the chance is not negative.
		if ( TutorialManager.Instance && 
		    TutorialManager.Instance.playedRounds >= 2 && m_unlockedFragments == 0 ) { //Guarantee tutorial fragment for tuto
			random = 0;
		}
		
		if( random <= chance ) {
			// DropFragment is told whether this is the player's first fragment. The drop is then
			// unlocked, marked new, counted in per-player PlayerPrefs totals by type, returned
			// through the out parameters and announced.
			Fragment frag = fm.DropFragment( m_unlockedFragments == 0 );
			frag.Locked = false;
			frag.isNew = true;
			PlayerPrefs.SetInt( m_playerId + frag.longID, 1 );
			PlayerPrefs.SetInt( m_playerId + "newFrags" , PlayerPrefs.GetInt( m_playerId + "newFrags", 0 ) + 1 );
			switch( frag.type ) {
			case Fragment.Type.Combat:
				PlayerPrefs.SetInt( m_playerId + "cFrags", PlayerPrefs.GetInt( m_playerId + "cFrags", 0 ) + 1 );
				break;
			case Fragment.Type.Gem:
				PlayerPrefs.SetInt( m_playerId + "gFrags", PlayerPrefs.GetInt( m_playerId + "gFrags", 0 ) + 1 );
				break;
			case Fragment.Type.Spell:
				PlayerPrefs.SetInt( m_playerId + "sFrags", PlayerPrefs.GetInt( m_playerId + "sFrags", 0 ) + 1 );
				break;
			}

			// load out reward data 
			fragName = frag.name;
			type = frag.color;

			m_eventManager.AddEvent( new EventFragmentUnlocked( frag.longID ).AsEvent );
			m_unlockedFragments++;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Recounts stars from scratch: each '1' among the first three characters of a node string is
	/// one star, so "1011" adds 2. Every string must be at least three characters long.
	/// </summary>
	public void AssertStarCount() {
		m_stars = 0;
		for( int j = m_mapNodeData.Count, i = 0; i < j; i++ ) {
			for( int k = 0; k < 3; k++ ) { 
				if( m_mapNodeData[i][k] == '1' ) {
					m_stars++;
				}
			}		
		}
	}
	
	public void ToggleAlliedHero( UnitClass heroClass ) {
		// XOR flips one bit, and & 31 keeps the shift inside an int's 32 bits. For example, class
		// index 2 toggles the value 4.
		m_alliedHeroesFlags ^= 1 << ((int)heroClass & 31);
	}

	public void AddAlliedHero( UnitClass heroClass ) {
		m_alliedHeroesFlags |= 1 << ((int)heroClass & 31);
	}
	
	public void ResetAlliedHeroes() {
		m_alliedHeroesFlags = 0;
	}

	/// <summary>
	/// Unlocked heroes other than the selected one, in class index order.
	/// </summary>
	public UnitClass[] GetOtherHeroes() {
		List<UnitClass> classes = new List<UnitClass>();
		for( int i = 0, n = (int)UnitClass.HeroUnitClassCount; i < n; i++ ) {
			if( i == (int)m_selectedHero ) {
				continue;
			}
			if( UnitToLevel((UnitClass)i, true ) > 0 ) {
				classes.Add( (UnitClass)i );
			}
		}
		return classes.ToArray();
	}
	
	/// <summary>
	/// Unlocked heroes minus everyone in Heroes, meaning the selected hero and the flagged allies.
	/// </summary>
	public UnitClass[] GetUnselectedHeroes() {
		UnitClass[] heroes = Heroes;
		List<UnitClass> unselectedHeroes = new List<UnitClass>();
		int numHeroes = (int)UnitClass.HeroUnitClassCount;
		int numSelectedHeroes = heroes.Length;
		
		UnitClass unitClass = UnitClass.None;
		for(int i = 0; i < numHeroes; i++) {
			unitClass = (UnitClass)i;
			if( HeroToLevel( unitClass ) > 0 ) {
				unselectedHeroes.Add(unitClass);
			}
		}
		
		for( int i = 0; i < numSelectedHeroes; i++ ) {
			unselectedHeroes.Remove(heroes[i]);
		}
		
		return unselectedHeroes.ToArray();
	}
	
	/// <summary>
	/// The array is sized to the hero count and filled from the front, and its count is returned
	/// through the ref argument. Only the first unlockedHeroCount entries are meaningful; the rest
	/// keep the enum's default value.
	/// </summary>
	public UnitClass[] GetUnlockedHeroes(ref int unlockedHeroCount) {
		UnitClass[] unlockedHeroes = new UnitClass[(int)UnitClass.HeroUnitClassCount];
		int count = 0;
		
		unlockedHeroes[count++] = UnitClass.Swordman;
		if(m_greenHeroLevel > 0) {
			unlockedHeroes[count++] = UnitClass.Archer;
		}
		if(m_cyanHeroLevel > 0) {
			unlockedHeroes[count++] = UnitClass.Lancer;
		}
		if(m_blueHeroLevel > 0) {
			unlockedHeroes[count++] = UnitClass.Infantry;
		}
		if(m_yellowHeroLevel > 0) {
			unlockedHeroes[count++] = UnitClass.Thrower;
		}
		if(m_purpleHeroLevel > 0) {
			unlockedHeroes[count++] = UnitClass.Heavy;
		}
		
		unlockedHeroCount = count;
		return unlockedHeroes;
	}
	
	#region Spells
	/// <summary>
	/// True when the spell's bit is set in the unlocked mask.
	/// </summary>
	public bool IsSpellUnlocked( Spell spell ) {
		bool retVal = (UnlockedSpellsBitMask & (spell.AsBitMask()) ) != 0;
		return retVal;
	}

	/// <summary>
	/// Only the hero's unlocked slots are searched; the loop stops at the first match.
	/// </summary>
	public bool IsSpellEquippedByHero( Spell spell, UnitClass heroClass ) {
		int heroIndex = (int)heroClass;
		int numSlotsThisHeroHas = m_aHeroSpellSlots[heroIndex];
		bool retVal = false;
		for( int i = 0; i < numSlotsThisHeroHas && retVal == false; i++ ) {
			retVal = m_aEquippedHeroSpells[heroIndex, i] == spell;
		}
		return retVal;
	}

	/// <summary>
	/// Returns the first n equipped spells, where n is the hero's unlocked slot count.
	/// </summary>
	public Spell[] GetSpellLoadout( UnitClass in_heroClass ) {
		List<Spell> spellLoadout = new List<Spell>();
		int heroClassIndex = (int)in_heroClass;
		int numSlotsForHero = m_aHeroSpellSlots[heroClassIndex];
		for( int i = 0; i < numSlotsForHero; i++ ) {
			spellLoadout.Add( m_aEquippedHeroSpells[heroClassIndex, i] );
		}
		return spellLoadout.ToArray();
	}
		
	/// <summary>
	/// Rejects any slot at or beyond the hero's unlocked count, so only slots already bought can
	/// change.
	/// </summary>
	public void EquipSpellToHero( int spellIndex, Spell newSpell, UnitClass heroClass ) {
		//UnitClass that is None passed in results to part of a current spell shuffle
		if (heroClass == UnitClass.None) {
			heroClass = m_selectedHero;
		}

		if( (int)heroClass >= (int)UnitClass.HeroUnitClassCount ) {
			TDebug.LogWarning( "Invalid HeroClass passed into EquipSpellToHero function: " + heroClass );
			return;
		}
		
		if( spellIndex < m_aHeroSpellSlots[(int)heroClass] ) {
			m_aEquippedHeroSpells[(int)heroClass, spellIndex] = newSpell;
		} else {
			TDebug.LogWarning( "Trying to equip a spell to a spell slot this hero does not have unlocked" );
		}
	}

	/// <summary>
	/// The price depends on how many slots the hero has now: 1 slot uses spellSlot1, 2 slots use
	/// spellSlot2, and any other count returns 0.
	/// </summary>
	public int GetUnlockSpellSlotCost( UnitClass heroClass ) {
		int retVal = 0;
		
		switch( m_aHeroSpellSlots[(int)heroClass] ) {
		case 1:
			retVal = PriceManager.Instance.spellSlot1;
			break;
		case 2:
			retVal = PriceManager.Instance.spellSlot2;
			break;
		default:	
			break;
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Adds one slot, capped at Settings' maximum, and fills the newest slot with the first
	/// unlocked spell not already in the hero's earlier slots. For example, with Fire and Freeze
	/// unlocked and Fire in slot 0, slot 1 gets Freeze. If every unlocked spell is already
	/// equipped, Fire is used.
	/// </summary>
	public void UnlockHeroSpellSlot(UnitClass heroClass) {
		int heroIndex = (int)heroClass;
		m_aHeroSpellSlots[heroIndex] = Mathf.Min( m_aHeroSpellSlots[heroIndex] + 1, m_settings.m_maxSpellSlots );
		
		Spell[] unlockedSpells = m_unlockedSpellsBitMask.AsSpellArray();
		int unlockedCount = unlockedSpells.Length;
		int equippedCount = m_aHeroSpellSlots[heroIndex] - 1;
		
		Spell spellToSubstitute = Spell.Fire;
		bool hasNotFoundSpellToSubstitute = true;
		for( int i = 0; i < unlockedCount && hasNotFoundSpellToSubstitute; i++ ) {
			hasNotFoundSpellToSubstitute = false;
			for( int j = 0; j < equippedCount && hasNotFoundSpellToSubstitute == false; j++ ) {
				if( m_aEquippedHeroSpells[heroIndex, j] == unlockedSpells[i] ) {
					hasNotFoundSpellToSubstitute = true;
				}
			}
			
			if( hasNotFoundSpellToSubstitute == false ) {
				spellToSubstitute = unlockedSpells[i];
			}
		}
		
		m_aEquippedHeroSpells[heroIndex, equippedCount] = spellToSubstitute;
		
		m_shouldSave = true;
	}
	
	/// <summary>
	/// The bit is ORed in, so unlocking a spell twice has no further effect on the mask; the event
	/// is raised each time.
	/// </summary>
	public void UnlockSpell( Spell spellToUnlock ) {
		m_unlockedSpellsBitMask |= spellToUnlock.AsBitMask();
		m_eventManager.AddEvent( new Briteto.Event(Briteto.eEvent.SpellUnlock ));
	}
	#endregion
	
	/// <summary>
	/// Maps each gem type index, from 0 to the hero count, to a unit class through GemManager.
	/// </summary>
	public UnitClass[] GetUnitLoadout(){
		int numHeroes = (int)UnitClass.HeroUnitClassCount;
		UnitClass[] unitClasses = new UnitClass[numHeroes];
		GemManager gemManager = GemManager.Instance;
		
		for( int i = 0; i < numHeroes; i++ ){
			unitClasses[i] = gemManager.GemToClass( (GemType)i );
		}
		
		return unitClasses;
	}
	
	/// <summary>
	/// Scans from the last node backward and stops at the first one that is not locked.
	/// </summary>
	public int GetFurthestNodeId() {
		string[] nodes = Instance.m_mapNodeData.ToArray();
		int lastPlayableNode = -1;
		for (int i = nodes.Length-1; 0 <= i ; i--) {
			// A locked node (status character '0') is not playable. The last node that is not
			// locked is returned, or -1 if none.
			if( nodes[i][3] != '0' ) {
				lastPlayableNode = i;
				break;
			}
		}
		return lastPlayableNode;
	}


	
	/// <summary>
	/// Reads a hero id stored under the player's fbhero key; the default of -1 returns at once.
	/// When that hero's timer has run out, a revive request is sent with -1.
	/// </summary>
	private void CheckFacebookHeroDownTime( int unixTimeNow ) {
		int fbHero = PlayerPrefs.GetInt( m_playerId + "fbhero", -1 );
		if( fbHero < 0 ) {
			return;
		}
		UnitClass fbHeroClass = (UnitClass)fbHero;
		
		int timeLeft = 0;
		switch( fbHeroClass ){
		case UnitClass.Swordman:
			timeLeft = (m_redDownTime <= unixTimeNow) ? 0 : m_redDownTime - unixTimeNow;
			break;
		case UnitClass.Archer:
			timeLeft = (m_greenDownTime <= unixTimeNow) ? 0 : m_greenDownTime - unixTimeNow;
			break;
		case UnitClass.Infantry:
			timeLeft = (m_blueDownTime <= unixTimeNow) ? 0 : m_blueDownTime - unixTimeNow;
			break;
		case UnitClass.Thrower:
			timeLeft = (m_yellowDownTime <= unixTimeNow) ? 0 : m_yellowDownTime - unixTimeNow;
			break;
		case UnitClass.Heavy:
			timeLeft = (m_purpleDownTime <= unixTimeNow) ? 0 : m_purpleDownTime - unixTimeNow;
			break;
		case UnitClass.Lancer:
			timeLeft = (m_cyanDownTime <= unixTimeNow) ? 0 : m_cyanDownTime - unixTimeNow;
			break;
		}
		if( timeLeft <= 0 ) {
			m_networkManager.UserSendReviveRequest( -1 );
		}
	}

	/// <summary>
	/// Restores starting progress: 100 gold, 10 medallions, only Swordman at level 1, no fragments,
	/// Fire unlocked with one slot per hero, the first map node open and the rest locked, and
	/// tutorial flags cleared. Stars are recounted at the end.
	/// </summary>
	public void ResetData() {
		
		
		m_gold = 100;
		m_medallion = 10;
		m_targetMedallion = m_medallion;
		m_selectedHero = UnitClass.Swordman;
		m_unlockedFragments = 0;
		
		// These strings have five fields, so LoadClass sets the levels and the down time and gives
		// an empty fragment loadout, but applies no spells.
		LoadClass("1,1,0,100,100", UnitClass.Swordman);
		LoadClass("0,0,0,100,100", UnitClass.Archer);
		LoadClass("0,0,0,100,100", UnitClass.Infantry);
		LoadClass("0,0,0,100,100", UnitClass.Heavy);
		LoadClass("0,0,0,100,100", UnitClass.Thrower);
		LoadClass("0,0,0,100,100", UnitClass.Lancer);
		
		PlayerPrefs.SetInt( m_playerId + "newFrags", 0 );
		PlayerPrefs.SetString( m_playerId.ToString() + (int)UnitClass.Swordman + "cFrag", string.Empty );
		PlayerPrefs.SetString( m_playerId.ToString() + (int)UnitClass.Archer + "cFrag", string.Empty );
		PlayerPrefs.SetString( m_playerId.ToString() + (int)UnitClass.Infantry + "cFrag", string.Empty );
		PlayerPrefs.SetString( m_playerId.ToString() + (int)UnitClass.Lancer + "cFrag", string.Empty );
		PlayerPrefs.SetString( m_playerId.ToString() + (int)UnitClass.Thrower + "cFrag", string.Empty );
		PlayerPrefs.SetString( m_playerId.ToString() + (int)UnitClass.Heavy + "cFrag", string.Empty );

		// Locks every combat fragment and clears its equip count and new flag.
		for( int i = 0; i < FragmentManager.Instance.combatFragments.Length; i++ ) {
			FragmentManager.Instance.combatFragments[i].equips = 0;
			FragmentManager.Instance.combatFragments[i].isNew = false;
			FragmentManager.Instance.combatFragments[i].Locked = true;
		}

		
		// New empty loadouts replace the ones LoadClass just built.
		m_fragmentLoadouts = new FragmentLoadout[(int)UnitClass.HeroUnitClassCount];
		for( int i = 0; i < m_fragmentLoadouts.Length; i++ ) {
			m_fragmentLoadouts[i] = new FragmentLoadout( (UnitClass)i, string.Empty );
		}
		
		//Make Fire Spell Unlocked By Default.
		m_unlockedSpellsBitMask = Spell.Fire.AsBitMask();
		//Setup Default Hero Spell Slot Counts
		LoadSpellData("1.1.1.1.1.1.1");
		
		// Assumes at least one node string is already loaded; status '1' makes node 0 the furthest
		// reachable node.
		m_mapNodeData[0] = "0001";
		
		for( int i = 1; i < m_mapNodeData.Count; i++ ) {
			m_mapNodeData[i] = "0000";
		}
		
		TutorialManager.ResetTutorialFlags();
		
		
		AssertStarCount();
	}

	/// <summary>
	/// Writes the offline copy. Each hero class gets one string,
	/// "unit,hero,downTime,spell0,spell1,spell2,fragment", under class_i, followed by global keys.
	/// These keys carry no player id prefix, so the device holds a single offline save. saveTime is
	/// UTC text that CompareOnlineOfflineData reads back. PlayerPrefs.Save flushes everything to
	/// disk.
	/// </summary>
	private void SaveToPlayerPrefs() {
		TDebug.Log( "User: Saveing (offline)" );
		string frag = string.Empty;
		string data = string.Empty;
		int[] downTimes = { m_redDownTime, m_greenDownTime, m_blueDownTime, m_cyanDownTime, m_yellowDownTime, m_purpleDownTime };
		for( int i = 0; i < (int)UnitClass.HeroUnitClassCount; i++) {
			UnitClass c = (UnitClass)i;
			// "000" stands for an empty combat slot; LoadClass removes dots from this field and
			// passes it to FragmentLoadout.
			if( GetEquippedFragment( c, Fragment.Type.Combat ) == null ) {
				frag = "000";
			} else {
				frag = GetEquippedFragment( c, Fragment.Type.Combat ).longID;
			}
			// The third field is the down-time timestamp that LoadClass reads back, as the web save
			// sends it.
			data = ClassToLevel( c ) + "," + HeroToLevel( c )+ "," + downTimes[i] + "," +
				(int)GetSpell( 0, c ) + "," +
				(int)GetSpell( 1, c ) + "," +
				(int)GetSpell( 2, c ) + "," +
				frag;
			PlayerPrefs.SetString( "class_" + i, data );
		}

		PlayerPrefs.SetInt( "playerID", m_playerId );
		PlayerPrefs.SetString( "saveTime", System.DateTime.Now.ToUniversalTime().ToString() );
		PlayerPrefs.SetString( "gemData", GemManager.Instance.SaveString() );
		PlayerPrefs.SetString( "tutData", TutorialManager.Instance.SaveString() );
		PlayerPrefs.SetString( "combatF", FragmentManager.Instance.SaveString() );
		
		PlayerPrefs.SetString( "spellData", GetSpellSaveString() );
		// Node i is written to "maps" + i. LoadDataFromPrefs reads it into slot i + 1 of its
		// array, because LoadMapData skips index 0.
		for ( int i = 0; i < m_mapNodeData.Count; i++) {
			PlayerPrefs.SetString("maps" + i, m_mapNodeData[i]);
		}
		PlayerPrefs.SetInt( "gold", m_gold );
		PlayerPrefs.SetInt( "medallion", m_medallion );

		PlayerPrefs.Save();
	}

	/// <summary>
	/// The spell mask followed by each hero's slot count, separated by dots. For example, mask 5
	/// with slot counts 1,2,1,1,1,1 gives "5.1.2.1.1.1.1". LoadSpellData parses this same layout.
	/// </summary>
	public string GetSpellSaveString() {
		string save = UnlockedSpellsBitMask.ToString();
		for( int i = 0, n = (int)UnitClass.HeroUnitClassCount; i < n; i++ ) {
			save+=".";
			save += HeroSpellSlotCount[i];
		}
		return save;
	}

	public enum SaveType {
		Map,
	}

	/// <summary>
	/// Queues map strings for the next upload, skipping exact duplicates. They stay queued until a
	/// successful NetworkCallback clears them.
	/// </summary>
	public void CommitSave( SaveType type, string data ) {
		switch( type ) {
		case SaveType.Map:
			//This ensures that we don't send the same map info down multiple times.
			if( mapSaves.Contains(data) == false ) {
				if( m_settings.m_logNodeMessages )
					TDebug.Log( "Adding Map Savestring: " + data );
				mapSaves.Add( data );
			}
			break;
		}
	}
	
	/// <summary>
	/// Only requests a save; it is written once something else opens m_canSave.
	/// </summary>
	public void QueueSave( ) {
		m_shouldSave = true;
	}
	
	/// <summary>
	/// Requests a save and opens the gate, so it is written on the next Update once the player is
	/// logged in.
	/// </summary>
	public void ForceSave() {
		m_shouldSave = true;
		m_canSave = true;
	}
	
    /// <summary>
    /// Writes nothing until the player is logged in, or while saving is closed. A pending request
    /// writes PlayerPrefs and, when online, starts an upload coroutine with the queued map strings,
    /// or null if there are none. m_canSave closes again, so the next save waits for something to
    /// reopen it.
    /// </summary>
    private void UpdateSave()
    {
		
		if( Loggedin == false || m_canSave == false ) {
			return;
		}
		
		if( m_shouldSave ) {
			m_shouldSave = false;
			m_canSave = false;
			SaveToPlayerPrefs();
			
			
			if( m_networkManager.NetworkMode == Briteto.Network.Online ) {
				string[] saveData = mapSaves.Count > 0? mapSaves.ToArray(): null;
				StartCoroutine( m_networkManager.UpdateUserData( saveData, NetworkCallback ) );
			}
			
		}
	}

	/// <summary>
	/// A null argument loads from PlayerPrefs and anything else loads from the web reply. Both
	/// paths then run LoadDataFinalize, which sets Loggedin.
	/// </summary>
	public void LoadData( Web data = null ) {
		TDebug.Log("User: Load Data");
		if (data == null) {
			LoadDataFromPrefs( true );
		} else {
			LoadDataFromWeb(data);
		}
		LoadDataFinalize();
	}
	

	/// <summary>
	/// Passing false keeps the id already taken from a web reply. Prices come from a fixed list
	/// when data is loaded this way.
	/// </summary>
	private void LoadDataFromPrefs( bool loadID = true ) {
		if( loadID ) {
			m_playerId = PlayerPrefs.GetInt( "playerID", -2 );
		}
		TDebug.Log( "User: Loading from Player Prefs" );

		PriceManager.Instance.UpdatePrices( new string[] {
			"40",  "90",  "25",  "110", "350", "800",
			"175", "410", "50",  "0",   "50",  "0",
			"50",  "50",  "0",   "0",   "0",	 "50",
			"0",   "50",  "0",   "0",   "0",   "0",
			"0",   "0",   "0",   "0", "10" } );

		FragmentManager.Instance.LoadCombatFragments();
		m_battleRound = 0;
		m_gold = PlayerPrefs.GetInt( "gold", 100);
		m_medallion = PlayerPrefs.GetInt( "medallion", 10);
		m_targetMedallion = m_medallion;
		// This first pass sets the slot counts before LoadClass runs, because LoadClass reads
		// m_aHeroSpellSlots to decide how many spell fields to apply.
		LoadSpellData( PlayerPrefs.GetString( "spellData", "1.1.1.1.1.1.1" ) );
		// If FragmentsLoaded has not arrived yet, this string is only cached.
		LoadCombatFragments( PlayerPrefs.GetString( "combatF", "0000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000" ) );
		
		for( int i = 0; i < (int)UnitClass.HeroUnitClassCount; i++ ) {
			UnitClass c = (UnitClass)i;
			// Index 0 defaults to unit and hero level 1; every other class defaults to locked.
			string defaultData = (i == 0) ? "1,1,0": "0,0,0";
			LoadClass( PlayerPrefs.GetString( "class_" + i, defaultData ), c );
		}
		// Again, now that the owned heroes are known: each has its first spell unlocked.
		LoadSpellData( PlayerPrefs.GetString( "spellData", "1.1.1.1.1.1.1" ) );
		
		GemManager.Instance.LoadGems( PlayerPrefs.GetString( "gemData", "000000" ) );
		if( TutorialManager.Instance != null ) {
			TutorialManager.Instance.LoadFlags( PlayerPrefs.GetString( "tutData", "00000000000000000000000000000000000000000000000000000000000000000000" ) );
		}
		
		// Slot 0 stays null because LoadMapData starts at index 1, matching the web map array.
		// Nodes maps0 to maps108 fill slots 1 to 109, and a blank first node is opened.
		string[] saveData = new string[110];
		for( int i = 1; i < saveData.Length; i++) {
			saveData[i] = PlayerPrefs.GetString("maps" + (i - 1), "0000");
		}
		if (saveData[1] == "0000") {
			saveData [1] = "0001";
		}
		LoadMapData(saveData);

		FragmentManager.Instance.UpdateDropList();
	}

	/// <summary>
	/// Reads the id, the online save time and the reward first. If CompareOnlineOfflineData finds
	/// the offline copy newer, that copy has already been loaded, and only the reward is added
	/// here. Otherwise prices, currencies, spells, fragments, classes, gems, tutorial flags and map
	/// strings are all taken from the reply's playerData and mapData.
	/// </summary>
	private void LoadDataFromWeb( Web data ) {
		
		m_playerId = data.json["UserID"].AsInt;
		int onlineSaveTime = data.json["UserData"]["playerData"][15].AsInt;
		int reward = data.json["Rewards"].AsInt;

		if( CompareOnlineOfflineData( onlineSaveTime ) == false ) {
			ApplyRewards( reward );
			return;
		}

		TDebug.Log("User: Loading from web data");
		PriceManager.Instance.UpdatePrices( data.json["Shop"].AsArray );
		FragmentManager.Instance.LoadCombatFragments();
		m_battleRound = 0;
		m_gold = data.json["UserData"]["playerData"][1].AsInt;
		m_medallion = data.json["UserData"]["playerData"][2].AsInt;
		m_targetMedallion = m_medallion;

		// Applied after the stored medallion count is read, so the reward adds to the server
		// balance.
		ApplyRewards( reward );
		// Loaded before the classes for the same reason as the prefs path: LoadClass needs the
		// slot counts.
		LoadSpellData( data.json["UserData"]["playerData"][12] );
		LoadCombatFragments( data.json["UserData"]["playerData"][9] );
		LoadClass( data.json["UserData"]["playerData"][3], UnitClass.Swordman );
		LoadClass( data.json["UserData"]["playerData"][4], UnitClass.Archer );
		LoadClass( data.json["UserData"]["playerData"][5], UnitClass.Infantry );
		LoadClass( data.json["UserData"]["playerData"][6], UnitClass.Heavy );
		LoadClass( data.json["UserData"]["playerData"][7], UnitClass.Thrower );
		LoadClass( data.json["UserData"]["playerData"][8], UnitClass.Lancer );
		LoadSpellData( data.json["UserData"]["playerData"][12] );
		GemManager.Instance.LoadGems( data.json["UserData"]["playerData"][13] );
		if( TutorialManager.Instance != null ) {
			TutorialManager.Instance.LoadFlags( data.json["UserData"]["playerData"][14] );
		}
		SimpleJSON.JSONArray maps = data.json["UserData"]["mapData"].AsArray;
		// The whole array is copied, including index 0, which LoadMapData skips.
		string[] saveData = new string[maps.Count];
		for (int i = 0; i < maps.Count; i++)
			saveData [i] = maps [i];
		
		// The server copy replaces progress loaded before it (an offline start): Load only moves a node up.
		if( Loggedin ) {
			foreach( Battle b in BattleManager.Instance.battles ) { b.Reset(); }
		}
		LoadMapData(saveData);
		FragmentManager.Instance.UpdateDropList();
	}

	/// <summary>
	/// The shared tail of both load paths. It re-arms two delayed local notifications, restores the
	/// selected hero from prefs, logs session statistics, applies the audio settings, then opens
	/// and requests a save. Loggedin is set last, so UpdateSave can write from the next frame on.
	/// </summary>
	private void LoadDataFinalize() {
		ResetLastPlayedNotifications();
		m_selectedHero = (UnitClass)PlayerPrefsSelectedHero;
		if( HeroToLevel( m_selectedHero ) <= 0 ) {
			m_selectedHero = UnitClass.Swordman; // Default the selected hero back to swordman as they aren't unlocked.
		}
		IncreasePlaySessions();
		TimeSinceLastSession();
		AudioManager.SFXEnabled = PlayerPrefs.GetInt( m_playerId + "SFXEnabled", 1) == 1;
		AudioManager.MusicEnabled = PlayerPrefs.GetInt( m_playerId + "MusicEnabled", 1) == 1;
		ForceSave ();
		Loggedin = true;
	}

	/// <summary>
	/// Returns true when the web data should be loaded, and false when the local copy was loaded
	/// instead. With no stored id (-1), the web copy is used. A stored -2 means a prefs load found
	/// no id: with a valid web id, the main menu reloads and the web copy is used; otherwise prefs
	/// are reloaded. Any other stored id compares save times, and a later offline time loads prefs
	/// and forces a save to push them.
	/// </summary>
	private bool CompareOnlineOfflineData( int lastOnlineSaveTime ) {
		int prevID = PlayerPrefs.GetInt( "playerID", -1);
		if( prevID != -1 ) {
			if( prevID == -2 ) {
				TDebug.Log( "User: Preffed id is -2." );
				if( m_playerId > 0 ) {
					if( GameManager.Instance.GameState == GameManager.eState.MainMenu ) {
						GameManager.Instance.TryChangeState( GameManager.eState.Reload, true);
					}
					return true;
				} else {	//If this line has been reached our playerID isn't sending properly.
					LoadDataFromPrefs(false);
					ForceSave();
					return false;
					
				}
			}
			
			if( m_playerId != prevID ) {
				TDebug.LogWarning( "User: Playerpref ID is set too: " + prevID + ", While the logged in account ID is: " + m_playerId );
			}
			string saveTime = "saveTime";
			string offlineSaveTimeString;
			DateTime offlineSaveTime = new DateTime();
			// A missing or unparsable saveTime leaves offlineSaveTime at or near DateTime's
			// minimum, so the difference is negative and the web copy is used.
			offlineSaveTimeString = PlayerPrefs.GetString(saveTime, offlineSaveTime.ToUniversalTime().ToString());
			offlineSaveTime = new DateTime();
			DateTime.TryParse( offlineSaveTimeString, out offlineSaveTime );
			// The online time is in Unix seconds. For example, an offline save 30 seconds after
			// the online one gives a difference of +30, so the local copy is used.
			DateTime lastOnlineSave = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(lastOnlineSaveTime);
			TimeSpan saveTimeDifference = offlineSaveTime - lastOnlineSave;
			
			TDebug.Log( "User: Comparing last save times:\nOffline: " + offlineSaveTime + "\nOnline: " + lastOnlineSave );
			
			if( saveTimeDifference.TotalSeconds > 0f) {
				LoadDataFromPrefs(false);
				ForceSave();
				return false;
			}
			return true;
		}
		return true;
	}

	/// <summary>
	/// Parses "unit,hero,downTime[,spell0,spell1,spell2[,fragment]]". Spells are applied only when
	/// there are more than five fields, and only for as many slots as the hero has. A -1 spell is
	/// replaced by the first unlocked spell that is not among the three parsed ids. Convert.ToInt32
	/// throws on a field that is not numeric.
	/// </summary>
	private void LoadClass( string data, UnitClass cl ) {
		int unit, hero, time;
		int[] spells;
		
		string[] classData = data.Split( new char[] { ',' } );
		
		unit = Convert.ToInt32( classData[0] );
		hero = Convert.ToInt32( classData[1] );
		time = Convert.ToInt32( classData[2] );
		if( classData.Length > 5 ) {
			Spell[] availableSpells = null;
			spells = new int[3]{	Convert.ToInt32( classData[3] ), 
				Convert.ToInt32( classData[4] ), 
				Convert.ToInt32( classData[5] ) };
			for( int i = 0; i < m_aHeroSpellSlots[(int)cl]; i++ ){
				if( spells[i] == -1) {
					if( availableSpells == null ) {
						availableSpells = m_unlockedSpellsBitMask.AsSpellArray();
					}
					bool hasNotFoundSpellToSubstitute = true;
					for( int j = 0; j < availableSpells.Length && hasNotFoundSpellToSubstitute; j++ ) {
						hasNotFoundSpellToSubstitute = false;
						for( int k = 0; k < spells.Length && hasNotFoundSpellToSubstitute == false; k++ ) {
							if( spells[k] == availableSpells[j].AsSpellIndex() ) {
								hasNotFoundSpellToSubstitute = true;
							}
						}
						if( hasNotFoundSpellToSubstitute == false ) {
							spells[i] = availableSpells[j].AsSpellIndex();
						}
					}
				}
				m_aEquippedHeroSpells[(int)cl, i] = (Spell)spells[i];
			}
		}
		// A seventh field, with dots removed, seeds the hero's fragment loadout; without one the
		// loadout starts empty.
		if( classData.Length > 6 ) {
			classData[6] = classData[6].Replace(".", string.Empty);
			m_fragmentLoadouts[(int)cl] = new FragmentLoadout( cl, classData[6] );
		} else {
			m_fragmentLoadouts[(int)cl] = new FragmentLoadout( cl, string.Empty );
		}
		
		switch( cl ){
		case UnitClass.Swordman:
			m_redUnitLevel = unit;
			m_redHeroLevel = hero;
			m_redDownTime = time;
			break;
		case UnitClass.Archer:
			m_greenUnitLevel = unit;
			m_greenHeroLevel = hero;
			m_greenDownTime = time;
			break;
		case UnitClass.Heavy:
			m_purpleUnitLevel = unit;
			m_purpleHeroLevel = hero;
			m_purpleDownTime = time;
			break;
		case UnitClass.Infantry:
			m_blueUnitLevel = unit;
			m_blueHeroLevel = hero;
			m_blueDownTime = time;
			break;
		case UnitClass.Lancer:
			m_cyanUnitLevel = unit;
			m_cyanHeroLevel = hero;
			m_cyanDownTime = time;
			break;
		case UnitClass.Thrower:
			m_yellowUnitLevel = unit;
			m_yellowHeroLevel = hero;
			m_yellowDownTime = time;
			break;
		}
	}
	
	/// <summary>
	/// Before parsing, every owned hero's first equipped spell is added to the mask. The data is
	/// the mask followed by one slot count per hero index, separated by dots. Counts are clamped to
	/// the range 1 to the maximum slots, so "0" becomes 1. The mask is ORed in, so loading can only
	/// add spells.
	/// </summary>
	private void LoadSpellData( string data ) {
		//First make sure all owned heroes have one spell unlocked.
		int numHeroes = (int)UnitClass.HeroUnitClassCount;
		for( int i = 0; i < numHeroes; i++ ) {
			if( HeroToLevel( (UnitClass)i ) > 0 ) {
				m_unlockedSpellsBitMask |= m_aEquippedHeroSpells[i, 0].AsBitMask();
			}
		}
		
		// The owned heroes' spells are already merged above, so a null string only skips the
		// parsing.
		if( data == null ) {
			TDebug.LogError( "No data passed into LoadSpellData function!" );
			return;
		}
		string[] spellData = data.Split( new char[] {'.'});
		m_unlockedSpellsBitMask |= System.Convert.ToInt32( spellData[0] );
		
		int numSpellDataEntries = spellData.Length;
		int heroIndex = 0;
		int maxSpellSlots = m_settings.m_maxSpellSlots;
		int numSpellSlotsPurchasedByHero = 1;
		for( int j = 1; j < numSpellDataEntries; j++ ) {
			heroIndex = Mathf.Clamp( j-1, 0, numHeroes );
			numSpellSlotsPurchasedByHero = Mathf.Clamp( System.Convert.ToInt32( spellData[j] ), 1, maxSpellSlots );
			m_aHeroSpellSlots[heroIndex] = numSpellSlotsPurchasedByHero;
		}
	}
	
	/// <summary>
	/// Rebuilds all map state from save strings, starting at index 1. Each string is stored, loaded
	/// into the battle found through battleLookup, and scanned for stars. The region advances when
	/// node 11, 23, 35 or 47 has a '2' anywhere in its string. The furthest node becomes the last
	/// one with status '1', and each status '2' counts as a completed node.
	/// </summary>
	private void LoadMapData( string[] mapData ) {
		m_stars = 0;
		int size = mapData.Length;
		m_mapNodeCount = size - 1;
		m_mapNodeData = new List<string>();
		m_furthestRegion = eRegion.Forest;
		m_completedNodes = 0;
		m_furthestNode = -1;
		Battle[] battles = BattleManager.Instance.battles;
		int[] battleLookup = BattleManager.Instance.battleLookup;
		for( int i = 1; i < size; i++ ) {
			string nodeData = mapData[i];
			m_mapNodeData.Add( nodeData );
			// Strings beyond the battle list are kept in m_mapNodeData but loaded into no battle.
			if( i - 1 < battles.Length ) {
				battles[battleLookup[i - 1]].Load( nodeData );
			}
			
			// inspect nodeData
			for( int j = 0; j < 3; j++ ) {
				if( nodeData[j] == '1' ) {
					m_stars++;
				}
			}
			
			switch( (i - 1) ) {
			case 11:
				if( nodeData.Contains( "2" ) ) {
					m_furthestRegion = eRegion.RockyPlains;
				}
				break;
			case 23:
				if( nodeData.Contains( "2" ) ) {
					m_furthestRegion = eRegion.SnowField;
				}
				break;
			case 35:
				if( nodeData.Contains( "2" ) ) {
					m_furthestRegion = eRegion.Barren;
				}
				break;
			case 47:
				if( nodeData.Contains( "2" ) ) {
					m_furthestRegion = eRegion.Desert;
				}
				break;
			}

			if( nodeData[3] == '1' ) {
				m_furthestNode = i - 1;
			} else if( nodeData[3] == '2' ) {
				m_completedNodes++;
			}

		}
		// If no node has status '1', the node right after the completed count becomes the
		// furthest, and it is opened unless already open or completed. For example, 5 completed
		// nodes set FurthestNode to 5 and check mapData[6], the same node shifted by the unused
		// slot 0.
		if( m_furthestNode == -1 ) {
			
			FurthestNode = m_completedNodes;
			if( mapData[FurthestNode + 1][3] !='1' && mapData[FurthestNode + 1][3] !='2'){
				m_mapNodeData[FurthestNode] = "0001";
			}

		}
	}
	
	/// <summary>
	/// Holds fragment strings that arrive before FragmentsLoaded; that event sets
	/// canLoadFragmentData and replays the cached string.
	/// </summary>
	private string cachedFragmentData;
	private bool canLoadFragmentData;
	/// <summary>
	/// One character per combat fragment: '1' unlocks the fragment and counts toward
	/// m_unlockedFragments, and any other character locks it. Empty data, or data whose length
	/// differs from the fragment count, leaves every fragment as it was.
	/// </summary>
	private void LoadCombatFragments( string data ){
		
		if( canLoadFragmentData == false ) {
			cachedFragmentData = data;
			return;
		} 

		cachedFragmentData = string.Empty;

		FragmentManager fm = FragmentManager.Instance;
		int numFrags = fm.combatFragments.Length;
		if( data == null || data == string.Empty ) {
			if( Settings.Instance.m_logFragmentMessages ) {
				TDebug.LogWarning( "No combat frag data found." );
			}
		} else if( numFrags != data.Length ) {
			if( Settings.Instance.m_logFragmentMessages ) {
				TDebug.LogWarning( "Combat frag data length mismatch: cfrag: " + numFrags + ", save: " + data.Length );
			}
		} else {
			if( Settings.Instance.m_logFragmentMessages ) {
				TDebug.LogWarning( "Everythings all sweet, loading data." );
			}
			for( int i = 0; i < data.Length; i++) {
				bool locked = data[i] != '1';
				if( locked == false ) {
					m_unlockedFragments++;
				}
				fm.combatFragments[i].Locked = locked;
			}
		}
	}

	/// <summary>
	/// Cancels and re-arms the two delayed notifications, so they count again from this load; it
	/// does nothing without a NotificationManager.
	/// </summary>
	private void ResetLastPlayedNotifications() {
		NotificationManager nm = NotificationManager.Instance;
		if( nm != null ) {
			
			nm.CancelID(133703);
			nm.CancelID(133704);
			nm.LocalNotification(133703, 60 * 60 * 24 * 3, "Crystal Crusade", LocalisationManager.Instance.GetString("Notification_03"));
			nm.LocalNotification(133704, 60 * 60 * 24 * 7, "Crystal Crusade", LocalisationManager.Instance.GetString("Notification_04"));
		}
	}

	/// <summary>
	/// A per-player session counter stored in PlayerPrefs, incremented once for each finished load.
	/// </summary>
	private void IncreasePlaySessions() {
		int currentSessionCount = PlayerPrefs.GetInt( m_playerId + "_TotalSessions", 0 ) + 1;
		PlayerPrefs.SetInt( m_playerId + "_TotalSessions", currentSessionCount );
		GameLogger.LogEvent( "User:SessionCount:", (float)currentSessionCount );
	}

	/// <summary>
	/// Logs the time in minutes since the stored last-session value, only if that key exists.
	/// </summary>
	private void TimeSinceLastSession() {
		if( PlayerPrefs.HasKey( m_playerId + "_LastSessionTime" ) ) {
			float lastTimePlayed = PlayerPrefs.GetFloat( m_playerId + "_LastSessionTime" );
			float timeSinceLastPlayed = Time.time - lastTimePlayed;
			timeSinceLastPlayed /= 60.0f;
			GameLogger.LogEvent( "User:TimeSinceLastSession", timeSinceLastPlayed );
		}
	}

	/// <summary>
	/// Map strings waiting for upload, added by CommitSave and cleared after a successful upload.
	/// </summary>
	public List<string> mapSaves = new List<string>();
	/// <summary>
	/// Set in Start from the scene singletons, so every method that uses these references needs
	/// Start to have run.
	/// </summary>
	private NetworkManager m_networkManager;
	private Briteto.Network lastSaveMode = Briteto.Network.Online;
	private EventManager m_eventManager;
	private Settings m_settings;

}

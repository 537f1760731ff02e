/*
 * Runs the battle for both sides: it owns the player and enemy unit lists, spawns units, heroes,
 * skeletons and a boss from pooled objects, and steps a four-state machine from army building
 * through a leader face-off and the war to the post-war result. Each frame, Update first advances
 * the state, then drains the events addressed to this instance, then schedules taunts, and last
 * ticks every unit, corpse and bunny by hand; LateUpdate then refreshes the vacant-unit lists.
 * Board and battle game-state events move it into building and face-off, while the moves into War
 * and PostWar come from UpdateState watching leader states and unit counts. The per-side
 * UnitBreakdown tallies change only through the spawn and death events it consumes, and the static
 * Instance set in Awake lets other code reach it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Briteto;

public class ArmyManager : MonoBehaviour 
{
	#region PRIVATE TYPES

	/// <summary>
	/// The member order matters: UpdateUnits compares states with &gt;=, so every state from
	/// LeaderFaceOff on counts as the phase where heroes and leaders are already inside the army
	/// lists.
	/// </summary>
	private enum eState {
		BuildingArmy			,
		LeaderFaceOff			,
		War						,
		PostWar					,
	};

	#endregion
	#region FIELDS

	//Constants
	private const int UNITS_PER_COLUMN = 10;

	/// <summary>
	/// A cheer sound needs an army strictly larger than the threshold: 25 units play the many-shout
	/// clip, 15 play the few-shout clip, and 10 or fewer play nothing.
	/// </summary>
	public static int MANY_ARMY_SIZE_PLAY_CHEER = 20;
	public static int MIN_ARMY_SIZE_PLAY_CHEER = 10;
	
    //  References
	[HideInInspector]
    public GameObject m_goPlayerHero;
    /// <summary>
    /// Holds the last enemy hero or boss object taken from the pool; each AI-side SpawnHero or
    /// SpawnBoss call overwrites it.
    /// </summary>
    public GameObject m_goEnemyHero;
    /// <summary>
    /// Drives the end-of-war drop sequence in UpdateState while set; leaving War returns it to the
    /// pool and nulls it.
    /// </summary>
    public Unit m_gravityBlastOffUnit;
    /// <summary>
    /// Crater effect spawned once when the blast-off unit lands; leaving War returns it to the pool
    /// and nulls it.
    /// </summary>
    private GameObject m_gravityUnitCrater;

	//Define maximum allowable lists of units based off of precedence.
	public List<Unit> m_army = new List<Unit>();
	/// <summary>
	/// Enemy units in the field; from LeaderFaceOff on it also holds the enemy leaders, and during
	/// War units that no longer exist are pruned from it every third frame.
	/// </summary>
	public List<Unit> m_enemyArmy = new List<Unit>();
	/// <summary>
	/// Enemy heroes and bosses, kept apart so the face-off can wait on them and taunts can pick
	/// them before they join m_enemyArmy.
	/// </summary>
	public List<Unit> m_enemyLeaders = new List<Unit>();
	/// <summary>
	/// Recomputed from the army lists in every LateUpdate and on BattleStart, so readers see the
	/// lists as they stood at the end of the last frame.
	/// </summary>
	public List<Unit> m_enemyArmyVacantUnits;
	public List<Unit> m_playerArmyVacantUnits;
	/// <summary>
	/// Player heroes; a hero death event removes the hero here, and entering LeaderFaceOff also
	/// adds every entry to m_army.
	/// </summary>
	public List<Hero> m_playerHeroes = new List<Hero>();
	
	/// <summary>
	/// Ticked by UpdateUnits with the armies; ClearArmy empties this list without returning its
	/// objects to the pool, unlike the bunnies.
	/// </summary>
	public List<Corpse> m_corpses = new List<Corpse>();
	public List<RenderLayerOrderer> m_bunnies = new List<RenderLayerOrderer>();

	/// <summary>
	/// Leader counts captured on entering LeaderFaceOff; maxLeaders is the larger of the two and
	/// bounds the face-off check loop in UpdateState.
	/// </summary>
	private int numPlayerHeroes;
	private int numEnemyLeaders;
	private int maxLeaders;

	protected GameObject m_speechBubble;
	/// <summary>
	/// Time of the next taunt; zero means none is scheduled yet, so the first UpdateTaunts call
	/// only sets it.
	/// </summary>
	private float m_nextTaunt;
	/// <summary>
	/// Side whose unit speaks next; it flips after every taunt attempt, whether or not a bubble was
	/// placed.
	/// </summary>
	private UnitControl m_nextTauntSide;

	/// <summary>
	/// Unit total for both sides: raised by IncrementArmy, reset to the current sum on entering
	/// War, and zeroed once the battle ambience stops or PostWar begins.
	/// </summary>
	private int m_totalUnits;
	/// <summary>
	/// Upper bound of the random x step a new unit walks during BuildingArmy; entering BuildingArmy
	/// recomputes it as 0.65 of the gap between the middle-right screen anchor and the board's
	/// right bound.
	/// </summary>
	private float m_maxXRandOffset = 0.65f;
	/// <summary>
	/// Zero means no post-war is pending; otherwise it is the Time.time at which War turns into
	/// PostWar.
	/// </summary>
	private float t_startPostWar = 0;
	/// <summary>
	/// Set when one side is wiped out, sent with the round result on entering PostWar, and reset on
	/// entering BuildingArmy.
	/// </summary>
	private eResult c_result = eResult.None;
	public int m_maximumArmySize = 100;

	/// <summary>
	/// Per-side tallies: the _s fields rise on spawn events and each death moves one count from _s
	/// to _d; both are reset on entering BuildingArmy.
	/// </summary>
	public UnitBreakdown m_playerOverview = new UnitBreakdown();
	public UnitBreakdown m_enemyOverview = new UnitBreakdown();

	/// <summary>
	/// Created in Start; new player units are parented to the first holder and enemy units to the
	/// second, so local spawn positions are relative to the lower screen corners.
	/// </summary>
	private Transform m_armyHolder1;
	private Transform m_armyHolder2;

	private EventManager		m_eventManager	= null;
	private GameManager			m_gameManager	= null;
	private PoolManager			m_poolManager	= null;
	private GemManager			m_gemManager	= null;
	private Settings			m_settings		= null;

	/// <summary>
	/// Starts at BuildingArmy, but the entry work for it runs only when a BoardStart event calls
	/// ChangeState, so no heroes or enemies spawn before that.
	/// </summary>
	private eState m_curState = eState.BuildingArmy;

	#endregion
	#region PROPERTIES

	public bool WarOver
	{
		// True as soon as a post-war time is scheduled, which happens while the state is still
		// War, so callers see the war as over during the cheer delay.
		get { return t_startPostWar > 0 || m_curState == eState.PostWar; }
	}

	public bool InWar
	{
		get { return m_curState == eState.War; }
	}

	public int PlayerUnitCount
	{
		// Heroes are merged into m_army from LeaderFaceOff on, so outside BuildingArmy they are
		// subtracted: 12 entries with 2 heroes report 10.
		get { return m_curState == eState.BuildingArmy ? m_army.Count : (m_army.Count - m_playerHeroes.Count); }
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before this object wakes and after it
	/// is destroyed.
	/// </summary>
	public static ArmyManager Instance { get; private set; }

	#endregion
	#region CALLBACKS

	private void Awake()
	{
		Instance = this;
	}
	
	/// <summary>
	/// Caches the other singletons, which must already exist by Start, and builds the two army
	/// holders inset 0.13 from the lower-left and lower-right anchors.
	/// </summary>
	private void Start ()
	{
		m_settings		= Settings.Instance;
		m_eventManager  = EventManager.Instance;
		m_poolManager   = PoolManager.Instance;
		m_gameManager   = GameManager.Instance;
		m_gemManager	= GemManager.Instance;

		{
			m_armyHolder1						= new GameObject().transform;
			m_armyHolder1.parent				= GameManager.Instance.m_aLowerLeft;
			m_armyHolder1.transform.localPosition = new Vector3(0.13f, 0, 0);
			m_armyHolder1.name					= "Holder_Army1";
		}

		{
			m_armyHolder2						= new GameObject().transform;
			m_armyHolder2.parent				= GameManager.Instance.m_aLowerRight;
			m_armyHolder2.transform.localPosition = new Vector3(-0.13f, 0, 0);
			m_armyHolder2.name					= "Holder_Army2";
		}

	}

	/// <summary>
	/// Units are ticked last, so they run against the lists after this frame's state change, spawns
	/// and deaths.
	/// </summary>
	private void Update()
	{
		UpdateState();
		UpdateEvents();
		UpdateTaunts();
		UpdateUnits();
	}

	/// <summary>
	/// Runs after every Update, so the vacant lists reflect unit states after this frame's ticks.
	/// </summary>
	void LateUpdate ()
	{
		UpdateVacantArmies();
	}
	#endregion
	#region PUBLIC METHODS

    //Uses the control side to pass back an array of units
	public Unit[] GetArmy(UnitControl control)
	{
		// Each call builds a new array, so the caller can keep it while the lists change; a
		// control value other than the three handled returns null.
		Unit[] units = null;

		switch (control)
		{
		case UnitControl.Player:
			{
                units = m_army.ToArray();
				break;
			}
		case UnitControl.AI:
			{
                units = m_enemyArmy.ToArray();
				break;
			}
		case UnitControl.All:
			{
				List<Unit> combination = new List<Unit>();
				combination.AddRange(m_army);
				combination.AddRange(m_enemyArmy);
				units = combination.ToArray();
				break;
			}
		}

		return units;
	}

	#endregion
	#region PRIVATE METHODS

	//Called on Update, service any events which have been triggered by gems dropping or other interactions.
	void UpdateEvents()
	{
		// Events are queued per receiver, and each loop below drains every pending event of one
		// type for this instance before moving to the next type.
		int id = GetInstanceID();

		//Handle reinforcement events
		while (m_eventManager.HasEvent(eEvent.Reinforce, id))
		{
			EventReinforce reinforceEvent = (EventReinforce)m_eventManager.NextEvent(eEvent.Reinforce, id);

			//Check to see if this is a rare combo reinforce
			if (reinforceEvent.m_heroReinforceClass == UnitClass.None)
			{
				// A reinforce event with no hero class spawns one player unit of each gem type at
				// combo 0 through the gem-based SpawnUnit; the horn sounds for every reinforce
				// event either way.
				for (int i = 0; i < (int)GemType.Count; ++i)
				{
					SpawnUnit(true, (GemType)i, 0, false);
				}
			}

			m_eventManager.AddEvent(new EventAudio(
				"SFX/UI/Battle/ReinforcementsHorn",
                GameManager.Instance.Anchor(tk2dBaseSprite.Anchor.UpperLeft),
				null
			));
		}

		// SPAWN UNITS
		while (m_eventManager.HasEvent(eEvent.GemCombo, id))
		{
			// Get combo info from the event.
			EventGemCombo eventData = (EventGemCombo)m_eventManager.NextEvent(eEvent.GemCombo, id);
			// The condition reads as (player and below ArmyCap) or enemy: enemy combos always
			// spawn, while player combos at or above the cap are dropped, though a special one
			// still triggers the cheer below.
			if (eventData.m_isPlayer && (m_army.Count < UnitManager.Instance.ArmyCap()) || !eventData.m_isPlayer)
			{
				SpawnUnit(eventData.m_isPlayer, eventData.m_gemType, eventData.m_combo, eventData.m_special, eventData.m_level);
			}
			//If this is a special combo, also invoke the cheer, this means that the next unit spawned will invokde a new delayed cheer
			if (eventData.m_special)
			{
				this.CheerArmy(eventData.m_isPlayer ? UnitControl.Player : UnitControl.AI, false);
			}

		}

		// SPAWN SKELLY
		while (m_eventManager.HasEvent(eEvent.SpawnSkelly, id))
		{
			EventSpawnSkelly eventData = (EventSpawnSkelly)m_eventManager.NextEvent(eEvent.SpawnSkelly, id);
			bool belowCap = true;

			UnitBreakdown breakdown = (eventData.m_isPlayer) ? m_playerOverview : m_enemyOverview;
			// True means there is still room below the skelly limit. The count
			// is raised here as well as by UnitSpawned/UnitDied events.
			belowCap = breakdown.skellys < SkillResurrect.m_maxUnits;

			// With a limit of 3 and 3 already counted, the event is consumed and no skeleton
			// spawns.
			if (belowCap)
			{
				SpawnSkelly(eventData.m_isPlayer, eventData.m_position);
				++breakdown.skellys;
			}
		}

		// Hero spawn
		while (m_eventManager.HasEvent(eEvent.HeroSpawn, id))
		{
			EventHeroSpawn eventData = (EventHeroSpawn)m_eventManager.NextEvent(eEvent.HeroSpawn, id);
			UnitBreakdown breakdown = eventData.m_controller == UnitControl.Player ? m_playerOverview : m_enemyOverview;
			// The hero is counted before SpawnHero runs, so it is counted even when the pool has
			// no hero object to give.
			breakdown.hero_s++;
			SpawnHero(eventData.m_class, eventData.m_level, eventData.m_controller);
		}

		// Unit Spawned
		while (m_eventManager.HasEvent(eEvent.UnitSpawned, id))
		{
			EventUnitSpawned eventData = (EventUnitSpawned)m_eventManager.NextEvent(eEvent.UnitSpawned, id);
			UnitBreakdown breakdown = eventData.m_control == UnitControl.Player ? m_playerOverview : m_enemyOverview;
			// Heroes are counted by the HeroSpawn handler and skeletons at their spawn event, so
			// only the six regular classes are tallied here; any other class is ignored.
			if (eventData.m_isHero) { continue; }
			switch (eventData.m_class)
			{
			case UnitClass.Archer:
			{
				breakdown.archer_s++;
				break;
			}
			case UnitClass.Heavy:
			{
				breakdown.heavy_s++;
				break;
			}
			case UnitClass.Infantry:
			{
				breakdown.infantry_s++;
				break;
			}
			case UnitClass.Lancer:
			{
				breakdown.lancer_s++;
				break;
			}
			case UnitClass.Swordman:
			{
				breakdown.swordman_s++;
				break;
			}
			case UnitClass.Thrower:
			{
				breakdown.thrower_s++;
				break;
			}
			}
		}

		// Unit died
		while (m_eventManager.HasEvent(eEvent.UnitDied, id))
		{
			EventUnitDied eventData = (EventUnitDied)m_eventManager.NextEvent(eEvent.UnitDied, id);
			UnitBreakdown breakdown = eventData.m_control == UnitControl.Player ? m_playerOverview : m_enemyOverview;
			// For a hero, the death also drops it from m_playerHeroes; an enemy hero is never in
			// that list, so for it the removal finds nothing.
			if (eventData.m_isHero) 
			{
				breakdown.hero_s--;
				breakdown.hero_d++;
                m_playerHeroes.Remove(eventData.m_gameObject.GetComponent<Hero>());
            }
			else
			{
				switch (eventData.m_class)
				{
				case UnitClass.Archer:
				{
					breakdown.archer_s--;
					breakdown.archer_d++;
					break;
				}
				case UnitClass.Heavy:
				{
					breakdown.heavy_s--;
					breakdown.heavy_d++;
					break;
				}
				case UnitClass.Infantry:
				{
					breakdown.infantry_s--;
					breakdown.infantry_d++;
					break;
				}
				case UnitClass.Lancer:
				{
					breakdown.lancer_s--;
					breakdown.lancer_d++;
					break;
				}
				case UnitClass.Swordman:
				{
					breakdown.swordman_s--;
					breakdown.swordman_d++;
					break;
				}
				case UnitClass.Thrower:
				{
					breakdown.thrower_s--;
					breakdown.thrower_d++;
					break;
				}
				// Skeletons are spawned with HeroUnitClassCount as their class, so this case
				// lowers the count that caps further resurrections.
				case UnitClass.HeroUnitClassCount:	// This case for the skelly.
				{
					breakdown.skellys--;
					break;
				}
				}
			}
		}

		while (m_eventManager.HasEvent(eEvent.RetryBattleGems, id))
		{
			m_eventManager.NextEvent(eEvent.RetryBattleGems, id);
			// Retrying the battle returns both armies, every hero and leader and the bunnies to
			// the pool.
			ClearArmy();
		}

		while (m_eventManager.HasEvent(eEvent.GameState, id))
		{
			//Grab the event and see what game state we are moving into
			EventGameState eventData = (EventGameState)m_eventManager.NextEvent(eEvent.GameState, id);

			switch (eventData.m_state)
			{
			case EventGameState.eGameState.BoardStart:
			{

				// Entering BuildingArmy resets the tallies, queues the player heroes and starts
				// the enemy spawn coroutine.
				ChangeState(eState.BuildingArmy);
				break;
			}
			case EventGameState.eGameState.BattleStart:
			{
				// Refreshes the vacant lists at once instead of waiting for LateUpdate.
				UpdateVacantArmies();
				break;
			}
			case EventGameState.eGameState.BoardCountDown:
			case EventGameState.eGameState.BattleProgressionHide:
			{
				break;
			}
			case EventGameState.eGameState.BoardEnd:
			{
				// War itself is never entered from an event: UpdateState moves from the face-off
				// to War once the counted leaders are idle.
				ChangeState(eState.LeaderFaceOff);

				break;
			}
			case EventGameState.eGameState.BattleEnd:
			{
				ClearArmy();
				break;
			}
			}
		}
	}

	void UpdateVacantArmies()
	{
		m_enemyArmyVacantUnits = m_enemyArmy.VacantUnits();
		m_playerArmyVacantUnits = m_army.VacantUnits();
	}

	void UpdateUnits()
	{
		// From the face-off on, heroes and leaders are already inside the army lists, so they are
		// not updated separately here. That would double their updates.
		if (m_curState >= eState.LeaderFaceOff)
		{
			// One pass interleaves the lists: index i ticks the i-th entry of each list long
			// enough to have one, looping to the longest list, so 5 enemies and 8 players give 8
			// passes with enemies ticked in the first 5.
			int numEnemy = m_enemyArmy.Count;
			int numArmy = m_army.Count;
			int numCorpse = m_corpses.Count;
			int numBunnies = m_bunnies.Count;

			int max = Mathf.Max(numEnemy, numArmy, numCorpse, numBunnies);
			for (int i = 0; i < max; ++i)
			{
				if (i < numEnemy)
				{
					m_enemyArmy[i].NewUpdate();
				}

				if (i < numArmy)
				{
					m_army[i].NewUpdate();
				}

				if (i < numCorpse)
				{
					m_corpses[i].NewUpdate();
				}

				if (i < numBunnies)
				{
					m_bunnies[i].NewUpdate();
				}
			}
		}
		else
		{
			// Before the face-off, heroes and leaders live only in their own lists, so they are
			// ticked here alongside the armies.
			int numEnemy = m_enemyArmy.Count;
			int numLeader = m_enemyLeaders.Count;
			int numArmy = m_army.Count;
			int numHero = m_playerHeroes.Count;
			int numCorpse = m_corpses.Count;
			int numBunnies = m_bunnies.Count;
			
			int max = Mathf.Max(numEnemy, numArmy, numCorpse, numHero, numBunnies);
			for (int i = 0; i < max; ++i)
			{
				if (i < numEnemy)
				{
					m_enemyArmy[i].NewUpdate();
				}

				if (i < numLeader)
				{
					m_enemyLeaders[i].NewUpdate();
				}

				if (i < numArmy)
				{
					m_army[i].NewUpdate();
				}

				if (i < numHero)
				{
					m_playerHeroes[i].NewUpdate();
				}

				if (i < numCorpse)
				{
					m_corpses[i].NewUpdate();
				}

				if (i < numBunnies)
				{
					m_bunnies[i].NewUpdate();
				}
			}
		}
	}

	/// <summary>
	/// Returns a world point near the side's holder: a player point lies 0 to 1.5 right of
	/// -m_xSpawn and an AI point mirrors it, both within -5 to +4 of m_ySpawn; any other control
	/// returns Vector3.zero.
	/// </summary>
	public Vector3 RandomSpawnPoint(UnitControl armyControl)
	{
		Vector3 pos = Vector3.zero;

		switch (armyControl)
		{
		case UnitControl.Player:
			{
				pos = m_armyHolder1.transform.position;
				pos.x += -m_settings.m_xSpawn + UnityEngine.Random.Range(0,1.5f);
				pos.y += m_settings.m_ySpawn + UnityEngine.Random.Range(-5f, 4f);
				break;
			}
		case UnitControl.AI:
			{
				pos = m_armyHolder2.transform.position;
				pos.x += m_settings.m_xSpawn - UnityEngine.Random.Range(0,1.5f);
				pos.y += m_settings.m_ySpawn + UnityEngine.Random.Range(-5f, 4f);
				break;
			}
		}

		return pos;
	}
	
	// Cheer Army
	public void CheerArmy(UnitControl armyControl, bool cheerFlip = false)
	{
		// CheerFlip is used for the victory cheer and RandomCheer otherwise; the sound is picked
		// from the army size after the loop, with Player mapped to Human and every other control
		// to Troll. For UnitControl.All no case matches, so the length stays 0 and nothing plays.
		int length = 0;
		Transform armyHolder = null;

		switch (armyControl)
		{
		case UnitControl.Player:
		{
			{
				if (cheerFlip)
				{
					foreach (Unit unit in m_army)
					{
						unit.CheerFlip();
					}
				}
				else
				{
					foreach (Unit unit in m_army)
					{
						unit.RandomCheer();
					}
				}

			}
			length = m_army.Count;
			armyHolder = m_armyHolder1;
			break;
		}
		case UnitControl.AI:
		{
			{
				if (cheerFlip)
				{
					foreach (Unit unit in m_enemyArmy)
					{
						unit.CheerFlip();
					}
				}
				else
				{
					foreach (Unit unit in m_enemyArmy)
					{
						unit.RandomCheer();
					}
				}
			}
			length = m_enemyArmy.Count;
			armyHolder = m_armyHolder2;
			break;
		}
		}

		string eventMessage = "Dialog/Battle/";
		eventMessage += (armyControl == UnitControl.Player) ? "Human" : "Troll";
		if (length > MANY_ARMY_SIZE_PLAY_CHEER)
		{
			m_eventManager.AddEvent(new EventAudio
			(
				eventMessage + "/ManyShoutOneShot",
				armyHolder
			));
		}
		else if(length > MIN_ARMY_SIZE_PLAY_CHEER)
		{
			m_eventManager.AddEvent(new EventAudio
			(
				eventMessage + "/FewShoutOneShot",
				armyHolder
			));
		}
	}

	void SpawnPlayerHeroes()
	{
		// Heroes still in downtime are skipped; the rest are queued as HeroSpawn events instead of
		// spawned here, so UpdateEvents counts them before spawning.
		User user = User.Instance;
		UnitClass[] herosEquipped = user.Heroes;
		
		foreach(UnitClass heroClass in herosEquipped)
		{
			if(user.HeroDownTime(heroClass) > 0) continue;
			EventHeroSpawn newEvent = new EventHeroSpawn(heroClass, user.HeroToLevel(heroClass), UnitControl.Player);
			m_eventManager.AddEvent(newEvent.AsEvent);
		}
	}

	void SpawnEnemyTeam()
	{
		Battle battle = User.Instance.m_currentBattle;

		// Classes below HeroUnitClassCount are heroes queued now; classes above it are bosses,
		// spawned on entering LeaderFaceOff, and None or HeroUnitClassCount itself queue no
		// leader.
		bool isRareHero = battle.m_hero.m_class != UnitClass.None && battle.m_hero.m_class < UnitClass.HeroUnitClassCount;
		
		if(isRareHero)
		{
			EventHeroSpawn newEvent = new EventHeroSpawn(battle.m_hero.m_class, battle.m_hero.m_level, UnitControl.AI);
			m_eventManager.AddEvent(newEvent.AsEvent);
		}
		                             
		// The enemy units trickle in over time from the coroutine, using the user's current round
		// index.
		StartCoroutine(SpawnEnemyUnits(battle, User.Instance.m_battleRound));
	}
	
	IEnumerator SpawnEnemyUnits(Battle data, int round)
	{
		// index is shared by both loops, so favoured units count toward the round total: with 10
		// units and 4 favoured, 4 favoured units come first and 6 more are drawn from the
		// distribution.
		int index = 0;

		Round CurrentRound = data.m_rounds[round];
		int numEnemyUnits = CurrentRound.m_enemyUnits;

		int minNumFavouredUnit = 0;
		UnitClass favouredClass = CurrentRound.GetFavouredEnemyUnit(out minNumFavouredUnit);
		GemType favouredClassGemType = favouredClass.AsEnemyGemType();

		if (favouredClass != UnitClass.None)
		{
			Vector2 favouredClassLevelRange = CurrentRound.GetClass(favouredClass).m_levelRange;
			//To make our random struct call use an inclusive upper limit we need one ontop
			favouredClassLevelRange.y += 1;

			while (index < minNumFavouredUnit)
			{
				// Integer Random.Range excludes 100, so roll is 0 to 99: 86 to 99 gives combo 5
				// (14 in 100), 61 to 85 gives 4 (25), and the rest give 3 (61).
				int roll = UnityEngine.Random.Range(0, 100);
				
				int combo = 3;
				if(roll > 85)
				{
					combo = 5;
				}
				else if(roll > 60)
				{
					combo = 4;
				}
				
				// Integer Random.Range excludes its upper value, hence the +1 above: a range of 2
				// to 4 yields levels 2, 3 or 4.
				int Level = UnityEngine.Random.Range((int)favouredClassLevelRange.x, (int)favouredClassLevelRange.y);
				
				EventGemCombo newEvent = new EventGemCombo(favouredClassGemType, combo, 0, false, false, false, Level);
				m_eventManager.AddEvent(newEvent.AsEvent);
				++index;
				
				// Waits 0.1 to 0.3 seconds between events so the enemies arrive spread out.
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));
			}
		}


		///////Create required probability 

		//This code will create the cumulative probability distribution of for our units in the battle.
		//To obtain its use we will then select a random value between 0 and this values maximum and select
		//the section it lies within, which will result in different types of units being selected at developer weighted probabilities.

		float probArcher = (favouredClass == UnitClass.Archer) ? 0 : CurrentRound.m_archer.m_probability;
		// The favoured class adds zero width, so the fill loop never draws it: with archer 0.2,
		// heavy 0.3, all others 0 and no favourite, archers cover [0, 0.2) and heavies [0.2, 0.5),
		// so a roll of 0.35 gives a heavy.
		float probHeavy = probArcher + ((favouredClass == UnitClass.Heavy) ? 0 : CurrentRound.m_heavy.m_probability);
		float probInfantry = probHeavy + ((favouredClass == UnitClass.Infantry) ? 0 : CurrentRound.m_infantry.m_probability);
		float probLancer = probInfantry + ((favouredClass == UnitClass.Lancer) ? 0 : CurrentRound.m_lancer.m_probability);
		float probSwordman = probLancer + ((favouredClass == UnitClass.Swordman) ? 0 : CurrentRound.m_swordman.m_probability);
		float probThrower = probSwordman + ((favouredClass == UnitClass.Thrower) ? 0 : CurrentRound.m_thrower.m_probability);

		while (index < numEnemyUnits)
		{
			//Random to see what combo to set for the enemy attacks.
			int roll = UnityEngine.Random.Range(0, 100);
			int combo = 3;
			if (roll > 85)
			{
				combo = 5;
			}
			else if (roll > 60)
			{
				combo = 4;
			}

			// The roll spans zero to the sum of the non-favoured weights, so the weights need not
			// add up to one.
			float unitRoll = UnityEngine.Random.Range(0, probThrower);
			GemType gemType = GemType.Count;
			// The bands map classes to gem colours in this order: archer green, heavy purple,
			// infantry blue, lancer orange, swordman red, thrower yellow.
			if (unitRoll < probArcher)
			{
				gemType = GemType.Green;
			}
			else if (unitRoll < probHeavy)
			{
				gemType = GemType.Purple;
			}
			else if (unitRoll < probInfantry)
			{
				gemType = GemType.Blue;
			}
			else if (unitRoll < probLancer)
			{
				gemType = GemType.Orange;
			}
			else if (unitRoll < probSwordman)
			{
				gemType = GemType.Red;
			}
			else if (unitRoll < probThrower)
			{
				gemType = GemType.Yellow;
			}

			Vector2 unitLevelRange = CurrentRound.GetClass(gemType.AsClass()).m_levelRange;
			// Same inclusive upper bound as the favoured range, written as +1 inline.
			int Level = UnityEngine.Random.Range((int)unitLevelRange.x, (int)unitLevelRange.y + 1);

			EventGemCombo newEvent = new EventGemCombo(gemType, combo, 0, false, false, false, Level);
			m_eventManager.AddEvent(newEvent.AsEvent);
			++index;

			yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));
		}
	}

	// Destroys army
	void ClearArmy()
	{
		// Heroes, leaders, both armies and bunnies go back to the pool, corpses do not; all six
		// lists are then emptied.
		for (int i = 0; i < m_playerHeroes.Count; ++i)
		{
			m_poolManager.Return(m_playerHeroes[i].gameObject);
		}
		
		for (int i = 0; i < m_enemyLeaders.Count; ++i)
		{
			m_poolManager.Return(m_enemyLeaders[i].gameObject);
		}
		
		// Clear Units
                for (int i = 0; i < m_army.Count; ++i)
                {
                    m_poolManager.Return(m_army[i].gameObject);
                    }
                for (int i = 0; i < m_enemyArmy.Count; ++i)
                {
                    m_poolManager.Return(m_enemyArmy[i].gameObject);
                }

		for (int i = 0; i < m_bunnies.Count; ++i)
		{
			m_poolManager.Return(m_bunnies[i].gameObject);
		}

		m_army.Clear();
		m_enemyArmy.Clear();
		m_corpses.Clear();
		m_playerHeroes.Clear();
		m_enemyLeaders.Clear();
		m_bunnies.Clear();
	}

	void IncrementArmy(bool isPlayer, int count = 1)
	{
		// Only the shared total changes; both sides add to the same counter.
		m_totalUnits += count;
	}

	/// <summary>
	/// Places a skeleton at a world position instead of a local spawn offset, with
	/// HeroUnitClassCount as its class, combo 3 and level 1; with an empty pool it returns without
	/// touching the lists.
	/// </summary>
	void SpawnSkelly(bool isPlayer, Vector3 position)
	{
		// Grab unit, add to army.
		GameObject newPlayer = m_poolManager.Get("Unit");

		// Check for valid unit from pool.
		if (newPlayer == null)
		{
			return;
		}

		Unit newEntity = newPlayer.GetComponent<Unit>();
		
		if (isPlayer)
		{
			m_army.Add(newEntity);
			IncrementArmy(true, 1);
			int armyIndex = m_army.Count - 1;
			m_army[armyIndex].transform.parent = m_armyHolder1;
			m_army[armyIndex].transform.position = position;
			m_army[armyIndex].SpawnUnit(UnitClass.HeroUnitClassCount, 3, false, UnitControl.Player, 1);
 		}
		else
		{
			m_enemyArmy.Add(newEntity);
			IncrementArmy(false, 1);
			int armyIndex = m_enemyArmy.Count - 1;
			m_enemyArmy[armyIndex].transform.parent = m_armyHolder2;
			m_enemyArmy[armyIndex].transform.position = position;
			m_enemyArmy[armyIndex].SpawnUnit(UnitClass.HeroUnitClassCount, 3, false, UnitControl.AI, 1);
		}
	}
	/// <summary>
	/// Takes a class directly: a None class or an empty pool does nothing, and with m_capArmySize
	/// set an army at its cap gets the pooled object handed back. A player unit's level comes from
	/// the user's class level; the level argument is used only for enemies.
	/// </summary>
	public void SpawnUnit(bool isPlayer, UnitClass uClass, int combo, bool special = false, int level = 1)
	{
		// Make sure it is a valid unit class
		if (uClass == UnitClass.None)
		{
			return;
		}

		// Grab unit, add to army.
		GameObject newPlayer = m_poolManager.Get("Unit");

		// Check for valid unit from pool.
		if (newPlayer == null)
		{
			return;
		}

        Unit newEntity = newPlayer.GetComponent<Unit>();

		if (isPlayer)
		{
			if(m_settings.m_capArmySize && m_army.Count >= m_settings.m_playerCap)
			{
				m_poolManager.Return(newPlayer);
				return;
			}

			newEntity.transform.parent = m_armyHolder1;
			newEntity.transform.localPosition = new Vector3(-m_settings.m_xSpawn + UnityEngine.Random.Range(-0.15f,1.5f), m_settings.m_ySpawn + UnityEngine.Random.Range(-5f, 4f), 0f);
			newEntity.SpawnUnit(uClass, combo, special, UnitControl.Player, User.Instance.ClassToLevel(uClass)); 
			// While building, a new unit walks a short random step toward the centre and to a
			// random height between the clamps; once the face-off or war has begun it is put into
			// Searching instead.
			if (m_curState == eState.BuildingArmy)
			{
				newEntity.Destination = new Vector3(newEntity.transform.position.x + UnityEngine.Random.Range(0.45f,m_maxXRandOffset), UnityEngine.Random.Range(m_settings.m_yClampBot, m_settings.m_yClampTop));
			}
			else
			{
				newEntity.ChangeState(Unit.State.Searching);
			}

			m_army.Add(newEntity);
			IncrementArmy(true, 1);
		}
		else
		{
			if (m_settings.m_capArmySize && m_enemyArmy.Count >= m_settings.m_enemyCap)
			{
				m_poolManager.Return(newPlayer);
				return;
			}
            
            newEntity.transform.parent = m_armyHolder2;
			newEntity.transform.localPosition = new Vector3(m_settings.m_xSpawn - UnityEngine.Random.Range(-0.15f,1.5f), m_settings.m_ySpawn + UnityEngine.Random.Range(-5f, 4f), 0f);
			newEntity.SpawnUnit(uClass, combo, special, UnitControl.AI, level);
			if (m_curState == eState.BuildingArmy)
			{
				newEntity.Destination = new Vector3(newEntity.transform.position.x - UnityEngine.Random.Range(0.45f,m_maxXRandOffset), UnityEngine.Random.Range(m_settings.m_yClampBot, m_settings.m_yClampTop));
			}
			else
			{
				newEntity.ChangeState(Unit.State.Searching);
			}

			m_enemyArmy.Add(newEntity);
			IncrementArmy(false, 1);
		}
    }

	void SpawnUnit(bool isPlayer, GemType gemType, int combo, bool special = false, int level = 1)
	{
		// Player gems map to classes through GemManager, enemy gems through AsClass; this path has
		// no army-size cap and a narrower x jitter of ±0.15 than the class-based overload.
		UnitClass stClass = isPlayer ? m_gemManager.GemToClass(gemType) : gemType.AsClass();

		// Make sure it is a valid unit class
		if (stClass == UnitClass.None)
		{
			return;
		}

		// Grab unit, add to army.
		GameObject newPlayer = m_poolManager.Get("Unit");
		
		// Check for valid unit from pool.
		if (newPlayer == null)
		{
			return;
		}
		
		Unit newEntity = newPlayer.GetComponent<Unit>();
		
		if (isPlayer)
		{
			newEntity.transform.parent = m_armyHolder1;
			newEntity.transform.localPosition = new Vector3(-m_settings.m_xSpawn + UnityEngine.Random.Range(-0.15f,0.15f), m_settings.m_ySpawn + UnityEngine.Random.Range(-5f, 4f), 0f);
			newEntity.SpawnUnit(stClass, combo, special, UnitControl.Player, User.Instance.ClassToLevel(stClass));
			if (m_curState == eState.BuildingArmy)
			{
				newEntity.Destination = new Vector3(newEntity.transform.position.x + UnityEngine.Random.Range(0.45f,m_maxXRandOffset), UnityEngine.Random.Range(m_settings.m_yClampBot, m_settings.m_yClampTop));
			}
			
			m_army.Add(newEntity);
			IncrementArmy(true, 1);
		}
		else
		{
            newEntity.transform.parent = m_armyHolder2;
			newEntity.transform.localPosition = new Vector3(m_settings.m_xSpawn - UnityEngine.Random.Range(-0.15f,0.15f), m_settings.m_ySpawn + UnityEngine.Random.Range(-5f, 4f), 0f);
			newEntity.SpawnUnit(stClass, combo, special, UnitControl.AI, level);
			if (m_curState == eState.BuildingArmy)
			{
				newEntity.Destination = new Vector3(newEntity.transform.position.x - UnityEngine.Random.Range(0.45f,m_maxXRandOffset), UnityEngine.Random.Range(m_settings.m_yClampBot, m_settings.m_yClampTop));
			}
			else
			{
				newEntity.ChangeState(Unit.State.Searching);
			}
			
			m_enemyArmy.Add(newEntity);
			IncrementArmy(false, 1);
		}
    }


	/// <summary>
	/// The player hero starts at the holder's spawn point and walks 1.5 to 2 right; its y target is
	/// -2 plus its index among the heroes, so the third hero (index 2) aims near its start height,
	/// each with ±0.3 jitter.
	/// </summary>
	void SpawnHero(UnitClass in_class, int in_level, UnitControl in_control)
    {
		if (in_control == UnitControl.Player)
		{
			m_goPlayerHero = m_poolManager.Get("Hero");
			if (m_goPlayerHero != null)
			{
				Hero newHero = m_goPlayerHero.GetComponent<Hero>();
				newHero.transform.parent = m_armyHolder1;
				newHero.transform.localPosition = new Vector3(-m_settings.m_xSpawn, m_settings.m_ySpawn, 0);
				int heroXOffset = m_playerHeroes.Count;
				newHero.SpawnUnit(in_class, 3, false, in_control, in_level);

				newHero.Destination = new Vector3(m_goPlayerHero.transform.position.x + UnityEngine.Random.Range(1.5f, 2.0f), m_goPlayerHero.transform.position.y + (-2.0f + heroXOffset + UnityEngine.Random.Range(-0.3f, 0.3f)), 0 );
				
				// The face-off merge copies the hero list into m_army, so only a hero spawned
				// during War is added here directly.
				if (InWar)
				{
					m_army.Add(newHero);
				}

				m_playerHeroes.Add(newHero);
                IncrementArmy(in_control == UnitControl.Player);
				
				// A hero arriving mid-war shows its health bar with a one-second fade; earlier
				// ones stay hidden until the face-off shows all bars.
				if(InWar)
				{ 
					newHero.m_healthBar.SetVisible(true, 1.0f);
				}
				else
				{
					newHero.m_healthBar.SetVisible(false);
				}
			}
		}
		else
		{
			m_goEnemyHero = m_poolManager.Get("Hero");
			if (m_goEnemyHero != null)
			{
				Hero enemyHero = m_goEnemyHero.GetComponent<Hero>();
				// The enemy side mirrors the player case, keeping the hero among the leaders and
				// adding it to m_enemyArmy directly only during War.
				m_goEnemyHero.SetActive(true);
				enemyHero.transform.parent = m_armyHolder2;
				enemyHero.transform.localPosition = new Vector3(m_settings.m_xSpawn, m_settings.m_ySpawn, 0);
				enemyHero.SpawnUnit(in_class, 3, false, in_control, in_level);

				enemyHero.Destination = new Vector3(m_goEnemyHero.transform.position.x - UnityEngine.Random.Range(1.5f, 2.0f), m_goEnemyHero.transform.position.y + UnityEngine.Random.Range(-0.3f, 0.3f), 0);

				if (InWar)
				{
					m_enemyArmy.Add(enemyHero);
				}

				// Handle away spawned unit
				m_enemyLeaders.Add(enemyHero);
				IncrementArmy(in_control == UnitControl.Player);

				if(InWar)
				{
					enemyHero.m_healthBar.SetVisible(true, 1.0f);
				}
				else
				{
					enemyHero.m_healthBar.SetVisible(false);
				}
			}
		}
	}

	/// <summary>
	/// Bosses exist only on the AI side; a player request only logs a warning. The boss starts 5
	/// beyond the enemy spawn x at height 2 and is added only to the leaders, which the face-off
	/// entry then merges into m_enemyArmy.
	/// </summary>
	void SpawnBoss(UnitClass in_class, int in_level, UnitControl in_control)
    {
		if (in_control == UnitControl.Player)
		{
			TDebug.LogWarning("Trying to spawn a boss on the player's side. Do you want this?");
		}
		else
		{
			m_goEnemyHero = m_poolManager.Get("Boss");
			
			if (m_goEnemyHero != null)
			{
				Boss enemyHero = m_goEnemyHero.GetComponent<Boss>();
				m_goEnemyHero.SetActive(true);
				enemyHero.transform.parent = m_armyHolder2;
				enemyHero.transform.localPosition = new Vector3(m_settings.m_xSpawn + 5.0f, 2.0f, 0);
				enemyHero.SpawnUnit(in_class, 3, false, in_control, in_level);

				enemyHero.Destination = new Vector3(m_goEnemyHero.transform.position.x - UnityEngine.Random.Range(1.5f, 2.0f), m_goEnemyHero.transform.position.y + UnityEngine.Random.Range(-0.3f, 0.3f), 0);
				
				m_enemyLeaders.Add(enemyHero);
				IncrementArmy(in_control == UnitControl.Player);
				// The siege tower boss gets the long growl, every other boss the short one.
				m_eventManager.AddEvent(new EventAudio((in_class == UnitClass.BossSiegeTower ? "Dialog/Battle/Boss/GrowlLong" : "Dialog/Battle/Boss/Growl"), enemyHero.transform));
			}
		}
	}

	/// <summary>
	/// Returns the blast-off unit to a plain state for the end sequence: active, animator off,
	/// reset, then turned 90 degrees about its skeleton pivot starting from identity, so repeated
	/// calls do not stack rotation.
	/// </summary>
	void PrepareGravityBlastOffUnitForCheerSequence()
	{
		//Reset out of the gate keeping state.
		m_gravityBlastOffUnit.gameObject.SetActive(true);
		m_gravityBlastOffUnit.GetComponentInChildren<Animator>().enabled = false;
		m_gravityBlastOffUnit.Reset(false);
	
		// Rotate the unit such that it will appear to drop upside down.
		Quaternion rotation = Quaternion.identity;
		m_gravityBlastOffUnit.transform.rotation = rotation;
		m_gravityBlastOffUnit.transform.RotateAround(m_gravityBlastOffUnit.m_skeleton.m_pivot.position, Vector3.forward, 90f);
	}

	void SetHeroHealthBarsVisible(bool visible, float fadeDuration = 0.0f)
	{
		foreach (Hero hero in m_playerHeroes)
		{
			hero.m_healthBar.SetVisible(visible, fadeDuration);
		}
		// Only enemy leaders carrying a Hero component have their bar changed; any other leader is
		// skipped.
		Hero castHero = null;
		List<Hero> castHeroes = new List<Hero>();
		foreach (Unit unit in m_enemyLeaders)
		{
			castHero = unit.GetComponent<Hero>();
			if (castHero)
				castHeroes.Add(castHero);
		}
		if (castHeroes.Count > 0)
		{
			foreach (Hero enemyHero in castHeroes)
			{
				enemyHero.m_healthBar.SetVisible(visible, fadeDuration);
			}
		}
	}

    #region CombatFragments

	/// <summary>
	/// Schedules the selected hero's combat fragment timers at war start; because of the IsInvoking
	/// guards, only the first Time effect's and the first TimeRep effect's delays are used.
	/// </summary>
	void TimeFragments()
	{
		User user = User.Instance;
		
		//Grab combat fragment and use its time setting
		CombatFragment fragment = (CombatFragment)user.GetEquippedFragment(user.m_selectedHero, Fragment.Type.Combat);
		if(fragment == null)
		{
			return;
		}
		
		for(int i = 0; i < fragment.effects.Length; ++i)
		{
			CombatEffect effect = fragment.effects[i];
			switch(effect.condition)
			{
			case Fragment.Condition.Time:
			{
				// Invoke is by method name, so renaming OnTime or OnTimeRep breaks these timers
				// silently. One call applies every effect of its condition, so it is invoked once.
				if (!IsInvoking("OnTime"))
				{
					Invoke("OnTime", effect.conditionFloat);
				}
				break;
			}
			case Fragment.Condition.TimeRep:
			{
				if (!IsInvoking("OnTimeRep"))
				{
					Invoke("OnTimeRep", effect.conditionFloat);
				}
				break;
			}
			}
		}

	}

	/// <summary>
	/// Runs once after its delay and applies every Time effect of the fragment equipped at that
	/// moment, with no source or target.
	/// </summary>
	void OnTime()
	{
		User user = User.Instance;
		
		//Grab combat fragment and use its time setting
		CombatFragment fragment = (CombatFragment)user.GetEquippedFragment(user.m_selectedHero, Fragment.Type.Combat);
		if(fragment == null)
		{
			return;
		}
		
		for(int i = 0; i < fragment.effects.Length; ++i)
		{
			CombatEffect effect = fragment.effects[i];
			if (effect.condition == Fragment.Condition.Time)
            {
                effect.DoAttribute(null, null);
            }
		}
	}

	void OnTimeRep()
	{
		User user = User.Instance;

		//Grab combat fragment and use its time setting
		CombatFragment fragment = (CombatFragment)user.GetEquippedFragment(user.m_selectedHero, Fragment.Type.Combat);
		if(fragment == null)
		{
			return;
		}
		
		for(int i = 0; i < fragment.effects.Length; ++i)
		{
			CombatEffect effect = fragment.effects[i];
			if (effect.condition == Fragment.Condition.TimeRep)
            {
                // The first TimeRep effect re-arms the call before applying, and each call applies
                // every TimeRep effect once, so they repeat every conditionFloat seconds of that
                // first effect until CancelTimeFragments.
                if (!IsInvoking("OnTimeRep"))
                {
                    Invoke("OnTimeRep", effect.conditionFloat);
                }
                effect.DoAttribute(null, null);
            }
		}
	}

	/// <summary>
	/// Stops both fragment timers; called when War is left and when one side is wiped out.
	/// </summary>
	void CancelTimeFragments()
	{
		if(IsInvoking("OnTimeRep"))
		{
			CancelInvoke("OnTimeRep");
		}
		if(IsInvoking("OnTime"))
		{
			CancelInvoke("OnTime");
		}
	}

    #endregion

	#region .

	/// <summary>
	/// Runs the exit work of the current state, switches, then runs the entry work of the new
	/// state, so entry code already sees the new state through InWar and similar checks.
	/// </summary>
	void ChangeState(eState newState)
	{

		//Handle exiting truncate state
		switch(m_curState)
		{
			case eState.BuildingArmy:
			{
				break;
			}
			case eState.LeaderFaceOff:
			{
				break;
			}
			case eState.War:
			{
				// Leaving War stops the fragment timers and hands the blast-off unit and crater
				// back to the pool, clearing both fields so the next war starts without them.
				CancelTimeFragments();
				if (m_gravityBlastOffUnit)
				{
					m_poolManager.Return(m_gravityBlastOffUnit.gameObject);
				}

				if (m_gravityUnitCrater)
				{
					m_poolManager.Return(m_gravityUnitCrater);
				}

				m_gravityBlastOffUnit = null;
				m_gravityUnitCrater = null;
				break;
			}
			case eState.PostWar:
			{
				break;
			}
		}

		m_curState = newState;

		//Handle entering truncate state
		switch(newState)
		{
			case eState.BuildingArmy:
			{
                // With a middle-right x of 10 and a board bound at 6, the gap of 4 becomes an
                // offset cap of 2.6.
                m_maxXRandOffset = m_gameManager.Anchor(tk2dBaseSprite.Anchor.MiddleRight).position.x - BoardManager.Instance.rightBound.position.x;
                m_maxXRandOffset = m_maxXRandOffset * 0.65f;
                    c_result = eResult.None;
                m_playerOverview.Reset();
				m_enemyOverview.Reset();
				t_startPostWar = 0;
				// Heroes are queued as events and the enemy coroutine is started, so both armies
				// fill in over the following frames.
				SpawnPlayerHeroes();
				SpawnEnemyTeam();
				break;
			}
			case eState.LeaderFaceOff:
			{
				//Create the boss
				bool isBoss = false;
				Battle data = User.Instance.m_currentBattle;
				// Boss classes sort above HeroUnitClassCount; the boss is counted as an enemy hero
				// and spawned before the merge so it joins m_enemyArmy below.
				if (data.m_hero.m_class > UnitClass.HeroUnitClassCount)
				{
					m_enemyOverview.hero_s++;
					SpawnBoss(data.m_hero.m_class, data.m_hero.m_level, UnitControl.AI);
					isBoss = true;
				}
				foreach (Hero hero in m_playerHeroes)
				{
					m_army.Add(hero);
				}
				foreach (Unit unit in m_enemyLeaders)
				{
					m_enemyArmy.Add(unit);
				}
                
                // SortClass runs after the merge so heroes and leaders are included in the sorted
                // order that PrepareForBattle then walks.
                m_army.SortClass();
                m_enemyArmy.SortClass();
				numPlayerHeroes = m_playerHeroes.Count;
				numEnemyLeaders = m_enemyLeaders.Count;
				maxLeaders = Mathf.Max(numPlayerHeroes, numEnemyLeaders);

                //Start boss battle music for the appropriate area
                string currentRegionMusic = "Music/" + User.Instance.m_currentBattle.m_regionArea.ToString();
                currentRegionMusic += User.Instance.m_currentBattle.m_isGate ? "/Battle_Gate" : "/Battle";
                MusicManager.Instance.PlayMusic(currentRegionMusic);
				float horizOffset = 0.0f;
				
				if (numPlayerHeroes > 1)
				{
					// Integer division then negation: 3 heroes give -1, 2 give -1, and one or none
					// leave 0. The same offset is passed by reference through every player unit
					// and then every enemy, so each PrepareForBattle call sees any change made by
					// the one before.
					horizOffset = -(numPlayerHeroes / 2);
				}

				foreach (Unit unit in m_army)
				{
					unit.PrepareForBattle(ref horizOffset, isBoss);
				}

				foreach (Unit enemy in m_enemyArmy)
				{
					enemy.PrepareForBattle(ref horizOffset, isBoss);
				}

				string eventMessage = "Dialog/Battle/";

				// Play Enemy Cheer
				int length = m_enemyArmy.Count;
				// Both cheers play at the player holder; the enemy cheer always plays, the player
				// cheer only when there is no boss.
				if (length > MANY_ARMY_SIZE_PLAY_CHEER)
				{
					m_eventManager.AddEvent(new EventAudio
					(
						eventMessage + "Troll/ManyShoutOneShot",
                       	m_armyHolder1
					));
				}
				else if(length > MIN_ARMY_SIZE_PLAY_CHEER)
				{
					m_eventManager.AddEvent(new EventAudio
					(
						eventMessage + "Troll/FewShoutOneShot",
						m_armyHolder1
					));
				}

				// Play Human Cheer
				if (!isBoss)	// Hide player cheer if we're fighting a boss
				{
					length = m_army.Count;
					if (length > MANY_ARMY_SIZE_PLAY_CHEER)
					{
						m_eventManager.AddEvent(new EventAudio
						(
							eventMessage + "Human/ManyShoutOneShot",
							m_armyHolder1
						));
					}
					else if(length > MIN_ARMY_SIZE_PLAY_CHEER)
					{
						m_eventManager.AddEvent(new EventAudio
						(
							eventMessage + "Human/FewShoutOneShot",
							m_armyHolder1
						));
					}
				}
				
				// All leader health bars fade in over 0.2 seconds for the face-off.
				SetHeroHealthBarsVisible(true, 0.2f);
				break;
			}
			case eState.War:
			{
				TimeFragments();
                    // Announces the war with both army sizes, which now include heroes and
                    // leaders, and resets the unit total to that sum for the ambience check in
                    // UpdateState.
                    EventGameState newEvent = new EventGameState(EventGameState.eGameState.WarStart, m_army.Count, m_enemyArmy.Count);
				m_eventManager.AddEvent(newEvent.AsEvent);
				m_totalUnits = m_army.Count + m_enemyArmy.Count;
				m_eventManager.AddEvent(new EventAudio("Ambience/Battle", (AudioParams)null));
				break;
			}
			case eState.PostWar:
			{
                EventRoundResult postWarEvent = new EventRoundResult(BattleProgressionManager.CurrentBase, c_result);
				m_eventManager.AddEvent(postWarEvent.AsEvent);
				// Gold is one per full ten surviving player entries, heroes included: 27 gives 2.
				// The division is integer, so FloorToInt already receives a whole number.
				EventGoldAdd goldEvent = new EventGoldAdd(Mathf.FloorToInt(m_army.Count / UNITS_PER_COLUMN));
				m_eventManager.AddEvent(goldEvent.AsEvent);
				EventGameState stateEvent = new EventGameState(EventGameState.eGameState.WarPost, m_army.Count, m_enemyArmy.Count);
				m_eventManager.AddEvent(stateEvent.AsEvent);
				AudioParams ambienceParams = new AudioParams();
				ambienceParams.m_fadeOutTime = 0f;
				m_eventManager.AddEvent(new EventAudio("Ambience/Battle", EventAudio.AudioAction.Stop, ambienceParams));
				m_totalUnits = 0;

				SetHeroHealthBarsVisible(false, 0.2f);
				break;
			}
		}
	}

	void UpdateState()
	{
		//Handle updating truncate state
		switch(m_curState)
		{
		case eState.BuildingArmy:
		{
			
			break;
		}
		case eState.LeaderFaceOff:
		{
			bool skirmishCompleted = true;
			// The face-off ends only when every hero counted on entering LeaderFaceOff is Idle on
			// both sides. A hero that dies leaves the list; one added afterwards is not waited for.
			for(int i = 0; i < maxLeaders && skirmishCompleted; ++i)
			{
				// Taking the smaller count keeps the index inside m_playerHeroes after removals;
				// the enemy side is bounded by its captured count alone.
				if(i < Mathf.Min(numPlayerHeroes, m_playerHeroes.Count))
				{
					if (m_playerHeroes[i].m_curState != Unit.State.Idle) skirmishCompleted = false;
				}

				if(i < numEnemyLeaders)
				{
					if (m_enemyLeaders[i].m_curState != Unit.State.Idle) skirmishCompleted = false;
				}
			}

			if (skirmishCompleted)
			{
				ChangeState(eState.War);
			}
			//Wait to exit state until enough time has passed
			break;
		}
		case eState.War:
		{
			// While a post-war is pending, this branch only plays the blast-off sequence and then
			// returns, so the pruning below is skipped until PostWar begins.
			if (t_startPostWar != 0)
			{
				if (Time.time >= t_startPostWar)
				{
					//Handle progression to post war state
					t_startPostWar = 0;
					ChangeState(eState.PostWar);
				}
				else
				{
	                // Does our gravity blast off blocker still exist?
	               	if (m_gravityBlastOffUnit != null)
					{
		               	// It does.

		               	// Is it time to start transitioning it to the center of the battlefield?
	               		float secondsToStart = t_startPostWar - Time.time;
	                    // secondsToStart is the time left until PostWar. From 6 down to 4 seconds
	                    // left the unit falls: 6 gives percentComplete 1 and the high point, 5
	                    // gives 0.5 and halfway, and anything from 4 down to 3.9 gives 0 and the
	                    // low point, where the crater spawns once.
	                    if (secondsToStart >= 3.9f)
	                    {
	                        //It's time.

	               			// Update the unit's position.
	                		secondsToStart -= 4.0f;
	               			float percentComplete = Mathf.Clamp01(secondsToStart / 2.0f);
	               			Vector3 blastTargetLow = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2, Screen.height * 0.25f, Camera.main.nearClipPlane + 8.0f));
	               			// The high point is 20 screen heights up, so the unit starts far off
	               			// screen; both points sit at the screen's horizontal centre, 8 units
	               			// past the near clip plane.
	               			Vector3 blastTargetHigh = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2, Screen.height*20f, Camera.main.nearClipPlane + 8.0f));
	               			m_gravityBlastOffUnit.transform.position = Vector3.Lerp(blastTargetHigh, blastTargetLow, 1.0f - percentComplete);

	               			// Spawn the crater if we have just reached our destination.
	               			if (percentComplete == 0.0f && m_gravityUnitCrater == null)
			                {
			                    m_gravityUnitCrater = m_poolManager.Get("Effect_GravityCrater");
			                    if (m_gravityUnitCrater != null)
			                    {
			                        m_gravityUnitCrater.transform.position = new Vector3(blastTargetLow.x, blastTargetLow.y, blastTargetLow.z + 5.0f);
			                    }
			                }
	                	}
	                    else if (secondsToStart < 1.5f)
	                    {
	                        //Just force this unit to spawn the skull effect.
	                        m_gravityBlastOffUnit.GetComponentInChildren<AnimationManager>().SpawnSkullWithoutAnim();
	                        // With under 1.5 seconds left the skull effect is forced, the entity
	                        // is moved aside and the unit goes back to the pool; from 3.9 down to
	                        // 1.5 seconds none of this runs and the unit stays where it landed.
	                        m_gravityBlastOffUnit.m_entity.transform.position = new Vector3(-10.0f, 10.0f, 0.0f);
	                        //Continue war.
	                        m_poolManager.Return(m_gravityBlastOffUnit.gameObject);
	                        m_gravityBlastOffUnit = null;
	                    }
	                }
				}
				return;
			}
			else
			{
				int numPlayerCurrent = m_army.Count;
				int numEnemyCurrent = m_enemyArmy.Count;
				int totalArmy = numPlayerCurrent + numEnemyCurrent;
				// A side reaching zero ends the war: timers stop, the battle UI hides, and PostWar
				// is scheduled 6 seconds out for the blast-off sequence or after the configured
				// cheer time otherwise; the result is recorded and the winner cheers with
				// CheerFlip.
				if(numPlayerCurrent <= 0 || numEnemyCurrent <= 0)
				{
					CancelTimeFragments();
					m_eventManager.AddEvent(new Briteto.Event(eEvent.BattleUIHide));

					if (m_gravityBlastOffUnit)
					{
						//Prepare our blastoff unit to begin the victory sequence
						//  This bad boy should still be alive, we need to place him at the center of the battlefield.
						PrepareGravityBlastOffUnitForCheerSequence();
						t_startPostWar = Time.time + 6.0f;	//Hackish, we force this delay to produce desired results
					}
					else
					{
						t_startPostWar = Time.time + Settings.Instance.m_unitCheerTime;
					}
					GameLogger.SetVictorsArmySize(numPlayerCurrent <= 0 ? numEnemyCurrent : numPlayerCurrent);
					c_result = numPlayerCurrent <= 0 ? eResult.DefeatPlayer : eResult.VictoryPlayer;

                    //Play win or lose music
                    string winLoseMusic = numPlayerCurrent <= 0 ? "Music/BattleLost" : "Music/BattleWin";
                    MusicManager.Instance.PlayMusic(winLoseMusic);
					
					CheerArmy(numPlayerCurrent <= 0 ? UnitControl.AI : UnitControl.Player, true);
				}
				else if (m_gravityBlastOffUnit != null && (numPlayerCurrent == 1 || numEnemyCurrent == 1))
				{
					//End game if the two surviving units are the skelly and the blastoff unit.

					if (m_army[0] == m_gravityBlastOffUnit)
					{
						// When either side is down to one unit while the blast-off unit exists, it
						// is taken out of whichever list holds it first, letting that side reach
						// zero on the next frame; both lists are non-empty here, so index 0 is
						// valid.
						m_army.Remove(m_gravityBlastOffUnit);
					}
					else if (m_enemyArmy[0] == m_gravityBlastOffUnit)
					{
						m_enemyArmy.Remove(m_gravityBlastOffUnit);
					}
				}
				else if(totalArmy < m_totalUnits / 2)
				{
					// Stops the ambience once fewer than half of the war-start units remain, from
					// 80 at 39; zeroing the total makes the check false from then on, so the stop
					// is sent once.
					m_eventManager.AddEvent(new EventAudio("Ambience/Battle", EventAudio.AudioAction.Stop));
					m_totalUnits = 0;
				}
			}

			// Units that no longer exist are pruned only every third frame.
			if (Time.frameCount % 3 != 0)
			{
				return;
			}
			
			// Walking backwards keeps RemoveAt from skipping entries. A unit leaves the list only
			// when it no longer exists and can be returned; classes up to HeroUnitClassCount go
			// back to the pool, while bosses above it are only dropped from the list.
			for (int i = m_army.Count - 1; i >= 0; --i)
			{
				Unit unit = m_army[i];
				
				if (!unit.Exists())
				{
					if (unit.CanReturn())
                    {
                        if(unit.Class <= UnitClass.HeroUnitClassCount)
                        {
							m_poolManager.Return(unit.gameObject);
						}
					
						m_army.RemoveAt(i);
					}
				}
			}
			
			for (int i = m_enemyArmy.Count - 1; i >= 0; --i)
			{
				Unit unit = m_enemyArmy[i];
				
				if (!unit.Exists())
				{
					if (unit.CanReturn())
                    {
						if(unit.Class <= UnitClass.HeroUnitClassCount)
						{
							m_poolManager.Return(unit.gameObject);
						}
						
						m_enemyArmy.RemoveAt(i);
					}
				}
			}
			break;
		}
		case eState.PostWar:
		{
			break;
		}
		}
	}

	private void OnEnable()
	{
	}
	private void OnDisable()
	{
		// Disabling the manager hands every tracked object except corpses back to the pool and
		// empties the lists.
		ClearArmy();
	}
	private void OnDestroy()
	{
		Instance = null;
	}

	#endregion

	#region Taunts

	void UpdateTaunts()
	{
		// Taunts run only while the armies are being built.
		if(m_curState != eState.BuildingArmy)
			return;

		if(m_nextTaunt <= 0)
		{
			// The first call only schedules; later ones fire every 5 to 10 seconds.
			m_nextTaunt = Time.time + UnityEngine.Random.Range(5.0f, 10.0f);
		}
		else if(Time.time >= m_nextTaunt)
		{
			m_nextTaunt = Time.time + UnityEngine.Random.Range(5.0f, 10.0f);
			GameObject newChatBubble = m_poolManager.Get("ChatBubble");
			int tries = 0;
			if(newChatBubble != null)
			{
				ChatBubble chatBub = newChatBubble.GetComponent<ChatBubble>();
				chatBub.SetControl(m_nextTauntSide);
				bool isValid = false;

				// Prepare a list of potential units we can taunt.
				List<Unit> potentialTauntUnits = new List<Unit>();

				switch(m_nextTauntSide)
				{
				case UnitControl.Player:
				{
					// Player heroes are appended to the candidates because before the face-off
					// they are not yet in m_army.
					if (m_army.Count + m_playerHeroes.Count > 0)
					{
						// Add units to our potential list.
						potentialTauntUnits.AddRange(m_army);
						foreach (Unit hero in m_playerHeroes)
						{
							potentialTauntUnits.Add(hero);
						}

						// Find a unit that is not doing anything interesting.
						int pickedUnit = UnityEngine.Random.Range(0, potentialTauntUnits.Count);
						// Draws random candidates until one is idle, giving up after 100 rerolls,
						// in which case the bubble goes back to the pool instead of being placed.
						while (potentialTauntUnits[pickedUnit].m_curState != Unit.State.Idle
							   && tries < 100)
						{
							pickedUnit = UnityEngine.Random.Range(0, potentialTauntUnits.Count);
							tries++;
						}

						if (tries < 100)
						{
							// Found a unit to taunt.
							Transform child = potentialTauntUnits[pickedUnit].GetComponentInChildren<Skeleton>().m_chatPivot;
							newChatBubble.transform.parent = child;
							// The bubble is parented to the chat pivot, at its x and y with z
							// fixed at -30.
							newChatBubble.transform.position = new Vector3(child.position.x, child.position.y, -30.0f);
							isValid = true;
						}
						else
						{
							// Did not find a unit to taunt, return the chat bubble.
							newChatBubble.GetComponent<PoolObject>().Return();
						}
					}
					else
					{
						newChatBubble.GetComponent<PoolObject>().Return();
					}
					m_nextTauntSide = UnitControl.AI;
					break;
				}
				case UnitControl.AI:
				{
					// The AI side mirrors the player case with the enemy army and leaders, then
					// hands the next taunt back to the player.
					if (m_enemyArmy.Count + m_enemyLeaders.Count > 0)
					{
						// Add units to our potential list.
						potentialTauntUnits.AddRange(m_enemyArmy);
						foreach (Unit hero in m_enemyLeaders)
						{
							potentialTauntUnits.Add(hero);
						}

						// Find a unit that is not doing anything interesting.
						int pickedUnit = UnityEngine.Random.Range(0, potentialTauntUnits.Count);
						while (potentialTauntUnits[pickedUnit].m_curState != Unit.State.Idle
							   && tries < 100)
						{
							pickedUnit = UnityEngine.Random.Range(0, potentialTauntUnits.Count);
							tries++;
						}

						if (tries < 100)
						{
							// Found a unit to taunt.
							Transform child = potentialTauntUnits[pickedUnit].GetComponentInChildren<Skeleton>().m_chatPivot;
							newChatBubble.transform.parent = child;
							newChatBubble.transform.position = new Vector3(child.position.x, child.position.y, -30.0f);
							isValid = true;
						}
						else
						{
							// Did not find a unit to taunt, return the chat bubble.
							newChatBubble.GetComponent<PoolObject>().Return();
						}
					}
					else
					{
						newChatBubble.GetComponent<PoolObject>().Return();
					}

					m_nextTauntSide = UnitControl.Player;
					break;
				}
				}

				// Randomize is told whether a unit was found for the bubble.
				chatBub.Randomize(isValid);
			}
		}
	}
	#endregion

	#endregion
}

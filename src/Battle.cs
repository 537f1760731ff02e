/*
 * Holds one map node's battle setup and the player's progress on it, turns that progress into a
 * short digit string, and updates objective counters from gameplay events. Progress only moves up
 * through Locked, Unlocked and Complete. Unlock counts credits against m_reqUnlocks, and Complete
 * marks the node beaten; both persist through Save, which hands GetSave's "id,digits" record to
 * User. Load reads the digits back, never lowers m_progression, and gives each successor node an
 * unlock credit once this node is complete. OnGemBreak and ProcessObjectiveEvent change the
 * Objective entries in m_objectives in place, and timed objectives share m_startTime windows
 * measured with Time.time.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using Briteto;

[Serializable]
public class Battle {
	/// <summary>
	/// Written as the prefix of GetSave's record and used in the PlayerPrefs key that Load reads
	/// for gates.
	/// </summary>
	public int		m_id			= 0;
	public eRegion	m_regionArea;
	
	// The nodes unlocked by beating this node.
	public int[]	m_unlocks;
	/// <summary>
	/// Number of Unlock calls needed before a locked node opens. For example, with 2 the first call
	/// only raises m_unlocksGained to 1. When this is above 1, the gained count is also saved as a
	/// fifth character.
	/// </summary>
	public int		m_reqUnlocks	= 1;

	/// <summary>
	/// The enum values are ordered, so Load can compare with &gt; and only ever raise this state.
	/// </summary>
	public Flag		m_progression	= Flag.Locked;
	/// <summary>
	/// Counts every Unlock call, including calls made after the node is already open; Reset sets it
	/// back to 0.
	/// </summary>
	public int		m_unlocksGained = 0;
	
	// Has this node previously been playedLevel.
	public bool		m_lastPlayed	= false;
	/// <summary>
	/// Set by Unlock when the node goes from Locked to Unlocked; no method here clears it.
	/// </summary>
	public bool		m_newlyUnlocked = false;

	public bool		m_useTime		= true;
	public bool		m_useHoles		= false;
	public bool[]	m_holes			= new bool[64];
	
	public bool		m_directionChanger		= false;
	public BoardManager.FallDirection
					m_fallDirection			= BoardManager.FallDirection.South;
	public int		m_fragmentChance	= 50;
	
	public int		m_rewardGold	= 500;
	
	public UnitClass
					m_heroUnlock	= UnitClass.None;
	public UnitClass
					m_unitUnlock	= UnitClass.None;
	public Spell	m_spellUnlock	= Spell.None;
	
	public int		m_requiredHeroLevel = 0;
	public int		m_requiredStars = 0;
	
	public bool		m_isGate		= false;
	public int		m_gateSlots		= 1;
	/// <summary>
	/// Filled only by Load, and only for gate nodes.
	/// </summary>
	public bool		m_gateUnlocked  = false;
	public bool		m_isPrison		= false;
	
	public bool		m_tugOfWar		= false;
	
	/// <summary>
	/// The numeric value is saved as the single state digit, so these numbers must stay in step
	/// with Load and GetSaveRaw.
	/// </summary>
	public enum Flag : int {
		Locked		= 0,	//Is not unlocked and not available to play.
		Unlocked	= 1,	//Is unlocked and available to play.
		Complete	= 2,	//Is complete - beat and completed objectives.
	}
	
	[Serializable]
	public class HeroSI {
		public UnitClass m_class			= UnitClass.Swordman;
		public int		 m_level			= 1;
	}
	
	public HeroSI   m_hero					= new HeroSI();

	/// <summary>
	/// Load and GetSaveRaw use one character per entry and read the state at index 3, so the save
	/// layout assumes three objectives. Every loop here dereferences the entries without checking
	/// for null.
	/// </summary>
	public Objective[] m_objectives = new Objective[3];

	/// <summary>
	/// GetFavouredUnit sums class probabilities over every round in this array.
	/// </summary>
	public Round[]	m_rounds		= new Round[1];
	public int		m_startingRound = 3;
	
	/// <summary>
	/// Determines whether this instance is unlocked.
	/// </summary>
	public bool IsUnlocked() {
		return m_progression != Flag.Locked;
	}
	
	/// <summary>
	/// Determines whether this instance has been beat.
	/// </summary>
	public bool HasBeenBeat() {
		return m_progression == Flag.Complete;
	}
	
	/// <summary>
	/// Determines whether this instance has been completed all objectives.
	/// </summary>
	public bool IsComplete() {
		// Gives the same answer as HasBeenBeat; the objectives' m_complete flags are not checked.
		return HasBeenBeat();
	}
	
	/// <summary>
	/// Sets the flag to complete and saves the result.
	/// </summary>
	public void Complete() {
		// Saves at once. Successor nodes are not unlocked here; Load hands out those credits for
		// complete nodes.
		m_progression = Flag.Complete;
		Save();
		
	}
	
	public void Reset() {
		// Nothing is saved here, so the stored record stays as it was until the next Save.
		Debug.LogWarning("Reset called.");
		m_progression 	= Flag.Locked;
		m_unlocksGained = 0;
		// Clears both the completion flags and the counters of every objective, unlike
		// ResetObjectives.
		for (int i = 0; i < m_objectives.Length; i++) {
			m_objectives[i].m_complete = false;
			m_objectives[i].m_value = 0;
		}
	}
	
	/// <summary>
	/// Sets the flag to unlocked and saves the result.
	/// </summary>
	/// <param name="withSave">If set to <c>false</c> don't save the result.</param>
	public void Unlock(bool withSave = true, bool fireBattleUnlockedEvent = true) {
		bool full = false;
		
		// Each call adds one credit. For example, with m_reqUnlocks 3, calls one and two leave the
		// node Locked. Call three opens it, sets m_newlyUnlocked and may queue
		// EventBattleUnlocked. Call four only raises the count to 4.
		m_unlocksGained++;
		if (m_unlocksGained >= m_reqUnlocks) {
			full = true;
		}
		
		// The transition happens only from Locked, so the event and flag fire at most once while
		// the node stays open.
		if (full && m_progression == Flag.Locked) {
			if (fireBattleUnlockedEvent) {
				Briteto.EventManager.Instance.AddEvent(new EventBattleUnlocked(this).AsEvent);
			}
			m_progression	= Flag.Unlocked;
			m_newlyUnlocked	= true;
		}
		
		// With withSave true the record is saved even when the node did not change state.
		if (withSave) {
			Save();
		}
	}
	
	public void ResetObjectives() {
		// Completed objectives keep their counters. Unfinished ones restart from 0, and
		// m_startTime is left as it is.
		for(int i = 0; i < m_objectives.Length; i++) {
			if (!m_objectives[i].m_complete) {
				m_objectives[i].m_value = 0;
			}
		}
	}
	
	/// <summary>
	/// Loads the specified data.
	/// </summary>
	/// <param name="data">string containing the information that should be loaded into this Battle.</param>
	public void Load(string data) {
		// Null or empty input leaves every field untouched.
		if (string.IsNullOrEmpty(data)) {
			return;
		}
		
		// This cuts the string to the five characters of the layout (objectives, state, unlock
		// count) before they are read.
		if (data.Length > 5) {
			data = data.Remove(5);
		}
		// Needs at least four characters: indices 0 to 2 are objective flags and index 3 is the
		// state digit. For example, "10121" marks objectives one and three complete, sets the
		// state to Complete, and sets the unlock count to 1.
		for(int i = 0; i < m_objectives.Length; i++) {
			// Any character other than '1' clears the flag, so loading can also mark objectives
			// unfinished. Counters are not stored and are left unchanged.
			m_objectives[i].m_complete =  data[i] == '1' ? true : false;
		}
		// GetNumericValue turns a digit such as '2' into 2, which is then cast to Flag.
		Flag flag = (Flag)((int)System.Char.GetNumericValue(data[3]));
		// Keeps any higher state already reached in memory, for example a node opened by a
		// predecessor's Load earlier in the same pass.
		if (flag > m_progression) {
			m_progression = flag;
		}
		
		// When the node is complete and the map screen exists, each successor that is still locked
		// gets one credit, with no save and no event. If a successor's own Load runs later with
		// m_reqUnlocks above 1, its saved count replaces that credit.
		if (ScreenMap.Instance != null && m_progression == Flag.Complete) {			
			uiBattleButton node = null;
			for(int i = 0, max = m_unlocks.Length; i < max; i++) {
				node = ScreenMap.Instance.GetNode(m_unlocks[i]);
				// Skips ids for which GetNode gives nothing back, and nodes that are already
				// unlocked.
				if (node && !node.IsUnlocked) {
					node.m_battle.Unlock(false, false);  
				}
			}				
		}
		
		// The count is read from a single digit, so the layout holds 0 to 9. A four-character
		// string on a node that is already open counts as having every credit it needs.
		if (m_reqUnlocks > 1) {
			if (data.Length > 4) {
				m_unlocksGained = (int)char.GetNumericValue(data[4]);
			} else {
				if (IsUnlocked()) {
					m_unlocksGained = m_reqUnlocks;
				}
			}
		}
		
		if (m_isGate) {
			// Any stored value other than 0 means unlocked; a missing key gives 0.
			m_gateUnlocked = PlayerPrefs.GetInt("gateUnlocked_" + m_id, 0) == 0 ? false : true;
		}
		
	}
	
	/// <summary>
	/// Saves this Battle to the Database.
	/// </summary>
	public void Save() {
		// Sends only this node's record, under the map save type; Complete and Unlock call this.
		string save = GetSave();
		User.Instance.CommitSave(User.SaveType.Map, save);
	}
	
	/// <summary>
	/// Gets a string containg all the information in this Battle to be Saved as.
	/// </summary>
	/// <returns>The save raw.</returns>
	public string GetSaveRaw() {
		// Builds one '1' or '0' per objective, then the state digit, then m_unlocksGained only for
		// multi-credit nodes. For example, objectives true, false, false with state Unlocked and 1
		// of 2 credits gives "10011". With m_reqUnlocks 1 the same node gives "1001".
		string save = "";
		for (int i = 0; i < m_objectives.Length; i++) {
			save += m_objectives[i].m_complete ? "1" : "0";
		}
		save += "" + (int)m_progression;
		if (m_reqUnlocks > 1) {
			save += m_unlocksGained;
		}
		return save;
	}

	/// <summary>
	/// Same as GetSaveRaw but prefixed with the Battle ID and a comma.
	/// </summary>
	/// <returns>The save.</returns>
	public string GetSave() {
		// For example, id 12 gives "12,10011". Load takes only the part after the id.
		string save = m_id + "," + GetSaveRaw();
		return save;
	}
	
	/// <summary>
	/// Gets the class of unit this Battle favours the most.
	/// </summary>
	/// <returns>The favoured unit.</returns>
	public UnitClass GetFavouredUnit() {
		// For each class index below HeroUnitClassCount, adds up the positive probabilities every
		// round gives that class. It returns the class with the largest sum, or None if no class
		// has a positive sum.
		int len 			= m_rounds.Length;
		int favouredClass	= -1;
		float favoured		= 0;
		float total			= 0;
		for (int i = 0; i < (int)UnitClass.HeroUnitClassCount; i++) {
			total = 0;
			for (int k = 0; k < len; k++) {
				Round r = m_rounds[k];
				float prob = r.GetClass((UnitClass)i).m_probability;
				// Zero and negative probabilities are skipped, so they cannot lower a class's
				// total.
				if (prob > 0) {
					total += prob;
				}
			}
			if (total > 0) {
				// The first class with a positive sum is taken, and only a strictly larger sum
				// replaces it, so ties keep the lower index. For example, sums of 0.5 for class 0
				// and 0.5 for class 1 return class 0.
				if (favouredClass == -1) {
					favouredClass = i;
					favoured = total;
				} else if (total > favoured) {
					favouredClass = i;
					favoured = total;
				}
			}
		}
		return (UnitClass)((favouredClass >= 0) ? favouredClass : (int)UnitClass.None);
	}
	
	#region Event_Listeners
	public void OnGemBreak(GemType type, GemSubType sType) {
		// Adds one to every unfinished BreakGem objective whose object matches the broken gem.
		// This method only changes counters; m_complete is never set here.
		foreach(Objective obj in m_objectives) {
			if (obj.m_complete) {
				continue;
			}
			// An m_startTime of 0 means no window has started, so the gem counts without a time
			// limit. ProcessObjectiveEvent starts the window on BoardStart when m_time is not 0.
			if (obj.m_action == Objective.Action.BreakGem) {
				// A timed objective that has run out skips this gem; later objectives still count it.
				if (obj.m_startTime != 0 && Time.time - obj.m_startTime >= obj.m_time) {
					continue;
				}
				switch(obj.m_object) {
				case Objective.Objects.All:
					obj.m_value++;
					break;
				case Objective.Objects.Gem_Green:
					if (type == GemType.Green) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Red:
					if (type == GemType.Red) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Purple:
					if (type == GemType.Purple) { obj.m_value++; }	
					break;
				case Objective.Objects.Gem_Blue:
					if (type == GemType.Blue) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Orange:
					if (type == GemType.Orange) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Yellow:
					if (type == GemType.Yellow) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Frozen:
					if (type == GemType.Frozen) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Goo:
					if (type == GemType.Goo) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Rainbow:
					if (type == GemType.Rainbow) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Time:
					if (type == GemType.Time) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Rock:
					// The rock object matches gems whose type is Destructible.
					if (type == GemType.Destructible) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Buff:
					// The buff, coin, medallion and bomb objects test only the subtype and ignore
					// the colour type.
					if (sType == GemSubType.AttackBuff) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Coin:
					if (sType == GemSubType.Money) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Medallion:
					if (sType == GemSubType.Medallion) { obj.m_value++; }
					break;
				case Objective.Objects.Gem_Bomb:
					if (sType == GemSubType.Bomb) { obj.m_value++; }
					break;
				default:
					// Objects that do not fit this action only log a warning and count nothing.
					TDebug.LogWarning("Pop action not intended for use with " + obj.m_object + ".");
					break;
				}
			}
		}
	}
	
	public void ProcessObjectiveEvent(Briteto.Event in_evnt) {
		// Sends the event to every unfinished objective according to its action. Most actions work
		// the same way: when m_time is not 0, a GameState event starts the window (WarStart or
		// BoardStart, depending on the action), and later events that arrive once m_time has
		// passed are skipped. Each continue moves on to the next objective.
		foreach(Objective obj in m_objectives) {
			if (obj.m_complete) {
				continue;	
			}
			// Read again for each objective. Spawn objectives in percentage mode and Survive
			// objectives take their values from it.
			UnitBreakdown unitbreakdown = ArmyManager.Instance.m_playerOverview;
			switch (obj.m_action) {
				case Objective.Action.ChainKill:
					if (in_evnt.m_type == eEvent.UnitDied) {
						EventUnitDied e = (EventUnitDied)in_evnt;
						// A player death, or any death once m_time has passed since the chain's
						// first kill, resets an unfinished chain to zero.
						if (e.m_control == UnitControl.Player || Time.time - obj.m_startTime > obj.m_time) {
							// A chain that has already reached m_aim is never reset, so it keeps
							// its count.
							if (obj.m_value < obj.m_aim) {
								obj.m_value = 0;
								obj.m_startTime = 0;
							}
						}
						
						// Hero objectives count only hero deaths, and other objectives count only
						// non-hero deaths.
						bool needHero = obj.m_objectType == Objective.ObjectType.Hero ? true : false;
						if (e.m_isHero != needHero) {
							continue;
						}
						int previousValue = obj.m_value;
						switch(obj.m_object) {
						case Objective.Objects.Class_Archer:
							if (e.m_class == UnitClass.Archer) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Swordman:
							if (e.m_class == UnitClass.Swordman) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Heavy:
							if (e.m_class == UnitClass.Heavy) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Infantry:
							if (e.m_class == UnitClass.Infantry) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Lancer:
							if (e.m_class == UnitClass.Lancer) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Thrower:
							if (e.m_class == UnitClass.Thrower) { obj.m_value++; }
							break;
						case Objective.Objects.All:
							obj.m_value++;
							break;
						default:
							TDebug.LogWarning("Kill action not intended for use with " + obj.m_object + ".");
							break;
						}
						// The first kill that raises the count opens the chain window. For
						// example, with m_time 5: kills at 10 and 12 give a count of 2 with a
						// start of 10. A kill at 16 is past the window, so the count resets and
						// this kill makes it 1 with a new start of 16.
						if (obj.m_value != previousValue && obj.m_startTime == 0) {
							obj.m_startTime = Time.time;
						}
					}
					break;
				case Objective.Action.Kill:
					// Kill counts only non-player deaths that match the hero flag and the class.
					// Its window starts at WarStart.
					if (obj.m_time != 0 && in_evnt.m_type == eEvent.GameState) {
						EventGameState e = (EventGameState)in_evnt;
						if (e.m_state == EventGameState.eGameState.WarStart) {
							obj.m_startTime = Time.time;
						}
					} else if (in_evnt.m_type == eEvent.UnitDied) {
						// Also reached when m_time is 0; in that case m_startTime stays 0 and
						// every death is checked.
						if (obj.m_startTime != 0 && Time.time - obj.m_startTime >= obj.m_time) {
							continue;
						}
						EventUnitDied e = (EventUnitDied)in_evnt;
						bool needHero = obj.m_objectType == Objective.ObjectType.Hero ? true : false;
						if (e.m_isHero != needHero || e.m_control == UnitControl.Player) {
							continue;
						}
						switch(obj.m_object) {
						case Objective.Objects.Class_Archer:
							if (e.m_class == UnitClass.Archer) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Swordman:
							if (e.m_class == UnitClass.Swordman) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Heavy:
							if (e.m_class == UnitClass.Heavy) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Infantry:
							if (e.m_class == UnitClass.Infantry) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Lancer:
							if (e.m_class == UnitClass.Lancer) { obj.m_value++; }
							break;
						case Objective.Objects.Class_Thrower:
							if (e.m_class == UnitClass.Thrower) { obj.m_value++; }
							break;
						case Objective.Objects.All:
							obj.m_value++;
							break;
						default:
							TDebug.LogWarning("Kill action not intended for use with " + obj.m_object + ".");
							break;
						}
					}
					break;
				// Only opens the window here. OnGemBreak does the counting for BreakGem
				// objectives.
				case Objective.Action.BreakGem:
					if (obj.m_time != 0 && in_evnt.m_type == eEvent.GameState) {
						EventGameState e = (EventGameState)in_evnt;
						if (e.m_state == EventGameState.eGameState.BoardStart) {
							obj.m_startTime = Time.time;
						}
					}
					break;
				case Objective.Action.Combo4:
					if (obj.m_time != 0 && in_evnt.m_type == eEvent.GameState) {
						EventGameState e = (EventGameState)in_evnt;
						if (e.m_state == EventGameState.eGameState.BoardStart) {
							obj.m_startTime = Time.time;
						}
					}
					else if (in_evnt.m_type == eEvent.GemCombo) {
						if (obj.m_startTime != 0 && Time.time - obj.m_startTime >= obj.m_time) {
							continue;
						}
						EventGemCombo e = (EventGemCombo)in_evnt;
						// Any player combo of four or more counts, so a five-gem combo raises both
						// Combo4 and Combo5 objectives.
						if (!e.m_isPlayer || e.m_combo < 4) {
							continue;
						}
						switch(obj.m_object) {
						case Objective.Objects.Gem_Green:
							if (e.m_gemType == GemType.Green) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Red:
							if (e.m_gemType == GemType.Red) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Purple:
							if (e.m_gemType == GemType.Purple) { obj.m_value++; }	
							break;
						case Objective.Objects.Gem_Blue:
							if (e.m_gemType == GemType.Blue) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Orange:
							if (e.m_gemType == GemType.Orange) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Yellow:
							if (e.m_gemType == GemType.Yellow) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Frozen:
							if (e.m_gemType == GemType.Frozen) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Goo:
							if (e.m_gemType == GemType.Goo) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Rainbow:
							if (e.m_gemType == GemType.Rainbow) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Time:
							if (e.m_gemType == GemType.Time) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Rock:
							if (e.m_gemType == GemType.Destructible) { obj.m_value++; }
							break;
						case Objective.Objects.All:
							obj.m_value++;
							break;
						default:
							TDebug.LogWarning("Combo4 action not intended for use with " + obj.m_object + ".");
							break;
						}
					}
					break;
				case Objective.Action.Combo5:
					if (obj.m_time != 0 && in_evnt.m_type == eEvent.GameState) {
						EventGameState e = (EventGameState)in_evnt;
						if (e.m_state == EventGameState.eGameState.BoardStart) {
							obj.m_startTime = Time.time;
						}
					}
					else if (in_evnt.m_type == eEvent.GemCombo) {
						if (obj.m_startTime != 0 && Time.time - obj.m_startTime >= obj.m_time) {
							continue;
						}
						EventGemCombo e = (EventGemCombo)in_evnt;
						if (!e.m_isPlayer || e.m_combo < 5) {
							continue;
						}
						switch(obj.m_object) {
						case Objective.Objects.Gem_Green:
							if (e.m_gemType == GemType.Green) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Red:
							if (e.m_gemType == GemType.Red) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Purple:
							if (e.m_gemType == GemType.Purple) { obj.m_value++; }	
							break;
						case Objective.Objects.Gem_Blue:
							if (e.m_gemType == GemType.Blue) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Orange:
							if (e.m_gemType == GemType.Orange) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Yellow:
							if (e.m_gemType == GemType.Yellow) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Frozen:
							if (e.m_gemType == GemType.Frozen) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Goo:
							if (e.m_gemType == GemType.Goo) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Rainbow:
							if (e.m_gemType == GemType.Rainbow) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Time:
							if (e.m_gemType == GemType.Time) { obj.m_value++; }
							break;
						case Objective.Objects.Gem_Rock:
							if (e.m_gemType == GemType.Destructible) { obj.m_value++; }
							break;
						case Objective.Objects.All:
							obj.m_value++;
							break;
						default:
							TDebug.LogWarning("Combo5 action not intended for use with " + obj.m_object + ".");
							break;
						}
					}
					break;
				case Objective.Action.Spawn:
					if (obj.m_time != 0 && in_evnt.m_type == eEvent.GameState) {
						EventGameState e = (EventGameState)in_evnt;
						if (e.m_state == EventGameState.eGameState.BoardStart) {
							obj.m_startTime = Time.time;
						}
					} else if (in_evnt.m_type == eEvent.UnitSpawned) {
						if (obj.m_startTime != 0 && Time.time - obj.m_startTime >= obj.m_time) {
							continue;
						}
						EventUnitSpawned e = (EventUnitSpawned)in_evnt;
						bool needHero = obj.m_objectType == Objective.ObjectType.Hero ? true : false;
						if (e.m_isHero != needHero) {
							continue;
						}
						// In Number mode, each player spawn of the class adds one, and for All
						// every player spawn adds one.
						if (obj.m_aimType == Objective.ValueType.Number) {
							switch(obj.m_object) {
								case Objective.Objects.Class_Archer:
									if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Archer) { obj.m_value++; }
									break;
								case Objective.Objects.Class_Swordman:
									if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Swordman) { obj.m_value++; }
									break;
								case Objective.Objects.Class_Heavy:
									if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Heavy) { obj.m_value++; }
									break;
								case Objective.Objects.Class_Infantry:
									if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Infantry) { obj.m_value++; }
									break;
								case Objective.Objects.Class_Lancer:
									if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Lancer) { obj.m_value++; }
									break;
								case Objective.Objects.Class_Thrower:
									if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Thrower) { obj.m_value++; }
									break;
								case Objective.Objects.All:
									if (e.m_control == UnitControl.Player) {
										obj.m_value++;
									}
									break;
								default:
									TDebug.LogWarning("Spawn action not intended for use with " + obj.m_object + ".");
									break;
							}
						} else {
							// In the other aim type, the value is set to the class share of the
							// player's army: (_s + _d) / Total() × 100, rounded. For example,
							// archer_s 3, archer_d 1 and Total() 16 give 25. The value changes
							// only when a player unit of that class spawns; All sets it to 100.
							switch(obj.m_object) {
							case Objective.Objects.Class_Archer:
								if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Archer) {
									obj.m_value = Mathf.RoundToInt((System.Convert.ToSingle(unitbreakdown.archer_s) + System.Convert.ToSingle(unitbreakdown.archer_d)) / unitbreakdown.Total() * 100 );
								}
								break;
							case Objective.Objects.Class_Swordman:
								if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Swordman) {
									obj.m_value = Mathf.RoundToInt((System.Convert.ToSingle(unitbreakdown.swordman_s) + System.Convert.ToSingle(unitbreakdown.swordman_d)) / unitbreakdown.Total() * 100 );
								}
								break;
							case Objective.Objects.Class_Heavy:
								if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Heavy) {
									obj.m_value = Mathf.RoundToInt((System.Convert.ToSingle(unitbreakdown.heavy_s) + System.Convert.ToSingle(unitbreakdown.heavy_d)) / unitbreakdown.Total() * 100 );
								}
								break;
							case Objective.Objects.Class_Infantry:
								if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Infantry) {
									obj.m_value = Mathf.RoundToInt((System.Convert.ToSingle(unitbreakdown.infantry_s) + System.Convert.ToSingle(unitbreakdown.infantry_d)) / unitbreakdown.Total() * 100 );
								}
								break;
							case Objective.Objects.Class_Lancer:
								if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Lancer) {
									obj.m_value = Mathf.RoundToInt((System.Convert.ToSingle(unitbreakdown.lancer_s) + System.Convert.ToSingle(unitbreakdown.lancer_d)) / unitbreakdown.Total() * 100 );
								}
								break;
							case Objective.Objects.Class_Thrower:
								if (e.m_control == UnitControl.Player && e.m_class == UnitClass.Thrower) {
									obj.m_value = Mathf.RoundToInt((System.Convert.ToSingle(unitbreakdown.thrower_s) + System.Convert.ToSingle(unitbreakdown.thrower_d)) / unitbreakdown.Total() * 100 );
								}
								break;
							case Objective.Objects.All:
								if (e.m_control == UnitControl.Player) {
									obj.m_value = 100;
								}
								break;
							default:
								TDebug.LogWarning("Spawn action not intended for use with " + obj.m_object + ".");
								break;
							}
						}
					}
					break;
				case Objective.Action.Survive:
					if (obj.m_time != 0 && in_evnt.m_type == eEvent.GameState) {
						EventGameState e = (EventGameState)in_evnt;
						if (e.m_state == EventGameState.eGameState.WarStart) {
							obj.m_startTime = Time.time;
						}
					} else if (in_evnt.m_type == eEvent.RoundResult) {
						if (obj.m_startTime != 0 && Time.time - obj.m_startTime >= obj.m_time) {
							continue;
						}
						// On each RoundResult, Number mode copies the class's _s field, or
						// Survivers() for All. Each round overwrites the value rather than adding
						// to it.
						if (obj.m_aimType == Objective.ValueType.Number) {
							switch(obj.m_object) {
							case Objective.Objects.Class_Archer:
								obj.m_value = unitbreakdown.archer_s;
								break;
							case Objective.Objects.Class_Swordman:
								obj.m_value = unitbreakdown.swordman_s;
								break;
							case Objective.Objects.Class_Heavy:
								obj.m_value = unitbreakdown.heavy_s;
								break;
							case Objective.Objects.Class_Infantry:
								obj.m_value = unitbreakdown.infantry_s;
								break;
							case Objective.Objects.Class_Lancer:
								obj.m_value = unitbreakdown.lancer_s;
								break;
							case Objective.Objects.Class_Thrower:
								obj.m_value = unitbreakdown.thrower_s;
								break;
							case Objective.Objects.All:
								obj.m_value = unitbreakdown.Survivers();
								break;
							default:
								TDebug.LogWarning("Survive action not intended for use with " + obj.m_object + ".");
								break;
							}
						} else {
							// For example, heavy_s 3 and heavy_d 1 give 3 / 4 × 100 = 75. All
							// divides Survivers() by Total().
							switch(obj.m_object) {
							case Objective.Objects.Class_Archer:
								obj.m_value = Mathf.RoundToInt(System.Convert.ToSingle(unitbreakdown.archer_s) / (System.Convert.ToSingle(unitbreakdown.archer_s) + System.Convert.ToSingle(unitbreakdown.archer_d)) * 100 );
								break;
							case Objective.Objects.Class_Swordman:
								obj.m_value = Mathf.RoundToInt(System.Convert.ToSingle(unitbreakdown.swordman_s) / (System.Convert.ToSingle(unitbreakdown.swordman_s) + System.Convert.ToSingle(unitbreakdown.swordman_d)) * 100 );
								break;
							case Objective.Objects.Class_Heavy:
								obj.m_value = Mathf.RoundToInt(System.Convert.ToSingle(unitbreakdown.heavy_s) / (System.Convert.ToSingle(unitbreakdown.heavy_s) + System.Convert.ToSingle(unitbreakdown.heavy_d)) * 100 );
								break;
							case Objective.Objects.Class_Infantry:
								obj.m_value = Mathf.RoundToInt(System.Convert.ToSingle(unitbreakdown.infantry_s) / (System.Convert.ToSingle(unitbreakdown.infantry_s) + System.Convert.ToSingle(unitbreakdown.infantry_d)) * 100 );
								break;
							case Objective.Objects.Class_Lancer:
								obj.m_value = Mathf.RoundToInt(System.Convert.ToSingle(unitbreakdown.lancer_s) / (System.Convert.ToSingle(unitbreakdown.lancer_s) + System.Convert.ToSingle(unitbreakdown.lancer_d)) * 100 );
								break;
							case Objective.Objects.Class_Thrower:
								obj.m_value = Mathf.RoundToInt(System.Convert.ToSingle(unitbreakdown.thrower_s) / (System.Convert.ToSingle(unitbreakdown.thrower_s) + System.Convert.ToSingle(unitbreakdown.thrower_d)) * 100 );
								break;
							case Objective.Objects.All:
								obj.m_value = Mathf.RoundToInt(System.Convert.ToSingle(unitbreakdown.Survivers()) / System.Convert.ToSingle(unitbreakdown.Total()) * 100 );
								break;
							default:
								TDebug.LogWarning("Survive action not intended for use with " + obj.m_object + ".");
								break;
							}
						}
					}
					break;
				case Objective.Action.Goldrush:
					// No window is used here. Each GoldRush event overwrites the value with the
					// whole seconds left, so 12.7 gives 12 and the last event wins.
					if (in_evnt.m_type == eEvent.GoldRush) {
						EventGoldRush e = (EventGoldRush)in_evnt;
						obj.m_value = Mathf.FloorToInt(e.m_remainingTime);
					}				
					break;
				case Objective.Action.UseSpell:
					if (obj.m_time != 0 && in_evnt.m_type == eEvent.GameState) {
						EventGameState e = (EventGameState)in_evnt;
						if (e.m_state == EventGameState.eGameState.WarStart) {
							obj.m_startTime = Time.time;
						}
					}
					else if (in_evnt.m_type == eEvent.SpellCast) {
						// The UseSpell window opens at WarStart; an m_startTime of 0 lets every
						// cast count.
						if (obj.m_startTime != 0 && Time.time - obj.m_startTime >= obj.m_time) {
							continue;
						}
						EventSpellCast e = (EventSpellCast)in_evnt;
						// Only the spell is matched; All counts every cast.
						switch(obj.m_object) {
						case Objective.Objects.Spell_Blackhole:
							if (e.m_spell == Spell.BlackHole) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Chainlightning:
							if (e.m_spell == Spell.ChainLightning) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Fire:
							if (e.m_spell == Spell.Fire) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Firerain:
							if (e.m_spell == Spell.FireRain) { obj.m_value++; }	
							break;
						case Objective.Objects.Spell_Freeze:
							if (e.m_spell == Spell.Freeze) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Gravity:
							if (e.m_spell == Spell.Gravity) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Lightning:
							if (e.m_spell == Spell.Lightning) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Meteor:
							if (e.m_spell == Spell.Meteor) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Whirlwind:
							if (e.m_spell == Spell.Whirlwind) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Skeletons:
							if (e.m_spell == Spell.SummonSkeletons) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Winds:
							if (e.m_spell == Spell.GaleForceWinds) { obj.m_value++; }
							break;
						case Objective.Objects.Spell_Snowball:
							if (e.m_spell == Spell.Snowball) { obj.m_value++; }
							break;
						case Objective.Objects.All:
								obj.m_value++;
							break;
						default:
							TDebug.LogWarning("UseSpell action not intended for use with " + obj.m_object + ".");
							break;
						}
					}
					break;
			}
		}
	}
	#endregion
}

/*
 * Defines collectible fragments and the combat effects they carry. `Fragment` holds a fragment's
 * identity, colour, cost and locked or new state, and turns lower-cased text into its enums
 * (`Condition`, `Attribute`, `UnitControl`, `UnitClass`, `GemType`). `CombatEffect` stores one
 * parsed effect: a trigger condition, an attribute with its parsed amount, and caster, responder
 * and receiver filters. `InterpretData` turns amount strings such as "25%", "5s", "3r" or "50"
 * into a type and numbers. `DoAttribute` then picks target units, filters them through
 * `UnitCheck`, `CanReciever` and `InZone`, and applies or queues the attribute on each unit that
 * passes.
 */
using UnityEngine;
using System.Globalization;

[System.Serializable]
public class Fragment
{
	public enum Type
	{
		None,
		Combat,
		Gem,
		Spell
	}
	
	public enum Condition
	{
		None,
		Passive,
		Match,
		OnCast,
		OnDeath,
		OnDone,
		OnHealth,
		OnHit,
		OnHurt,
		OnKill,
		Replace,
		Time,
		TimeRep
	}
	
	public enum Attribute
	{
		None,
		Speed,
		Strength,
		Range,
		Health,
		AttackSpeed,
		Regenerate,
		Spawn,
		Knockback,
		Transform,
		Rage,
		DropGold,
		Mana,
		Start,
		Clear,
		Replace,
		Area,
		Fear,
		Damage,
		Duration,
		Explosion,
		Amount,
		Burn,
		Zap,
		Freeze,
		Cooldown,
		Manacost,
		Retreat,
		Resistence
	}
	
	/// <summary>
	/// Not read or written anywhere in this file.
	/// </summary>
	public int equips = 0;
	protected bool loaded = false;
	/// <summary>
	/// Backing field for `Locked`. Fragments start locked.
	/// </summary>
	bool locked = true;
	
	/// <summary>
	/// Cleared, and the saved new-fragment count decremented, when `Locked` is set to true while
	/// this is set.
	/// </summary>
	public bool isNew = false;
	
	public int id = -1; // item id
	public int requiredID = -1; // fragment that unlocks this fragment
	public int cost = 0;
	public string name = "unasigned fragment";
	public string description = "nothing";
	/// <summary>
	/// Appended to the player id to form this fragment's `PlayerPrefs` key in the `Locked` setter.
	/// </summary>
	public string longID = "0000";
	
	public Type type = Type.None;
	
	/// <summary>
	/// `GemType.Count` is the default, and `LoadColor` maps "silly" and any unknown name to it, so
	/// it serves as the uncoloured value.
	/// </summary>
	public GemType color = GemType.Count;
	
	
	public bool Locked {
		get {
			return locked;
		}
		// Setting true on a fragment that is already unlocked logs a warning but still goes
		// through. Assigning the same value again does nothing beyond the new-flag cleanup below.
		set {
			// this should never happen
			if(value && !locked) {
				Debug.LogWarning("Right fucking here.");
			}
			
			locked = value;
			
			// Runs only while the fragment is both locked and new. It clears the flag, writes 0
			// under the key "<playerId><longID>", and lowers "<playerId>newFrags" by one without
			// going below zero (a stored 0 stays 0). Because `isNew` becomes false, a second call
			// cannot decrement the count again.
			if(locked && isNew) {
				isNew = false;
				int playerID = User.Instance.m_playerId;
				PlayerPrefs.SetInt(playerID + longID, 0);
				PlayerPrefs.SetInt(playerID + "newFrags", Mathf.Max(PlayerPrefs.GetInt(playerID + "newFrags", 0) - 1, 0));
			}
		}
	}
	
	/// <summary>
	/// Returns the icon sprite name for a gem colour. `Destructible` and `Count` share the black
	/// icon, `Rainbow` uses the white icon, and any other value falls back to red.
	/// </summary>
	public static string FragmentGraphic(GemType colour)
	{
		switch(colour)
		{
			case GemType.Red: return "Icon_Fragment_Red";
			case GemType.Green: return "Icon_Fragment_Green";
			case GemType.Blue: return "Icon_Fragment_Blue";
			case GemType.Orange: return "Icon_Fragment_Orange";
			case GemType.Yellow: return "Icon_Fragment_Yellow";
			case GemType.Purple: return "Icon_Fragment_Purple";
			case GemType.Rainbow: return "Icon_Fragment_White";
			case GemType.Destructible: return "Icon_Fragment_Black";
			case GemType.Count: return "Icon_Fragment_Black";
			default: return "Icon_Fragment_Red";
		}
	}
	/// <summary>
	/// Only `Green` and `Orange` use the second backdrop. Every other colour, including unknown
	/// values, gets the first.
	/// </summary>
	public static string FragmentBackGraphic(GemType colour)
	{
		switch(colour)
		{
			case GemType.Red:
			case GemType.Blue:
			case GemType.Yellow: return "Icon_Fragment_Backdrop01";
			case GemType.Green:
			case GemType.Orange: return "Icon_Fragment_Backdrop02";
			case GemType.Purple: return "Icon_Fragment_Backdrop01";
			case GemType.Rainbow: return "Icon_Fragment_Backdrop01";
			case GemType.Destructible: return "Icon_Fragment_Backdrop01";
			case GemType.Count: return "Icon_Fragment_Backdrop01";
			default: return "Icon_Fragment_Backdrop01";
		}
	}
	/// <summary>
	/// Maps `color` to a fixed index 0 to 8. Any value not listed returns 0, so it cannot be told
	/// apart from `Red`. `Count` is 7 and `Destructible` is 8.
	/// </summary>
	public int ColourID()
	{
		switch(color)
		{
			case GemType.Red: return 0;
			case GemType.Green: return 1;
			case GemType.Blue: return 2;
			case GemType.Yellow: return 3;
			case GemType.Orange: return 4;
			case GemType.Purple: return 5;
			case GemType.Rainbow: return 6;
			case GemType.Count: return 7;
			case GemType.Destructible: return 8;
			default: return 0;
		}
	}
	
	/// <summary>
	/// Matches without regard to case, for example "Black" gives `Destructible`. `data` must not be
	/// null, since `ToLower` is called on it.
	/// </summary>
	protected void LoadColor (string data)
	{
		switch(data.ToLower())
		{
			case "red": color = GemType.Red; break;
			case "green": color = GemType.Green; break;
			case "blue": color = GemType.Blue; break;
			case "yellow": color = GemType.Yellow; break;
			case "orange": color = GemType.Orange; break;
			case "purple": color = GemType.Purple; break;
			case "rainbow": color = GemType.Rainbow; break;
			case "black": color = GemType.Destructible; break;
			case "silly": color = GemType.Count; break;
			default: color = GemType.Count; break;
		}
	}
	
	/// <summary>
	/// Matching is case-insensitive and needs the exact spacing shown, so "On Hit" works and
	/// "onhit" gives `None`. "timerep" is written without a space.
	/// </summary>
	protected Condition GetCondition(string data) {
		Condition c = Condition.None;
		switch (data.ToLower ()) {
		case "passive": c = Condition.Passive; break;
		case "match": c = Condition.Match; break;
		case "on cast": c = Condition.OnCast; break;
		case "on death": c = Condition.OnDeath; break;
		case "on done": c = Condition.OnDone; break;
		case "on health": c = Condition.OnHealth; break;
		case "on hit": c = Condition.OnHit; break;
		case "on hurt": c = Condition.OnHurt; break;
		case "on kill": c = Condition.OnKill; break;
		case "replace": c = Condition.Replace; break;
		case "time": c = Condition.Time; break;
		case "timerep": c = Condition.TimeRep; break;
		default: c = Condition.None; break;
		}
		return c;
	}
	
	/// <summary>
	/// Each known name maps to the attribute of the same name, case-insensitively. The spelling
	/// "resistence" must match exactly, and anything unrecognised gives `Attribute.None`.
	/// </summary>
	protected Attribute GetAttribute(string data) {
		Attribute a = Attribute.None;
		switch (data.ToLower ()) {
		case "speed": a = Attribute.Speed; break;
		case "strength": 
			a = Attribute.Strength; break;
		case "range": a = Attribute.Range; break;
		case "health": a = Attribute.Health; break;
		case "attackspeed": a = Attribute.AttackSpeed; break;
		case "regenerate": a = Attribute.Regenerate; break;
		case "spawn": a = Attribute.Spawn; break;
		case "knockback": a = Attribute.Knockback; break;
		case "transform": a = Attribute.Transform; break;
		case "rage": a = Attribute.Rage; break;
		case "dropgold": a = Attribute.DropGold; break;
		case "mana": a = Attribute.Mana; break;
		case "start": a = Attribute.Start; break;
		case "clear": a = Attribute.Clear; break;
		case "replace": a = Attribute.Replace; break;
		case "area": a = Attribute.Area; break;
		case "fear": a = Attribute.Fear; break;
		case "damage": a = Attribute.Damage; break;
		case "duration": a = Attribute.Duration; break;
		case "explosion": a = Attribute.Explosion; break;
		case "amount": a = Attribute.Amount; break;
		case "burn": a = Attribute.Burn; break;
		case "zap": a = Attribute.Zap; break;
		case "freeze": a = Attribute.Freeze; break;
		case "cooldown": a = Attribute.Cooldown; break;
		case "manacost": a = Attribute.Manacost; break;
		case "retreat": a = Attribute.Retreat; break;
		case "resistence": a = Attribute.Resistence; break;
		default: a = Attribute.None; break;
		}
		return a;
	}
	
	/// <summary>
	/// "good" selects the player's side, "bad" the AI side and "all" both. Anything else gives
	/// `None`, which the `Can*` filters treat as matching any team.
	/// </summary>
	protected UnitControl GetControl(string data) {
		UnitControl control = UnitControl.None;
		switch (data.ToLower ()) {
		case "good": control = UnitControl.Player; break;
		case "bad": control = UnitControl.AI; break;
		case "all": control = UnitControl.All; break;
		default: control = UnitControl.None; break;
		}
		return control;
	}
	
	/// <summary>
	/// `isHero` is true only for "hero", which also sets the class to `All`, so a hero filter
	/// accepts any class. "caster" and "responder" map to `BossSpikyBeast` and `BossWarlord`.
	/// `DoAttribute` and `CanReciever` read those two values as "the casting unit" and "the
	/// responding unit".
	/// </summary>
	protected UnitClass GetClass(string data, out bool isHero, UnitClass caster = UnitClass.None, UnitClass responder = UnitClass.None) {
		UnitClass unitClass = UnitClass.None;
		isHero = false;
		switch (data.ToLower ()) {
		case "swordsman": unitClass = UnitClass.Swordman; break;
		case "archer": unitClass = UnitClass.Archer; break;
		case "heavy": unitClass = UnitClass.Heavy; break;
		case "infantry": unitClass = UnitClass.Infantry; break;
		case "lancer": unitClass = UnitClass.Lancer; break;
		case "thrower": unitClass = UnitClass.Thrower; break;
		case "skeleton": unitClass = UnitClass.HeroUnitClassCount; break;
		case "hero": unitClass = UnitClass.All; isHero = true; break;
		case "all": unitClass = UnitClass.All; break;
		case "caster": unitClass = UnitClass.BossSpikyBeast; break;
		case "responder": unitClass = UnitClass.BossWarlord; break;
		default: unitClass = UnitClass.None; break;
		}
		return unitClass;
	}
}

/// <summary>
/// One parsed effect. `DoAttribute` reads its condition, attribute and filter fields, and
/// `InterpretData` fills `effectDimentions` when it parses a range.
/// </summary>
[System.Serializable]
public class CombatEffect
{
	public enum DataType
	{
		None,
		Percent,
		Value,
		Seconds,
		Range
	}
	
	public Fragment.Condition condition = Fragment.Condition.None;
	public DataType conditionType = DataType.None;
	/// <summary>
	/// The `condition*` fields hold the parsed trigger amount. Only `conditionType` is read in this
	/// file, by `InZone` and by `DoAttribute`'s passive checks.
	/// </summary>
	public int conditionInt = 0;
	public float conditionFloat = 0.0f;
	public string conditionData = string.Empty;
	
	public Fragment.Attribute attribute = Fragment.Attribute.None;
	public DataType dataType = DataType.None;
	public string data = string.Empty;
	/// <summary>
	/// The -1 default means "not parsed". For `Spawn`, a -1 count makes the spawn loop run zero
	/// times.
	/// </summary>
	public int dataInt = -1;
	public float dataFloat = -1.0f;
	
	/// <summary>
	/// Each role (caster, responder, receiver) has a hero flag, a team and a class filter. `None`
	/// or `All` in team or class means no restriction.
	/// </summary>
	public bool casterHero = false;
	public UnitControl teamCaster = UnitControl.None;
	public UnitClass caster = UnitClass.None;
	
	public bool responderHero = false;
	public UnitControl teamResponder = UnitControl.None;
	public UnitClass responder = UnitClass.None;
	
	public bool recieverHero = false;
	public UnitControl teamReciever = UnitControl.None;
	public UnitClass reciever = UnitClass.None;
	
	/// <summary>
	/// Set only by `InterpretData` when it parses an amount ending in 'r'. The value is (range,
	/// range/2, 0), used by `InZone` and by the Explosion, Rage and Fear effects.
	/// </summary>
	Vector3 effectDimentions = Vector3.zero;
	
	/// <summary>
	/// All three tests must pass. With `responderHero` false any unit passes the hero test. With it
	/// true only heroes do. For example, a filter of AI team, class `All`, hero true accepts an AI
	/// hero of any class and rejects every non-hero.
	/// </summary>
	public bool CanResponder(UnitControl ucontrol, UnitClass uclass, bool isHero = false)
	{
		bool heroCheck = responderHero == false ? true : responderHero == isHero;
		bool conCheck = teamResponder == UnitControl.None || teamResponder == UnitControl.All || teamResponder == ucontrol;
		bool clsCheck = responder == UnitClass.None || responder == UnitClass.All || responder == uclass;
		return heroCheck && conCheck && clsCheck;
	}
	
	public bool CanReciever(UnitControl ucontrol, UnitClass uclass, bool isHero = false)
	{
		bool heroCheck = recieverHero == false ? true : recieverHero == isHero;
		bool conCheck = teamReciever == UnitControl.None || teamReciever == UnitControl.All || teamReciever == ucontrol;
		
		// Unlike the caster and responder tests, the two boss classes also pass here. In
		// `DoAttribute` they stand for "the caster" or "the responder", and those units are
		// already chosen as the only targets.
		bool clsCheck = reciever == UnitClass.None || reciever == UnitClass.BossSpikyBeast || reciever == UnitClass.BossWarlord || reciever == UnitClass.All || reciever == uclass;
		return heroCheck && conCheck && clsCheck;
	}
	
	public bool CanCaster(UnitControl ucontrol, UnitClass uclass, bool isHero = false)
	{
		bool heroCheck = casterHero == false ? true : casterHero == isHero;
		bool conCheck = teamCaster == UnitControl.None || teamCaster == UnitControl.All || teamCaster == ucontrol;
		bool clsCheck = caster == UnitClass.None || caster == UnitClass.All || caster == uclass;
		return heroCheck && conCheck && clsCheck;
	}
	
	/// <summary>
	/// Filters by position only when the condition type is `Range`, using the dimensions set by
	/// `InterpretData`. Any other condition type treats every position as inside the zone.
	/// </summary>
	public bool InZone(Vector3 casterPos, Vector3 recieverPos)
	{
		if(conditionType == DataType.Range) {
			if (Skill.InZone(recieverPos, casterPos, effectDimentions)) {
				return true;
			}
			else {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Rejects null and dead units. It also rejects the caster itself unless canBeOnSelf is set or
	/// the effect is a passive (its caster is still spawning).
	/// </summary>
	bool UnitCheck(Unit unit, Unit caster, bool canBeOnSelf = false)
	{
		if (unit == null)
			return false;
		// This passive test comes before the `Alive` test, so a passive can reach its caster even
		// if the caster is not alive yet.
		if (unit == caster && condition == Fragment.Condition.Passive)
			return true;
		if (unit == caster && !canBeOnSelf)
			return false;
		if (!unit.Alive)
			return false;
		return true;
	}

	/// <summary>
	/// Chooses targets from `teamReciever` and `reciever`, then applies `attribute` to each target
	/// that passes the checks. `caster` and `responder` may be null. A null caster gives position
	/// zero, and its name is logged as "none". If no target rule matches, `targets` stays null and
	/// every per-target loop runs zero times.
	/// </summary>
	public void DoAttribute(Unit caster, Unit responder)
	{
		ArmyManager armyManager = ArmyManager.Instance;
		Briteto.EventManager eventManager = Briteto.EventManager.Instance;

		Effect eff = null;
		Unit[] targets = null;
		float delay = 0.0f;
		Vector3 casterPos = caster == null ? Vector3.zero : caster.transform.position;

		// A passive with a range passes a 1-second delay to the `Stats.Buff` calls below. All
		// other effects buff with no delay.
		if(condition == Fragment.Condition.Passive) {
			if(conditionType == DataType.Range) {
				delay = 1.0f;
			}
		}

		// A concrete team (Player, AI or All) takes that team's whole army. Otherwise the receiver
		// class decides: the caster marker gives just the caster, the responder marker gives just
		// the responder, and anything else gives no targets.
		switch(teamReciever)
		{
			case UnitControl.Player:
			case UnitControl.AI:
			case UnitControl.All:
				targets = armyManager.GetArmy(teamReciever);
				break;
			default:
				switch(reciever)
				{
					case UnitClass.BossSpikyBeast:
						targets = new Unit[]{caster};
						break;
					case UnitClass.BossWarlord:
						targets = new Unit[]{responder};
						break;
					default:
						
						break;
				}
				break;
		}
		
		// A passive without a range is given once, to the unit that spawns.
		if(condition == Fragment.Condition.Passive && conditionType != DataType.Range)
			targets = new Unit[]{caster};

		// Spawn, Mana and the gold event below do not use this count.
		int targetCount = 0;
		
		if(targets != null) {
			targetCount = targets.Length;
		}
		
		switch(attribute)
		{
			// The gold event fires once per call, whatever the targets are. During the
			// `BattleGems` state it is sent as an accumulate event, and otherwise as a direct add.
			// Targets are only notified, with no effect object.
			case Fragment.Attribute.DropGold:
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("Dropping gold: " + dataInt);
				if (GameManager.Instance.GameState == GameManager.eState.BattleGems)
					eventManager.AddEvent (new Briteto.EventGoldAccum (dataInt, true).AsEvent);
				else
					eventManager.AddEvent(new Briteto.EventGoldAdd(dataInt).AsEvent);
				for (int i = 0; i < targetCount; i++) {
					if(targets[i] != null)
						targets[i].QueueAttribute(attribute, null);
				}
				break;
			// Mana is granted through an event only. No unit is touched.
			case Fragment.Attribute.Mana:
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("Rewarding mana: " + dataInt);
				eventManager.AddEvent(new Briteto.EventManaAdd(dataInt).AsEvent);
				break;
			// `dataFloat` is used as a fraction of current max health, and both max and current
			// health rise by the same amount. For example, "25%" gives 0.25, so a unit at 120/200
			// gains 50 and ends at 170/250. A non-percent amount whose `dataFloat` is still -1
			// would subtract the whole max health.
			case Fragment.Attribute.Health:
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck(targets[i], caster))
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Health, null);
						float val = targets[i].Stats.m_healthM * dataFloat;
						if(Settings.Instance.m_logFragmentMessages) TDebug.Log(targets[i].Controller + ", " + targets[i].Class + " - Adding " + val + " to Max Health.");
						targets[i].Stats.m_healthM += val;
						targets[i].Stats.m_health += val;
					}
				}
				break;
			
			// The Speed, AttackSpeed, Strength and Range cases share the same shape: pass
			// `UnitCheck`, then the receiver and zone filters, then queue the attribute and buff
			// the matching stat by `dataFloat` after `delay`.
			case Fragment.Attribute.Speed:
				for(int i = 0; i < targetCount; i++) {			
					if (!UnitCheck(targets[i], caster))
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Speed, null);
						if(Settings.Instance.m_logFragmentMessages) TDebug.Log(targets[i].Controller + ", " + targets[i].Class + " - Adding " + dataFloat + " to movespeed buff.");
						targets[i].Stats.Buff(Stats.Stat.MoveSpeed, dataFloat, delay);
					}
				}
				break;
			
			case Fragment.Attribute.AttackSpeed:
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck(targets[i], caster))
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.AttackSpeed, null);
						if(Settings.Instance.m_logFragmentMessages) TDebug.Log(targets[i].Controller + ", " + targets[i].Class + " - Adding " + dataFloat + " to attackpeed buff.");
						targets[i].Stats.Buff(Stats.Stat.AttackSpeed, dataFloat, delay);
					}
				}
				break;
			
			case Fragment.Attribute.Strength:
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck(targets[i], caster))
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						if(Settings.Instance.m_logFragmentMessages) TDebug.Log(targets[i].Controller + ", " + targets[i].Class + ", " + targets[i].name + " - Adding " + dataFloat + " to Strength buff. (from: " + (caster == null ? "none" : caster.name) + ")");
						targets[i].QueueAttribute(Fragment.Attribute.Strength, null);
						targets[i].Stats.Buff(Stats.Stat.Strength, dataFloat, delay);
					}
				}
				break;
			
			case Fragment.Attribute.Range:
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck(targets[i], caster))
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Range, null);
						if(Settings.Instance.m_logFragmentMessages) TDebug.Log(targets[i].Controller + ", " + targets[i].Class + ", " + targets[i].name + " - Adding " + dataFloat + " to Range buff. (from: " + (caster == null ? "none" : caster.name) + ")");
						targets[i].Stats.Buff(Stats.Stat.Range, dataFloat, delay);
					}
				}
				break;
			// Heals by a flat `dataFloat`, clamped to [0, max health]. For example, health 90, max
			// 100 and amount 20 gives 100, not 110.
			case Fragment.Attribute.Regenerate:
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck(targets[i], caster))
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Regenerate, null);
						if(Settings.Instance.m_logFragmentMessages) TDebug.Log(targets[i].Controller + ", " + targets[i].Class + " - Healing for " + dataFloat);
						targets[i].Stats.m_health = Mathf.Clamp(targets[i].Stats.m_health + dataFloat, 0, targets[i].Stats.m_healthM);
					}
				}
				break;
			// Only null targets are skipped here, not `UnitCheck`, so the caster can be affected.
			// The bunny case also applies to dead units, while the other cases skip units that are
			// not alive.
			case Fragment.Attribute.Transform:
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("Should be transforming something!");
				for(int i = 0; i < targetCount; i++) {
					if(targets[i] == null)
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Transform, null);
						switch(data.ToLower())
						{
							case "bunny":
								if(Settings.Instance.m_logFragmentMessages) TDebug.Log("bunny!");
								targets[i].m_toBunny = true;
								break;
							case "firearrows":
								// This `continue` applies to the enclosing `for` loop, moving on
								// to the next target.
								if(!targets[i].Alive) continue;
								if(Settings.Instance.m_logFragmentMessages) TDebug.Log("fire arrows!");
								targets[i].m_fireArrows = true;
								break;
							case "shadow":
								if(!targets[i].Alive) continue;
								if(Settings.Instance.m_logFragmentMessages) TDebug.Log("shadow!");
								targets[i].Stats.m_colour = new Color(0.0f, 0.0f, 0.0f, 0.8f);
								targets[i].ChangeColour(targets[i].Stats.m_colour);
								break;
							// An empty amount string sets the unit's class to this effect's
							// `responder` filter value.
							case "":
								if(!targets[i].Alive) continue;
								if(Settings.Instance.m_logFragmentMessages) TDebug.Log("nothing!");
								targets[i].Class = this.responder;
								break;
							default:
								if(Settings.Instance.m_logFragmentMessages) TDebug.Log("No support for transform: " + data.ToLower());
								break;
						}
					}
				}
				break;
			// One `Effect` is built and shared by every target. `UnitCheck` is called with
			// `canBeOnSelf` true, so the caster itself can be caught in the explosion.
			case Fragment.Attribute.Explosion:
				eff = new Effect(eEffect.Explode, effectDimentions, dataFloat, 0.0f, UnitControl.Player);
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("envoking explode in " + teamReciever + "'s " + reciever);
				GameObject fx = null;
				Vector3 pushDirection = Vector3.zero;
				Vector3 pushOrigin = casterPos;
				UnitManager unitManager = UnitManager.Instance;
				for(int i = 0; i < targetCount; i++) {
					// With no caster there is no push origin, so a random point inside the unit
					// manager's bounds is drawn again for each target.
					if(caster == null) {
						pushOrigin = new Vector3(
							UnityEngine.Random.Range(unitManager.m_minX, unitManager.m_maxX),
							UnityEngine.Random.Range(unitManager.m_minY, unitManager.m_maxY),
							0.0f
							);
					}
					if (!UnitCheck(targets[i], caster, true))
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						Vector3 unitPos = targets[i].transform.position;
						fx = PoolManager.Instance.Get("Effect_Explosion");
						if(fx) {
							// The effect object is placed 10 units lower in z than the target, at
							// the same x and y.
							fx.transform.position = new Vector3(unitPos.x, unitPos.y, unitPos.z - 10f);
						}
						// A push origin equal to the unit's position would normalize to zero, so it
						// is nudged slightly down and sideways first.
						if(pushOrigin == unitPos) {
							pushOrigin = new Vector3(unitPos.x + UnityEngine.Random.Range(-0.3f, 0.3f), unitPos.y - 0.2f, pushOrigin.z);
						}
						// `pushDirection` points from the unit toward the origin. The point passed
						// to `ApplyEffect` is the unit's position moved 0.1 toward the origin. If
						// the origin was nudged above, the nudged value carries over to later
						// targets when the caster is set.
						pushDirection = pushOrigin - unitPos;
						pushDirection.Normalize();
						unitPos = unitPos + (pushDirection * 0.1f);
						targets[i].Effectable.ApplyEffect(eff, unitPos);
					}
				}
				break;
			// Like Transform, this case skips only null targets, so dead units and the caster can
			// have Rage queued. The shared effect is handed to each target's queue rather than
			// applied here.
			case Fragment.Attribute.Rage:
				eff = new Effect(eEffect.Rage, effectDimentions, 0.0f, dataFloat, UnitControl.Player);
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("envoking rage in " + teamReciever + "'s " + reciever);
				for(int i = 0; i < targetCount; i++) {
					if(targets[i] == null)
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Rage, eff);
					}
				}
				break;
				
			case Fragment.Attribute.Fear:
				eff = new Effect(eEffect.Fear, effectDimentions, 0.0f, dataFloat, UnitControl.Player);
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("envoking fear in " + teamReciever + "'s " + reciever);
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck (targets[i], caster))
						continue;
					if(CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Fear, eff);
					}
				}
				break;
			
			// Burn, Freeze and Zap build their effect with zero dimensions and 1.0 as the third
			// argument, so `effectDimentions` does not feed into them. Each target that passes is
			// given the shared effect through its queue.
			case Fragment.Attribute.Burn:
				eff = new Effect(eEffect.Burn, Vector3.zero, 1.0f, dataFloat, UnitControl.Player);
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("envoking burn on " + teamReciever + "'s " + reciever);
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck (targets[i], caster))
						continue;
					if((CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero)) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Burn, eff);
					}
				}
				break;
			case Fragment.Attribute.Freeze:
				eff = new Effect(eEffect.Freeze, Vector3.zero, 1.0f, dataFloat, UnitControl.Player);
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("envoking freeze on " + teamReciever + "'s " + reciever);
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck (targets[i], caster))
						continue;
					if((CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero)) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Freeze, eff);
					}
				}
				break;
			
			case Fragment.Attribute.Zap:
				eff = new Effect(eEffect.Zap, Vector3.zero, 1.0f, dataFloat, UnitControl.Player);
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("envoking zap on " + teamReciever + "'s " + reciever);
				for(int i = 0; i < targetCount; i++) {
					if (!UnitCheck (targets[i], caster))
						continue;
					if((CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero)) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Zap, eff);
					}
				}
				break;
			
			// Calls `SpawnUnit` `dataInt` times with the `reciever` class, ignoring `targets`. A
			// count left at -1 or 0 spawns nothing.
			case Fragment.Attribute.Spawn:
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("Spawning " + dataInt + " " + reciever);
				for(int i = 0; i < dataInt; i++) {
					armyManager.SpawnUnit(true, reciever, 3, false, 1);
				}
				break;
			// `eff` is never assigned on this path, so each target queues Retreat with a null
			// effect. Attributes that have no case here, such as Knockback or Clear, do nothing.
			case Fragment.Attribute.Retreat:
				if(Settings.Instance.m_logFragmentMessages) TDebug.Log("envoking retreat on " + teamReciever + "'s " + reciever);
				for(int i = 0; i < targetCount; i++) {
					if(targets[i] == null)
						continue;
					if((CanReciever(targets[i].Controller, targets[i].Class, targets[i].IsHero)) && InZone(casterPos, targets[i].transform.position)) {
						targets[i].QueueAttribute(Fragment.Attribute.Retreat, eff);
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// The last character picks the type. The `out` parameters hide the fields with the same names,
	/// so the fields change only if the caller passes them in. `effectDimentions` is the exception:
	/// a range amount writes it directly, whichever field the caller is parsing. Null or empty
	/// input returns `None`, -1 and -1.
	/// </summary>
	public void InterpretData (string data, out DataType dataType, out int dataInt, out float dataFloat)
	{
		bool hasDecimal = false;
		dataType = DataType.None;
		dataInt = -1;
		dataFloat = -1.0f;
		
		if(data == null || data == string.Empty) {
			return;
		}
		
		char c = data[data.Length - 1];
		
		// A decimal point anywhere means the seconds and plain-value cases skip parsing, so "1.5s"
		// gives `Seconds` with both numbers still -1.
		if(data.Contains(".")) {
			hasDecimal = true;
		}
		
		switch(c)
		{
			// Parsed with the invariant culture. `dataInt` keeps the truncated whole percent, and
			// `dataFloat` becomes a fraction. For example, "12.5%" gives 12 and 0.125.
			case '%':
				dataType = DataType.Percent;
				data = data.Remove(data.Length - 1);
				if(float.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dataFloat)) {
					dataInt = (int)dataFloat;
					dataFloat = dataFloat / 100.0f;
				} else {
					if(Settings.Instance.m_logFragmentMessages) TDebug.Log("Cannot parse % '" + data + "' to a float.");
				}
				break;
			case 's':
				dataType = DataType.Seconds;
				data = data.Remove(data.Length - 1);
				if(!hasDecimal) {
					// When the int parse succeeds, the float parse also runs, so "5s" gives 5 and
					// 5.0. These parses use the current culture, unlike the percent and range
					// cases. If the int parse fails while logging is off, the float parse is still
					// attempted.
					if(!int.TryParse(data, out dataInt) && Settings.Instance.m_logFragmentMessages) {
						TDebug.Log("Cannot parse '" + data + "' to an int.");
					} else if(!float.TryParse(data, out dataFloat) && Settings.Instance.m_logFragmentMessages) {
						TDebug.Log("Cannot parse '" + data + "' to a float.");
					}
				}
				break;
			case 'r':
				dataType = DataType.Range;
				data = data.Remove(data.Length - 1);
				// When parsing succeeds, "3r" gives `dataFloat` 3 and dimensions (3, 1.5, 0). If
				// it fails while logging is off, the else branch still runs, and the failed parse
				// has left `dataFloat` at 0, so the dimensions become zero.
				if(!float.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dataFloat) && Settings.Instance.m_logFragmentMessages) {
					TDebug.Log("Cannot parse '" + data + "' to a float.");
				} else {
					effectDimentions = new Vector3(dataFloat, dataFloat / 2.0f, 0.0f);
				}
				break;
			case '0':
			case '1':
			case '2':
			case '3':
			case '4':
			case '5':
			case '6':
			case '7':
			case '8':
			case '9':
				// A trailing digit marks a plain number. "50" gives `dataInt` 50 and `dataFloat`
				// 50.0. Any other last character leaves the type `None` and both numbers at -1.
				dataType = DataType.Value;
				if(!hasDecimal) {
					if(!int.TryParse(data, out dataInt) && Settings.Instance.m_logFragmentMessages) {
						TDebug.Log("Cannot parse '" + data + "' to an int.");
					} else if(!float.TryParse(data, out dataFloat) && Settings.Instance.m_logFragmentMessages) {
						TDebug.Log("Cannot parse '" + data + "' to a float.");
					}
				}
				break;
		}
	}
}

/*
 * Builds the campaign's Battle definitions from a spreadsheet read by SheetFetcher, and maps
 * battle ids to array positions for GetBattle. Awake hands ReadLevel to the fetcher. ReadLevel
 * treats each row of the grid as one field and each column as one battle, parsing cells with
 * TryParse and with small helpers that turn text into enums, logging a warning and falling back to
 * a default on unknown text. When a sheet is read again, each new battle whose id existed before
 * loads the saved state of its predecessor, and loaded is set at the end.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleManager : MonoBehaviour {

	public SheetFetcher mapFetcher;

	public Battle[] battles;
	/// <summary>
	/// Indexed by battle id, giving the battle's position in battles. It is sized to the battle
	/// count, so ids must run from 0 to count minus 1.
	/// </summary>
	public int[] battleLookup;
    public bool loaded;

    /// <summary>
    /// Parsing is started in Awake so the data may already be read by the time other scripts call
    /// GetBattle in Start. When it is ready depends on SheetFetcher; loaded tells once it is.
    /// </summary>
    void Awake() {
        Instance = this;
        if (mapFetcher) {
            mapFetcher.ReadData(ReadLevel);
        }
    }

    /// <summary>
    /// Valid only after ReadLevel has run, and only for ids below the battle count.
    /// </summary>
    public Battle GetBattle(int battleID) {
        return battles[battleLookup[battleID]];
    }
    
    //Reads a battle from data
    private void ReadLevel(string[][] data) {
        // A sheet read again (a download, or the bundled copy when it fails) keeps the map's progress.
        Battle[] before = battles;
        int[] beforeLookup = battleLookup;
        // data[field][battle]: the number of cells in row 0 fixes how many battles there are.
        battles = new Battle[data[0].Length];
        battleLookup = new int[battles.Length];
        
        //For every battle in the data
        for (int i = 0; i < battles.Length; i++) {
            Battle _battle = new Battle();
            Round _round = new Round();
            Battle.HeroSI _hero = new Battle.HeroSI();

            int.TryParse(data[0][i], out _battle.m_id);
            _battle.m_regionArea = RegionEnum(data[1][i]);

            //Converts a string of numbers seperated by commas into an array of unlocked bat tles
            string _combine = "";
            List<int> _unlocks = new List<int>();
            int _num = 0;
            // Splits on commas, so "3,5,7" gives [3,5,7]. An empty cell still adds one 0, and an
            // unparsable piece becomes 0.
            for (int ii = 0; ii < data[2][i].Length; ii++) {
                if (data[2][i][ii] == ',') {
                    int.TryParse(_combine, out _num);
                    _unlocks.Add(_num);
                    _combine = "";
                }
                else {
                    _combine += data[2][i][ii];
                }
            }
            int.TryParse(_combine, out _num);
            _unlocks.Add(_num);
            _battle.m_unlocks = new int[_unlocks.Count];
            for (int ii = 0; ii < _battle.m_unlocks.Length; ii++) {
                _battle.m_unlocks[ii] = _unlocks[ii];
            }
            
            int.TryParse(data[3][i], out _battle.m_reqUnlocks);
            _battle.m_fallDirection = FallEnum(data[4][i]);
            // These text checks are exact and case-sensitive, unlike the enum helpers, which
            // lower-case their input first.
            _battle.m_useTime = data[5][i] == "Time" ? true : false;
            int.TryParse(data[6][i], out _round.m_roundTime);
            _battle.m_directionChanger = data[7][i] == "On" ? true : false;
            // Both flags come from row 8, so at most one of them is true.
            _battle.m_isPrison = data[8][i] == "Prison" ? true : false;
            _battle.m_isGate = data[8][i] == "Gate" ? true : false;
            int.TryParse(data[9][i], out _battle.m_requiredStars);
            _battle.m_spellUnlock = SpellEnum(data[10][i]);
            _battle.m_heroUnlock = UnitManager.stringToClass(data[11][i]);
            _battle.m_unitUnlock = UnitManager.stringToClass(data[12][i]);

            // Reads the pattern "p(m,l)". A bare number lands in the last output, so "5" gives 0,
            // 0, 5.
            ReadValues(data[13][i], out _round.m_pMoon, out _round.m_mMoon, out _round.m_lMoon);
            // The two-value form reads "4(6)" as 4 and 6, and a bare "6" as 0 and 6.
            ReadValues(data[14][i], out _round.m_pGold, out _round.m_mGold);
            ReadValues(data[15][i], out _round.m_pMedallion, out _round.m_mMedallion);
            ReadValues(data[16][i], out _round.m_pBuff, out _round.m_mBuff);
            ReadValues(data[17][i], out _round.m_pRock, out _round.m_mRock);
            ReadValues(data[18][i], out _round.m_pGoo, out _round.m_mGoo);
            ReadValues(data[19][i], out _round.m_pFreeze, out _round.m_mFreeze);
            // The freeze range is fixed at 3 by 3 and is not read from the sheet.
            _round.m_rFreeze = new Vector2(3, 3);
            int _x = 0; int _y = 0;
            // "2(5,3,4)" gives m_pBomb 2, m_mBomb 5 and a bomb range of (3,4).
            ReadValues(data[20][i], out _round.m_pBomb, out _round.m_mBomb, out _x, out _y);
            _round.m_rBomb = new Vector2(_x, _y);
                
            _battle.m_useHoles = data[21][i] == "On" ? true : false;
            // Row 22 may have fewer cells than the others; battles past its end keep the m_holes
            // that Battle starts with.
            _battle.m_holes = i < data[22].Length ? AsHoles(data[22][i], 'X') : _battle.m_holes;
            int.TryParse(data[23][i], out _battle.m_fragmentChance);
            int.TryParse(data[24][i], out _battle.m_rewardGold);
            _hero.m_class = UnitManager.stringToClass(data[25][i]);
            int.TryParse(data[26][i], out _hero.m_level);
            int.TryParse(data[27][i], out _round.m_enemyUnits);

            // Each UnitSI must exist before ReadValues writes into its fields through out
            // arguments.
            _round.m_archer = new Round.UnitSI(); _round.m_swordman = new Round.UnitSI(); _round.m_infantry = new Round.UnitSI();
            _round.m_lancer = new Round.UnitSI(); _round.m_thrower = new Round.UnitSI(); _round.m_heavy = new Round.UnitSI();
            // For example, "20(1,3)" gives probability 20 and level range (1,3).
            ReadValues(data[28][i], out _round.m_archer.m_probability, out _round.m_archer.m_levelRange);
            ReadValues(data[29][i], out _round.m_swordman.m_probability, out _round.m_swordman.m_levelRange);
            ReadValues(data[30][i], out _round.m_infantry.m_probability, out _round.m_infantry.m_levelRange);
            ReadValues(data[31][i], out _round.m_lancer.m_probability, out _round.m_lancer.m_levelRange);
            ReadValues(data[32][i], out _round.m_thrower.m_probability, out _round.m_thrower.m_levelRange);
            ReadValues(data[33][i], out _round.m_heavy.m_probability, out _round.m_heavy.m_levelRange);

            // Each objective uses six consecutive rows starting at 34, so objective 0 reads rows
            // 34 to 39 and objective 1 reads rows 40 to 45. The count comes from the length of
            // Battle's m_objectives array.
            for (int ii = 0; ii < _battle.m_objectives.Length; ii++) {
                if (_battle.m_objectives[ii] == null)
                    _battle.m_objectives[ii] = new Objective();
                int nextObjNum = ii * 6;
                _battle.m_objectives[ii].m_condition = ObjConditionEnum(data[34 + nextObjNum][i]);
                _battle.m_objectives[ii].m_action = ObjActionEnum(data[35 + nextObjNum][i]);
                int _len = data[36 + nextObjNum][i].Length;
                // A trailing '%' marks a percentage aim; "25%" becomes Percent with aim 25,
                // while "25" becomes Number with aim 25. An empty cell is treated as Number with
                // aim 0.
                _battle.m_objectives[ii].m_aimType = (_len > 0 && data[36 + nextObjNum][i][_len - 1] == '%') ? Objective.ValueType.Percent : Objective.ValueType.Number;
                if (_battle.m_objectives[ii].m_aimType == Objective.ValueType.Percent)
                    data[36 + nextObjNum][i] = data[36 + nextObjNum][i].Remove(_len - 1);
                int.TryParse(data[36 + nextObjNum][i], out _battle.m_objectives[ii].m_aim);
                _battle.m_objectives[ii].m_object = ObjObjectEnum(data[37 + nextObjNum][i]);
                // Any text other than exactly "Hero" makes the objective a unit objective.
                _battle.m_objectives[ii].m_objectType = (data[38 + nextObjNum][i] == "Hero") ? Objective.ObjectType.Hero : Objective.ObjectType.Unit;
                float.TryParse(data[39 + nextObjNum][i], out _battle.m_objectives[ii].m_time);
            }
            
            // The sheet describes a single round, stored in slot 0 of the array that Battle
            // provides.
            _battle.m_rounds[0] = _round;
            _battle.m_hero = _hero;
            battles[i] = _battle;

            // A repeated id overwrites the earlier lookup entry, and an id at or above the battle
            // count throws IndexOutOfRangeException.
            battleLookup[_battle.m_id] = i;
        }
        // On the first read before is null and nothing is restored. Later reads copy saved state
        // only for ids that fit the old lookup.
        for (int i = 0; before != null && i < battles.Length; i++) {
            if (battles[i].m_id < beforeLookup.Length)
                battles[i].Load(before[beforeLookup[battles[i].m_id]].GetSaveRaw());
        }
        loaded = true;
    }

    /// <summary>
    /// Newlines are stripped first, so "X.X\n.X." becomes six flags: true, false, true, false,
    /// true, false.
    /// </summary>
    private bool[] AsHoles(string r, char hole) {
        r = r.Replace("\n", "");
        bool[] result = new bool[r.Length];
        for (int i = 0; i < r.Length; i++) {
            result[i] = r[i] == hole ? true : false;
        }
        return result;
    }

    /// <summary>
    /// Unknown text falls back to Forest.
    /// </summary>
    private eRegion RegionEnum(string r) {
        r = r.ToLower();
        switch (r)
        {
            case "forest":
                return eRegion.Forest;
            case "rocky plains":
                return eRegion.RockyPlains;
            case "snow field":
                return eRegion.SnowField;
            case "barren":
                return eRegion.Barren;
            case "desert":
                return eRegion.Desert;
            default:
                TDebug.LogWarning("RegionEnum() hit default with: " + r);
                return eRegion.Forest;
        }
    }

    /// <summary>
    /// Unknown text falls back to South.
    /// </summary>
    private BoardManager.FallDirection FallEnum(string r) {
        r = r.ToLower();
        switch (r)
        {
            case "north":
                return BoardManager.FallDirection.North;
            case "south":
                return BoardManager.FallDirection.South;
            case "east":
                return BoardManager.FallDirection.East;
            case "west":
                return BoardManager.FallDirection.West;
            default:
                TDebug.LogWarning("FallEnum() hit default with: " + r);
                return BoardManager.FallDirection.South;
        }
    }

    /// <summary>
    /// Sheet names differ from the enum names; for example, "ice wall" maps to Freeze and "vortex"
    /// maps to BlackHole. Unknown text gives None.
    /// </summary>
    private Spell SpellEnum(string r) {
        r = r.ToLower();
        switch (r)
        {
            case "fire ball":
                return Spell.Fire;
            case "gale force":
                return Spell.GaleForceWinds;
            case "ice wall":
                return Spell.Freeze;
            case "lightning":
                return Spell.Lightning;
            case "tornado":
                return Spell.Whirlwind;
            case "chainlightning":
                return Spell.ChainLightning;
            case "gravity":
                return Spell.Gravity;
            case "raiseskeletons":
                return Spell.SummonSkeletons;
            case "snowball":
                return Spell.Snowball;
            case "firerain":
                return Spell.FireRain;
            case "meteor":
                return Spell.Meteor;
            case "vortex":
                return Spell.BlackHole;
            case "none":
                return Spell.None;
            default:
                TDebug.LogWarning("SpellEnum() hit default with: " + r);
                return Spell.None;
        }
    }

    /// <summary>
    /// Unknown text gives None.
    /// </summary>
    private Objective.Action ObjActionEnum(string r) {
        r = r.ToLower();
        switch(r)
        {
            case "kill":
                return Objective.Action.Kill;
            case "chainkill":
                return Objective.Action.ChainKill;
            case "breakgem":
                return Objective.Action.BreakGem;
            case "combo4":
                return Objective.Action.Combo4;
            case "combo5":
                return Objective.Action.Combo5;
            case "goldrush":
                return Objective.Action.Goldrush;
            case "spawn":
                return Objective.Action.Spawn;
            case "survive":
                return Objective.Action.Survive;
            case "usespell":
                return Objective.Action.UseSpell;
            case "none":
                return Objective.Action.None;
            default:
                TDebug.LogWarning("ObjActionEnum() hit default with: " + r);
                return Objective.Action.None;
        }
    }

    /// <summary>
    /// Spell entries use the same sheet names as SpellEnum. "ice" is a frozen gem, while "ice wall"
    /// is a spell.
    /// </summary>
    private Objective.Objects ObjObjectEnum(string r) {
        r = r.ToLower();
        switch (r)
        {
            case "archer":
                return Objective.Objects.Class_Archer;
            case "heavy":
                return Objective.Objects.Class_Heavy;
            case "infantry":
                return Objective.Objects.Class_Infantry;
            case "lancer":
                return Objective.Objects.Class_Lancer;
            case "swordsman":
                return Objective.Objects.Class_Swordman;
            case "thrower":
                return Objective.Objects.Class_Thrower;
            case "red":
                return Objective.Objects.Gem_Red;
            case "green":
                return Objective.Objects.Gem_Green;
            case "blue":
                return Objective.Objects.Gem_Blue;
            case "purple":
                return Objective.Objects.Gem_Purple;
            case "orange":
                return Objective.Objects.Gem_Orange;
            case "yellow":
                return Objective.Objects.Gem_Yellow;
            case "time":
                return Objective.Objects.Gem_Time;
            case "rock":
                return Objective.Objects.Gem_Rock;
            case "rainbow":
                return Objective.Objects.Gem_Rainbow;
            case "goo":
                return Objective.Objects.Gem_Goo;
            case "ice":
                return Objective.Objects.Gem_Frozen;
            case "buff":
                return Objective.Objects.Gem_Buff;
            case "medallion":
                return Objective.Objects.Gem_Medallion;
            case "coin":
                return Objective.Objects.Gem_Coin;
            case "bomb":
                return Objective.Objects.Gem_Bomb;
            case "vortex":
                return Objective.Objects.Spell_Blackhole;
            case "chainlightning":
                return Objective.Objects.Spell_Chainlightning;
            case "fire ball":
                return Objective.Objects.Spell_Fire;
            case "firerain":
                return Objective.Objects.Spell_Firerain;
            case "ice wall":
                return Objective.Objects.Spell_Freeze;
            case "gravity":
                return Objective.Objects.Spell_Gravity;
            case "lightning":
                return Objective.Objects.Spell_Lightning;
            case "meteor":
                return Objective.Objects.Spell_Meteor;
            case "raiseskeletons":
                return Objective.Objects.Spell_Skeletons;
            case "snowball":
                return Objective.Objects.Spell_Snowball;
            case "tornado":
                return Objective.Objects.Spell_Whirlwind;
            case "gale force":
                return Objective.Objects.Spell_Winds;
            case "all":
                return Objective.Objects.All;
            case "none":
                return Objective.Objects.None;
            default:
                TDebug.LogWarning("ObjObjectEnum() hit default with: " + r);
                return Objective.Objects.None;
        }
    }

    /// <summary>
    /// "none" and unknown text both give Win.
    /// </summary>
    private Objective.GameCondition ObjConditionEnum(string r) {
        r = r.ToLower();
        switch(r)
        {
            case "finish":
                return Objective.GameCondition.Finish;
            case "win":
                return Objective.GameCondition.Win;
            case "lose":
                return Objective.GameCondition.Lose;
            case "none":
                return Objective.GameCondition.Win;
            default:
                TDebug.LogWarning("ObjConditionEnum() hit default with: " + r);
                return Objective.GameCondition.Win;
        }
    }

    /// <summary>
    /// "2(5,3,4)" traces as follows: '(' stores 2 in a1, the first comma stores 5 in a2, the second
    /// comma stores 3 in a3, and the text left at the end stores 4 in a4. Closing brackets are
    /// skipped.
    /// </summary>
    private void ReadValues(string str, out int a1, out int a2, out int a3, out int a4) {
        a1 = 0; a2 = 0; a3 = 0; a4 = 0;
        if (str == "") return;
        bool secondSet = false;
        string parseHolder = "";
        for (int i = 0; i < str.Length; i++) {
            if (str[i] == ')') continue;
            else if (str[i] == '(') {
                int.TryParse(parseHolder, out a1);
                parseHolder = "";
            }
            else if (str[i] == ',') {
                if (!secondSet)     int.TryParse(parseHolder, out a2);
                else                int.TryParse(parseHolder, out a3);
                parseHolder = "";
                secondSet = true;
            }
            else parseHolder += str[i];
        }
        int.TryParse(parseHolder, out a4);
    }

    /// <summary>
    /// "20(1,3)" gives a1 = 20, a2 = 1 and a3 = 3. With extra commas, each comma overwrites a2.
    /// </summary>
    private void ReadValues(string str, out int a1, out int a2, out int a3) {
        a1 = 0; a2 = 0; a3 = 0;
        if (str == "") return;
        string parseHolder = "";
        for (int i = 0; i < str.Length; i++) {
            if (str[i] == ')') continue;
            else if (str[i] == '(') {
                int.TryParse(parseHolder, out a1);
                parseHolder = "";
            }
            else if (str[i] == ',') {
                int.TryParse(parseHolder, out a2);
                parseHolder = "";
            }
            else parseHolder += str[i];
        }
        int.TryParse(parseHolder, out a3);
    }

    /// <summary>
    /// Commas are not separators here, so "4(6,7)" leaves "6,7" to parse, which fails and gives a2
    /// = 0.
    /// </summary>
    private void ReadValues(string str, out int a1, out int a2) {
        a1 = 0; a2 = 0;
        if (str == "") return;
        string parseHolder = "";
        for (int i = 0; i < str.Length; i++) {
            if (str[i] == ')') continue;
            else if (str[i] == '(') {
                int.TryParse(parseHolder, out a1);
                parseHolder = "";
            }
            else parseHolder += str[i];
        }
        int.TryParse(parseHolder, out a2);
    }

    /// <summary>
    /// Reads "p(min,max)" into a unit's probability and level range, for example "20(1,3)".
    /// </summary>
    private void ReadValues(string str, out float a1, out Vector2 a2) {
        // The probability is stored as a float, and the level range becomes (min, max).
        int p, min, max;
        ReadValues(str, out p, out min, out max);
        a1 = p;
        a2 = new Vector2(min, max);
    }

    //Singleton
    //This makes it so you don't have to drag a reference from the editor to refer to the BattleManager
    public static BattleManager Instance {
        get;
        private set;
    }
}

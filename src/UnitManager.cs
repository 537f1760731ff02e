/*
 * Loads unit class stats and level-up costs from two sheet fetchers, then serves them as per-level
 * Stats, strength and weakness checks, upgrade costs and army size caps, while tracking the
 * world-space x limits of the battle screen. On Awake the stats sheet goes to ReadStats, which
 * fills the static m_unitStats table and the m_classToStats index. LoadMaxAttributes then runs
 * GetStats for each hero class at the level cap to fill the m_maxStatValues ceilings. The static
 * query methods all read those shared tables, so they need the stats sheet to have been read
 * first. Update drains game-state events to learn when a board exists and, while one does, keeps
 * the screen bounds and army x positions in step with the camera through SetScreenPositions.
 */
using UnityEngine;
using System.Collections.Generic;
using Briteto;

/// <summary>
/// Scene-wide manager published through the static Instance; LevelToUpgrade reads its level costs
/// through that instance, while the stat tables it fills are static and shared by all callers.
/// </summary>
public class UnitManager : MonoBehaviour
{
    #region Members
    /// <summary>
    /// One column of the stats sheet, meaning one class or hero class. GetStats reads it through
    /// m_classToStats, and it is never read directly by class value.
    /// </summary>
    [System.Serializable]
    public class UnitStatData
    {
        public UnitClass unitClass = UnitClass.None;
        /// <summary>
        /// Each plain field is the level 1 value and its M twin is the growth per level. GetStats
        /// multiplies the M value by the number of levels above 1, and for movement, range and
        /// attack speed it uses a stepped count.
        /// </summary>
        public float movementSpeed = 0;
        public float movementSpeedM = 0;
        public float attackSpeed = 0;
        public float attackSpeedM = 0;
        public float attackDamage = 0;
        public float attackDamageM = 0;
        public float attackRange = 0;
        public float attackRangeM = 0;
        public float health = 0;
        public float healthM = 0;
        public float areaofeffect = 0;
        public float areaofeffectM = 0;
        public float accuracy = 0;
        public float accuracyM = 0;
        public float wisdom = 0;
        public float wisdomM = 0;
        /// <summary>
        /// Bit n is set when this column's row for the class with enum value n held 1 in the Class
        /// Strengths (or Class Weaknesses) section. ReadStats ORs the bits in one class row at a
        /// time.
        /// </summary>
        public int unitClassStrengthsBitMask = 0;
        public int unitClassWeaknessesBitMask = 0;
    }

    // cap for the general level stat attribute
    private const int MAX_LEVEL = 30;
    /// <summary>
    /// All three scalers are currently 1, so anything that multiplies by them through the accessors
    /// is left unchanged.
    /// </summary>
    private const float UNIT_LVL4_SCALER = 1.0f;
    private const float UNIT_LVL5_SCALER = 1.0f;
    private const float UNIT_LARGE_SCALER = 1.0f;

    private const float MAX_DESTINATION_X = 0.21f;
    public float MaxDestinationX
    {
        get { return MAX_DESTINATION_X; }
    }

    // used for leveling up units
    public int[,] m_levelCosts = new int[MAX_LEVEL, 2];

    /// <summary>
    /// Set by SetScreenPositions to 1.2 world units outside the board's left bound and right bound
    /// respectively. They keep their previous values while no board is known.
    /// </summary>
    public float m_army1X;
    public float m_army2X;

    /// <summary>
    /// Screen-edge x values inset by Settings.m_xSpawn on each side, recomputed by
    /// SetScreenPositions. The y pair is copied from the Settings clamps in both Start and
    /// SetScreenPositions.
    /// </summary>
    public float m_minX;
    public float m_maxX;
    public float m_minY;
    public float m_maxY;

    public Material m_baseMaterial = null;
    public Material m_baseSpriteMaterial = null;

    /// <summary>
    /// Public static and not const, so other code may change them at runtime, and ArmyCapForLevel
    /// uses whatever values they hold at call time.
    /// </summary>
    public static int UNITS_PER_LEVEL = 1;
    public static int BASE_PLAYER_ARMY_SIZE = 10;

    /// <summary>
    /// Added on top of the level-based cap in ArmyCap, and reset to 0 by Update when a BattleEnd
    /// event arrives.
    /// </summary>
    public int m_bonusArmySize = 0;

    /// <summary>
    /// Shared by every instance and by the static methods. m_classToStats maps a class value, plus
    /// m_heroAdd for hero versions, to a column index in m_unitStats.
    /// </summary>
    private static UnitStatData[] m_unitStats = null;
    private static int[] m_classToStats = null;
    private static int m_heroAdd = 0;
    /// <summary>
    /// Ceilings in the order attack, attack speed, health, movement, range, wisdom, accuracy,
    /// matching the index variables in LoadMaxAttributes. They start at 0 and are only raised by
    /// Mathf.Max, so a later reload can raise them but never lower them, and negative stats never
    /// show.
    /// </summary>
    private static float[] m_maxStatValues = new float[7];

    public float Level4Scaler
    {
        get { return UNIT_LVL4_SCALER; }
    }
    public float Level5Scaler
    {
        get { return UNIT_LVL5_SCALER; }
    }
    public float LargeScaler
    {
        get { return UNIT_LARGE_SCALER; }
    }

    /// <summary>
    /// Each getter reads one slot of m_maxStatValues and returns 0 until LoadMaxAttributes has run.
    /// </summary>
    public float MaxUnitAttack { get { return m_maxStatValues[0]; } }
    public float MaxUnitAttackSpeed { get { return m_maxStatValues[1]; } }
    public float MaxUnitHealth { get { return m_maxStatValues[2]; } }
    public float MaxUnitMovement { get { return m_maxStatValues[3]; } }
    public float MaxUnitRange { get { return m_maxStatValues[4]; } }
    public float MaxUnitWisdom { get { return m_maxStatValues[5]; } }
    public float MaxUnitAccuracy { get { return m_maxStatValues[6]; } }

    private User m_user = null;
    private BoardManager m_board = null;
    /// <summary>
    /// Cached in Start, so Update relies on Start having run before it first polls events.
    /// </summary>
    private EventManager m_eventM = null;

    /// <summary>
    /// Both are optional. When one is unassigned, its sheet is never read and the matching tables
    /// stay empty: m_unitStats stays null, or m_levelCosts stays all zeros.
    /// </summary>
    public SheetFetcher m_statFetcher = null;
    public SheetFetcher m_levelFetcher = null;

    public int MaxLevel
    {
        get { return UnitManager.MAX_LEVEL; }
    }

    #endregion

    #region Accessors
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. If a second manager wakes, it replaces the first, and
    /// destroying either one clears the reference.
    /// </summary>
    public static UnitManager Instance { get; private set; }
    #endregion

    #region Methods
	
    private void Awake()
    {
        Instance = this;

        // ReadStats and ReadLevels are handed over as callbacks. The stat tables are filled
        // whenever the fetcher invokes them, so code that reads stats has to run after that.
        if (m_statFetcher)
        {
            m_statFetcher.ReadData(ReadStats);
        }

        if (m_levelFetcher)
        {
            m_levelFetcher.ReadData(ReadLevels);
        }
    }

    private void Start()
    {
        m_user = User.Instance;
        m_eventM = EventManager.Instance;

        Settings settings = Settings.Instance;

        // Only the y clamps are taken here. The x bounds wait for SetScreenPositions, which needs
        // a camera and possibly a board.
        m_minY = settings.m_yClampBot;
        m_maxY = settings.m_yClampTop;
    }

	private void Update()
	{
        // Drains every queued GameState event addressed to this instance in one frame, so after
        // several state changes only the final board reference survives.
        while (m_eventM.HasEvent(eEvent.GameState, GetInstanceID()))
        {
            EventGameState eventData = (EventGameState)m_eventM.NextEvent(eEvent.GameState, GetInstanceID());

            switch (eventData.m_state)
            {
                // A count-down means a board now exists, so the board singleton is captured here
                // and the per-frame bound checks below start running.
                case EventGameState.eGameState.BoardCountDown:
                    // when the count down starts set the board
                    m_board = BoardManager.Instance;
                    break;
                case EventGameState.eGameState.BattleEnd:
                    // when the battle ends reset the board and bonus army size
                    m_board = null;
                    m_bonusArmySize = 0;
                    break;
            }
        }

        // While a board is known, the camera's right edge is compared to m_maxX every frame, and
        // positions are recomputed when they differ, for example after a resolution or camera
        // change.
        if (m_board != null)
        {
            float maxX = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0)).x;

            if (m_maxX != maxX)
            {
                SetScreenPositions();
            }
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// The result is the base size plus one unit per hero level, plus any bonus. For example, with
    /// the defaults at hero level 5 and a bonus of 2 it is 10 + 1 * 5 + 2 = 17.
    /// </summary>
    public int ArmyCap()
    {
        // grab the selected heroes level
        int heroLvl = m_user.HeroToLevel(m_user.m_selectedHero);

        // if this is a gate battle change to the highest leveled unit
        if (m_user.m_currentBattle.m_isGate)
        {
            // Scans class values 0 through Heavy inclusive and keeps the highest level found, so a
            // gate battle uses the best-levelled hero instead of the selected one.
            for (int i = 0; i < (int)UnitClass.Heavy + 1; ++i)
            {
                int lvl = m_user.HeroToLevel((UnitClass)i);

                if (lvl > heroLvl)
                {
                    heroLvl = lvl;
                }
            }
        }

        return ArmyCapForLevel(heroLvl) + m_bonusArmySize;
    }

    /// <summary>
    /// Static, so it can be called without an instance. Level 0 gives exactly
    /// BASE_PLAYER_ARMY_SIZE.
    /// </summary>
    public static int ArmyCapForLevel(int level)
    {
        return BASE_PLAYER_ARMY_SIZE + (UNITS_PER_LEVEL * level);
    }

    /// <summary>
    /// Converts the screen's left and right edges to world x, then moves each one inward by
    /// m_xSpawn. It also refreshes the y clamps and, when a board is available, places both army x
    /// positions just outside its bounds.
    /// </summary>
    public void SetScreenPositions()
    {
        float xSpawn = Settings.Instance.m_xSpawn;

        m_maxX = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0)).x - xSpawn;
        m_minX = Camera.main.ScreenToWorldPoint(new Vector3(0, 0)).x + xSpawn;
        m_minY = Settings.Instance.m_yClampBot;
        m_maxY = Settings.Instance.m_yClampTop;

        // Lets this method run before any BoardCountDown event by picking up the board singleton
        // directly. Without a board, m_army1X and m_army2X keep their old values.
        if (m_board == null && BoardManager.Instance != null)
        {
            m_board = BoardManager.Instance;
        }

        if (m_board != null)
        { 
            m_army1X = m_board.leftBound.position.x - 1.2f;
            m_army2X = m_board.rightBound.position.x + 1.2f;
        }
    }

    // grab the stats for the given group and combo level
    public static Stats GetStats(UnitClass in_class, int in_level, int in_combo, UnitControl in_control = UnitControl.Player, bool hero = false)
    {
        // setup the base stats
        UnitStatData statData = m_unitStats[m_classToStats[(int)in_class + (hero ? m_heroAdd : 0)]];
        // Number of levels above the base level, so level 1 adds no growth and level 30 adds 29
        // steps for the stats that grow every level.
        int difLvl = in_level - 1;
        // Starts from the level 1 values of the column that m_classToStats selects. A hero lookup
        // adds m_heroAdd to the class value first. in_combo is only recorded on the result and
        // changes no other value here.
        Stats stats = GetBaseStats(statData);
        stats.m_comboLevel = in_combo;
        stats.m_level = in_level;
        stats.m_control = in_control;

        // if the unit is not base level
        if (in_level != 1)
        {
            // use their growth value to determine what it is now
            stats.m_attack += statData.attackDamageM * difLvl;
            // The grown maximum health is also copied into current health, so a unit built here
            // always starts at full health.
            stats.m_healthM += statData.healthM * difLvl;
            stats.m_health = stats.m_healthM;
            stats.m_areaOfEffect += statData.areaofeffectM * difLvl;
            stats.m_accuracy += statData.accuracyM * difLvl;
            stats.m_wisdom += statData.wisdomM * difLvl;

            // grab the base values
            float moveSpeed = stats.m_moveSpeed.value, atkSpeed = stats.m_attackSpeed.value;

            // increase every 2nd level
            if (in_level % 2 == 0)
            {
                // Movement and range grow in pairs of levels. An even level adds difLvl steps, and
                // the odd level after it adds difLvl - 1 steps, which is the same amount. For
                // example, levels 6 and 7 both add 5 times the growth, and level 8 adds 7.
                moveSpeed += statData.movementSpeedM * difLvl;
                stats.m_moveSpeed.SetValue(moveSpeed);
                stats.m_attackDistance += statData.attackRangeM * difLvl;
            }
            else if (in_level != 1)
            {
                moveSpeed += statData.movementSpeedM * (difLvl - 1);
                stats.m_moveSpeed.SetValue(moveSpeed);
                stats.m_attackDistance += statData.attackRangeM * (difLvl - 1);
            }

            // increase every 5th level
            if (in_level % 5 == 0)
            {
                // Attack speed grows in blocks of five levels. Levels 1 to 4 add nothing, levels 5
                // to 9 add 4 steps, and levels 10 to 14 add 9 steps. For example, level 7 gives 7
                // % 5 = 2 and then Max(0, 6 - 2) = 4 steps.
                atkSpeed += statData.attackSpeedM * difLvl;
                stats.m_attackSpeed.SetValue(atkSpeed);
            }
            else
            {
                // Mathf.Max keeps the step count at zero for levels 2 to 4, where difLvl - level %
                // 5 would be negative. At level 3, for example, 2 - 3 = -1 is clamped to 0.
                atkSpeed += statData.attackSpeedM * Mathf.Max(0, difLvl - in_level % 5);
                stats.m_attackSpeed.SetValue(atkSpeed);
            }
        }

        return stats;
    }

    /// <summary>
    /// Copies the level 1 fields of a sheet column into a fresh Stats, with level and combo level
    /// both 1. Health and maximum health start equal, and the attack type is chosen from the class.
    /// </summary>
    private static Stats GetBaseStats(UnitStatData statData)
    {
        var stats = new Stats();

        stats.m_level = 1;
        stats.m_comboLevel = 1;
        stats.m_class = statData.unitClass;

        stats.m_healthM = statData.health;
        stats.m_health = statData.health;
        stats.m_attack = statData.attackDamage;
        stats.m_attackDistance = statData.attackRange;
        stats.m_areaOfEffect = statData.areaofeffect;
        stats.m_accuracy = statData.accuracy;
        stats.m_wisdom = statData.wisdom;

        stats.m_moveSpeed.SetValue(statData.movementSpeed);
        stats.m_attackSpeed.SetValue(statData.attackSpeed);

        // Only Archer and Thrower are ranged. Every other class, including the bosses and any
        // unlisted value, falls through to melee.
        switch (stats.m_class)
        {
            case UnitClass.Swordman:
                stats.m_attackType = AttackType.Melee;
                break;
            case UnitClass.Archer:
                stats.m_attackType = AttackType.Ranged;
                break;
            case UnitClass.Infantry:
                stats.m_attackType = AttackType.Melee;
                break;
            case UnitClass.Thrower:
                stats.m_attackType = AttackType.Ranged;
                break;
            case UnitClass.Heavy:
                stats.m_attackType = AttackType.Melee;
                break;
            case UnitClass.Lancer:
                stats.m_attackType = AttackType.Melee;
                break;
            case UnitClass.HeroUnitClassCount:
                stats.m_attackType = AttackType.Melee;
                break;
            default:
                stats.m_attackType = AttackType.Melee;
                break;
        }

        return stats;
    }

    /// <summary>
    /// Returns 0 for any level at or above the cap, so a maxed unit reports no upgrade cost.
    /// Otherwise it reads row lvl of m_levelCosts, taking column 1 for medallions and column 0
    /// otherwise, through the static Instance, which must be set.
    /// </summary>
    public static int LevelToUpgrade(int lvl, bool inMedallions)
    {
        if (lvl >= UnitManager.MAX_LEVEL)
        {
            return 0;
        }

        int idx = inMedallions ? 1 : 0;

        return UnitManager.Instance.m_levelCosts[lvl, idx];
    }

    /// <summary>
    /// Returns the lowest-valued class whose bit is set in the attacker's strengths mask, or None
    /// when no bit below HeroUnitClassCount is set. The Skeleton bit, stored at HeroUnitClassCount,
    /// is never returned.
    /// </summary>
    public static UnitClass GetStrongAgainst(UnitClass assailantUnitClass, bool hero = false)
    {
        int indexInUnitStatTable = m_classToStats[(int)assailantUnitClass + (hero ? m_heroAdd : 0)];
        UnitClass ret = UnitClass.None;
        for (int iStrong = 0; iStrong < (int)UnitClass.HeroUnitClassCount; ++iStrong)
        {
            if ((m_unitStats[indexInUnitStatTable].unitClassStrengthsBitMask & (1 << iStrong)) != 0)
            {
                ret = (UnitClass)iStrong;
                break;
            }
        }

        return ret;
    }

    /// <summary>
    /// Tests the single bit at the victim's class value in the attacker's strengths mask. A hero
    /// attacker uses its hero column through the m_heroAdd offset.
    /// </summary>
    public static bool IsUnitStrongAgainst(UnitClass assailantUnitClass, UnitClass victimUnitClass, bool assailantHero = false)
    {
        bool ret = false;

        int indexInUnitStatTable = m_classToStats[(int)assailantUnitClass + (assailantHero ? m_heroAdd : 0)];

        int iMask = 1 << (int)victimUnitClass;
        ret = ((m_unitStats[indexInUnitStatTable].unitClassStrengthsBitMask & iMask) != 0);

        return ret;
    }

    /// <summary>
    /// Same bit test as IsUnitStrongAgainst, but against the weaknesses mask that the Class
    /// Weaknesses section fills.
    /// </summary>
    public static bool IsUnitWeakAgainst(UnitClass assailantUnitClass, UnitClass victimUnitClass, bool assailantHero = false)
    {
        bool ret = false;

        int indexInUnitStatTable = m_classToStats[(int)assailantUnitClass + (assailantHero ? m_heroAdd : 0)];

        int iMask = 1 << (int)victimUnitClass;
        ret = ((m_unitStats[indexInUnitStatTable].unitClassWeaknessesBitMask & iMask) != 0);

        return ret;
    }
    
    /// <summary>
    /// Lower-cases the input first, so the sheet's spelling case does not matter. Both swordsman
    /// spellings map to Swordman, and unknown names log a warning and return None instead of
    /// throwing.
    /// </summary>
    public static UnitClass stringToClass(string s)
    {
        s = s.ToLower();
        switch(s)
        {
            case "swordsman":
            case "swordman":
                return UnitClass.Swordman;
            case "heavy":
                return UnitClass.Heavy;
            case "archer":
                return UnitClass.Archer;
            case "lancer":
                return UnitClass.Lancer;
            case "thrower":
                return UnitClass.Thrower;
            case "infantry":
                return UnitClass.Infantry;
            // The skeleton name maps to the HeroUnitClassCount value, which is the same slot
            // ReadStats uses for the Skeleton row's mask bit.
            case "skeleton":
                return UnitClass.HeroUnitClassCount;
            case "bosshammerhead":
                return UnitClass.BossHammerHead;
            case "bosshighshaman":
                return UnitClass.BossHighShaman;
            case "bosssiegetower":
                return UnitClass.BossSiegeTower;
            case "bossspikybeast":
                return UnitClass.BossSpikyBeast;
            case "bosswarlord":
                return UnitClass.BossWarlord;
            case "none":
                return UnitClass.None;
            default:
                TDebug.LogWarning("Cannot convert string " + s + " to a unit class");
                return UnitClass.None;
        }
    }
    #endregion

    #region Methods - SheetFetcher

    // called when stat sheet has been read
    private void ReadStats(string[][] data)
    {
        // Tracks the sheet section currently being read: -1 before any header, 0 for base stats, 1
        // for growth, 2 for strengths and 3 for weaknesses. Stat and class rows apply only in the
        // sections that match them, and are ignored anywhere else.
        int type = -1;

        // loop through the data
        for (int i = 0; i < data.Length; ++i)
        {
            // Empty rows are skipped. Each other row is treated as a section header or a labelled
            // data row according to its first cell.
            if (data[i].Length > 0)
            {
                switch (data[i][0])
                {
                    // The header row sets the column layout for everything after it. Column j
                    // becomes m_unitStats[j - 1], so this row must come before any data rows and
                    // every data row must use the same column order.
                    case "Base Stats":
                        type = 0;
                        m_unitStats = new UnitStatData[data[i].Length - 1];
                        m_classToStats = new int[m_unitStats.Length];
                        // Hero columns are stored after the regular ones, offset by the count
                        // beyond HeroUnitClassCount. For example, 12 columns with a class count of
                        // 6 give an offset of 6, so a hero Archer column lands at class value plus
                        // 6 in m_classToStats.
                        m_heroAdd = m_unitStats.Length - (int)UnitClass.HeroUnitClassCount;
                        for (int j = 1; j < data[i].Length; ++j)
                        {
                            string unitClassStr = data[i][j];
                            int heroAdd = 0;
                            if (unitClassStr.Contains("Hero"))
                            {
                                heroAdd = m_heroAdd;
                                // Strips the first four characters, which assumes the hero marker
                                // is a prefix of the column name. The remainder is then parsed as
                                // an ordinary class name.
                                unitClassStr = unitClassStr.Remove(0, 4);
                            }

                            UnitClass unitClass = stringToClass(unitClassStr);
                            m_unitStats[j - 1] = new UnitStatData();
                            m_unitStats[j - 1].unitClass = unitClass;
                            // Classes that get no column keep the default 0 in m_classToStats, so
                            // a lookup for them reads the first column.
                            m_classToStats[(int)unitClass + heroAdd] = j - 1;
                        }
                        break;
                    case "Stat Growth":
                        type = 1;
                        break;
                    case "Class Strengths":
                        type = 2;
                        break;
                    case "Class Weaknesses":
                        type = 3;
                        break;
                    default:
                        switch (data[i][0])
                        {
                            #region Stat
                            case "Movement Speed":
                                if (type == 0)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        // float.Parse throws on a non-numeric cell, which aborts
                                        // the whole read before LoadMaxAttributes runs.
                                        m_unitStats[j - 1].movementSpeed = float.Parse(data[i][j]);
                                    }
                                }
                                else if (type == 1)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].movementSpeedM = float.Parse(data[i][j]);
                                    }
                                }
                                break;
                            case "Attack Speed":
                                if (type == 0)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].attackSpeed = float.Parse(data[i][j]);
                                    }
                                }
                                else if (type == 1)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].attackSpeedM = float.Parse(data[i][j]);
                                    }
                                }
                                break;
                            case "Attack Damage":
                                if (type == 0)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].attackDamage = float.Parse(data[i][j]);
                                    }
                                }
                                else if (type == 1)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].attackDamageM = float.Parse(data[i][j]);
                                    }
                                }
                                break;
                            case "Health":
                                if (type == 0)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].health = float.Parse(data[i][j]);
                                    }
                                }
                                else if (type == 1)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].healthM = float.Parse(data[i][j]);
                                    }
                                }
                                break;
                            case "Range":
                                if (type == 0)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].attackRange = float.Parse(data[i][j]);
                                    }
                                }
                                else if (type == 1)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].attackRangeM = float.Parse(data[i][j]);
                                    }
                                }
                                break;
                            case "Area of effect":
                                if (type == 0)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].areaofeffect = float.Parse(data[i][j]);
                                    }
                                }
                                else if (type == 1)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].areaofeffectM = float.Parse(data[i][j]);
                                    }
                                }
                                break;
                            case "Accuracy":
                                if (type == 0)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].accuracy = float.Parse(data[i][j]);
                                    }
                                }
                                else if (type == 1)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].accuracyM = float.Parse(data[i][j]);
                                    }
                                }
                                break;
                            case "Wisdom":
                                if (type == 0)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].wisdom = float.Parse(data[i][j]);
                                    }
                                }
                                else if (type == 1)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].wisdomM = float.Parse(data[i][j]);
                                    }
                                }
                                break;
                            #endregion Stat
                            #region ClassStrength
                            case "Swordman":
                                int maskValSw = (int)UnitClass.Swordman;
                                if (type == 2)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        // The cell is floored and shifted to the victim class's
                                        // bit, then ORed in, so a cell of 1 sets that bit and a
                                        // cell of 0 leaves the mask unchanged. Each class row adds
                                        // its own bit.
                                        m_unitStats[j-1].unitClassStrengthsBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValSw;
                                    }
                                }
                                else if (type == 3)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassWeaknessesBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValSw;
                                    }
                                }
                                break;
                            case "Heavy":
                                int maskValHe = (int)UnitClass.Heavy;
                                if (type == 2)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassStrengthsBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValHe;
                                    }
                                }
                                else if (type == 3)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassWeaknessesBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValHe;
                                    }
                                }
                                break;
                            case "Archer":
                                int maskValAr = (int)UnitClass.Archer;
                                if (type == 2)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassStrengthsBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValAr;
                                    }
                                }
                                else if (type == 3)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassWeaknessesBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValAr;
                                    }
                                }
                                break;
                            case "Lancer":
                                int maskValLa = (int)UnitClass.Lancer;
                                if (type == 2)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassStrengthsBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValLa;
                                    }
                                }
                                else if (type == 3)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassWeaknessesBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValLa;
                                    }
                                }
                                break;
                            case "Thrower":
                                int maskValTh = (int)UnitClass.Thrower;
                                if (type == 2)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassStrengthsBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValTh;
                                    }
                                }
                                else if (type == 3)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassWeaknessesBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValTh;
                                    }
                                }
                                break;
                            case "Infantry":
                                int maskValIn = (int)UnitClass.Infantry;
                                if (type == 2)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassStrengthsBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValIn;
                                    }
                                }
                                else if (type == 3)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassWeaknessesBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValIn;
                                    }
                                }
                                break;
                            case "Skeleton":
                                // The Skeleton row uses the HeroUnitClassCount value as its bit,
                                // one past the range that GetStrongAgainst scans.
                                int maskValSk = (int)UnitClass.HeroUnitClassCount;
                                if (type == 2)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassStrengthsBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValSk;
                                    }
                                }
                                else if (type == 3)
                                {
                                    for (int j = 1; j < data[i].Length; ++j)
                                    {
                                        m_unitStats[j - 1].unitClassWeaknessesBitMask |= Mathf.FloorToInt(float.Parse(data[i][j])) << maskValSk;
                                    }
                                }
                                break;
                            #endregion ClassStrength
                        }
                        break;
                }
            }
        }

        // Runs after the whole sheet is parsed, because it calls GetStats for each hero class and
        // needs both base values and growth in place.
        LoadMaxAttributes();
    }

    // called when level sheet has been read
    private void ReadLevels(string[][] data)
    {
        // Row i fills m_levelCosts[i, ...], so the sheet can have at most MaxLevel rows, and each
        // row needs both a normal-cost cell and a medallion-cost cell.
        int lvls = data.Length;

        for (int i = 0; i < lvls; ++i)
        {
            if (data[i].Length > 0)
            {
                // Floors parsed floats, so a cell like 150.9 is stored as 150.
                m_levelCosts[i, 0] = Mathf.FloorToInt(float.Parse(data[i][0]));
                m_levelCosts[i, 1] = Mathf.FloorToInt(float.Parse(data[i][1]));
            }
        }
    }
    #endregion
    
    private void LoadMaxAttributes()
    {
        Stats st = null;
        // Checks every class value below HeroUnitClassCount as a hero at the level cap with combo
        // 3, using each class's hero column through m_heroAdd.
        int unitCount = (int)UnitClass.HeroUnitClassCount;
        int atkIndex = 0;
        int atkSpeedIndex = 1;
        int healthIndex = 2;
        int speedIndex = 3;
        int rangeIndex = 4;
        int wisdomIndex = 5;
        int accuracyIndex = 6;

        UnitClass cl = UnitClass.None;
        for (int i = 0; i < unitCount; i++)
        {
            cl = (UnitClass)i;
            st = GetStats(cl, this.MaxLevel, 3, UnitControl.Player, true);
            // Keeps the highest value seen so far in each slot, so each ceiling ends up as the
            // best stat among all hero classes at maximum level.
            m_maxStatValues[atkIndex] = Mathf.Max(m_maxStatValues[atkIndex], st.m_attack);
            m_maxStatValues[atkSpeedIndex] = Mathf.Max(m_maxStatValues[atkSpeedIndex], st.m_attackSpeed.value);
            m_maxStatValues[healthIndex] = Mathf.Max(m_maxStatValues[healthIndex], st.m_health);
            m_maxStatValues[speedIndex] = Mathf.Max(m_maxStatValues[speedIndex], st.m_moveSpeed.value);
            m_maxStatValues[rangeIndex] = Mathf.Max(m_maxStatValues[rangeIndex], st.m_attackDistance);
            m_maxStatValues[wisdomIndex] = Mathf.Max(m_maxStatValues[wisdomIndex], st.m_wisdom);
            m_maxStatValues[accuracyIndex] = Mathf.Max(m_maxStatValues[accuracyIndex], st.m_accuracy);
        }
    }
}

/*
 * Runs a match-three gem board in Unity. It builds an 8 by 8 grid of pooled gems, reads taps and
 * swipes to swap neighbouring gems, finds matching lines, clears them and refills the board from
 * the side gems fall from. Each cleared combo becomes events for unit spawns, gold, medallions and
 * buffs. Update drives each frame in order: it pumps events, ticks gems, resolves queued combos
 * when allowed, then handles special gems, refill, input and the state machine. Gems live in a
 * flat array indexed by row times columns plus column, and also in the named lists of gemLists
 * ("used", "move", "check", colour and special lists), which the refill, combo and scramble code
 * share. The state moves from Initializing through Preparing, Playing and Concluding to Inactive
 * through ChangeState, driven by events and by the timer or the move count.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Briteto;
using Random = UnityEngine.Random;
using Event = Briteto.Event;

public class BoardManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so once the board object is destroyed other scripts
    /// read null rather than a dead component.
    /// </summary>
    public static BoardManager Instance { get; private set; }

    /// <summary>
    /// comboSpree wraps back by this amount once it passes it, so an eleventh combo in a row turns
    /// comboSpree from 11 to 1, while accumComboSpree keeps counting for the display.
    /// </summary>
    private const int MAX_COMBO_SPREE               = 10;
    /// <summary>
    /// AddComboSpree makes the player's army cheer whenever accumComboSpree is an exact multiple of
    /// this, so at spree 10, 20, 30 and so on.
    /// </summary>
    private const int NARRATOR_COMMENT_COMBO_SPREE  = 10;
    /// <summary>
    /// Seconds without a combo before a hint gem is highlighted; ResetHighlights and entering
    /// Playing set nextHighlight to now plus this value.
    /// </summary>
    private const float HELP_TIMER                  = 3.0f;
    /// <summary>
    /// Minimum swipe distance passed to the direction helper in UpdateInput; UpdateState also
    /// compares the seconds left against this value, so the end-of-board music starts at 20 seconds
    /// remaining.
    /// </summary>
    private const float INPUT_SENSITIVITY           = 20f;
    /// <summary>
    /// A combo landing within this many seconds of the previous one extends the spree;
    /// AddComboSpree also pushes the next hint this far out.
    /// </summary>
    private const float COMBO_SPREE_TIME            = 3f;
    /// <summary>
    /// Gap added to a gem's width or height when CreateBoard and ProcessBombGems work out cell
    /// positions.
    /// </summary>
    public float gemSpacer;

    /// <summary>
    /// The first four values are used as the integers 0 to 3: ChangeDirection steps through them
    /// with modulo 4, and the spinner angle is -90 times the value. Column and Row are never
    /// falling directions; the combo scanners use them to look both ways along a column or a row.
    /// </summary>
    public enum FallDirection
    {
        North,
        East,
        South,
        West,
        Column,
        Row,
    }

    /// <summary>
    /// Rewards an advert offer can grant. None is -1 so Count equals the number of real rewards;
    /// CreateImpulseAdOffer picks one and ApplyGemboardAdvertisementReward applies it.
    /// </summary>
    private enum ImpulseAdReward
    {
        None = -1,
        UnitBuff,
        GoldMultiplier,
        AddHero,
        ExtraTimeMoves,
        IncreaseUnitCap,
        Count
    }
    
    /// <summary>
    /// Board life cycle. ChangeState runs each state's exit and entry steps, and UpdateState runs
    /// the per-frame work of the current one.
    /// </summary>
    private enum State
    {
        Initializing,
        Preparing,
        Playing,
        Concluding,
        Inactive,
    }

    /// <summary>
    /// GetComboType only ever returns Horizontal or Veritical, and Process4Combo uses that to pick
    /// which line to clear.
    /// </summary>
    private enum ComboType
    {
        None,
        Horizontal,
        Veritical,
        TorL,
        T,
        L,
    }

    /// <summary>
    /// Rainbow gems created on this board, capped by rainbowLimit in CanUseType; ProcessCombo
    /// declares a local of the same name that hides this field inside that method.
    /// </summary>
    private int rainbowCount    = 0;
    /// <summary>
    /// Medallion gems created on this board; CanUseSubType refuses new ones once this reaches
    /// medallionMax.
    /// </summary>
    private int medallionCount  = 0;

    /// <summary>
    /// Changed only through SetGoldRush. While true, each cleared combo pays gold in ProcessCombo
    /// and player combo events no longer count toward the army cap.
    /// </summary>
    public bool isGoldRush      = false;

    // Timers and Counters
    private float boardTime     = 0;
    /// <summary>
    /// Absolute Time.time at which a timed round ends, set on entering Playing; AddTime pushes it
    /// later.
    /// </summary>
    private float timer         = 0;
    /// <summary>
    /// Last whole number handed to CheckTimerDisplay, so the beep and pulse fire only when the
    /// shown value changes rather than every frame.
    /// </summary>
    private float lastTimeLeft  = 0;

    // Stat Variables
    public int usedMoves = 0;
    public Transform leftBound;
    public Transform rightBound;

    /// <summary>
    /// Named working lists shared by the refill, combo and special-gem code. Awake creates every
    /// key; code that indexes this dictionary directly throws on a missing key, while GetGemList
    /// only warns.
    /// </summary>
    private Dictionary<string, List<BattleGem>> gemLists    = new Dictionary<string, List<BattleGem>>();
    /// <summary>
    /// Five selection slots filled by SelectGem: the pressed gem, then its left, right, upper and
    /// lower neighbours, each paired with the cacheSelectedGemEfx entry of the same index.
    /// </summary>
    private BattleGem[] selectedGems                        = new BattleGem[5];

    /* Board Variables */
    private int rows    = 8;
    /// <summary>
    /// The grid is 8 by 8; Awake and CreateBoard size their arrays from rows and columns, while the
    /// per-gem loop in Update uses the literal 64.
    /// </summary>
    private int columns = 8;

    /// <summary>
    /// -1 in either means nothing is selected, and TrySwapGems refuses to swap in that case.
    /// </summary>
    private int selectedRow         = -1;
    private int selectedColumn      = -1;
    /// <summary>
    /// Index into the "highlight" list of the gem currently showing a hint, or -1 when no hint is
    /// shown.
    /// </summary>
    private int highlightIndex      = -1;

    /// <summary>
    /// Screen position at the moment of the press; on each frame the button is held, UpdateInput
    /// compares it with the current position to find the swipe direction.
    /// </summary>
    private Vector3 mouseDown       = Vector3.zero;
    private Vector3 mouseUp         = Vector3.zero;

    /// <summary>
    /// CreateBoard replaces this with -29 before any gem is placed; effects are placed at small
    /// offsets from it.
    /// </summary>
    private float zPos              = -0.1f;

    // Other script variables
    private bool initalized         = false;
    /// <summary>
    /// Raised when the gate animation finishes during Concluding; UpdateState then also waits for
    /// the time-up popup to leave the hierarchy before moving to Inactive.
    /// </summary>
    private bool pendingStateChange = false;
    private State curState          = State.Initializing;
    /// <summary>
    /// One zone per cell, indexed like gems; a hole zone never holds a gem, and bombs turn zones
    /// into holes during play.
    /// </summary>
    private BoardZone[] zones;
    /// <summary>
    /// Flat grid indexed by KeyFromCoords; null marks a hole or a cell whose gem a bomb destroyed.
    /// </summary>
    private BattleGem[] gems;
    /// <summary>
    /// Pooled gem kept off the grid as scratch space: SetTempGem copies a gem's data into it for
    /// simulated swaps, and GemDataSwap uses it as the temporary. OnDestroy returns it to the pool.
    /// </summary>
    private BattleGem spareGem;

    // Sprite and Rendering objects
    private MeshRenderer background;
    private GemBoardSpriteManager boardSprites;

    private UnityEngine.Animator boardCover;
    private UnityEngine.Animator boardStatues;
    private UnityEngine.Animator boardLock;
    private UnityEngine.Animator scramblePopup;
    private UnityEngine.Animator noTimePopup;

    private UnityEngine.GameObject goldRushPopup;
    private UnityEngine.GameObject goldRushGlimmer;

    /// <summary>
    /// Rotated to show the current fall direction; it is only active on boards with
    /// directionOnMatch.
    /// </summary>
    private Transform directionSpinner;

    /// <summary>
    /// Public, but Awake overwrites it with the pause button found under the dragon statue.
    /// </summary>
    public tk2dUIItem pauseButton;

    private Animator boardPanelLeft;
    private Animator boardPanelRight;
    private tk2dTextMesh goldDisplay;
    private tk2dTextMesh medallionDisplay;
    private tk2dTextMesh buffDisplay;
    private tk2dTextMesh display;
    /// <summary>
    /// Shows the countdown on the board itself only while fewer than ten seconds remain; otherwise
    /// UpdateState keeps it empty.
    /// </summary>
    public tk2dTextMesh boardDisplay;
    private tk2dTextMesh comboDisplay;

    // Score Stuff
    private int accuGold        = 0;
    /// <summary>
    /// accuGold, accuMedallion and accuBuff total what this board has earned; entering Concluding
    /// sends each of them as an event once.
    /// </summary>
    private int accuMedallion   = 0;
    private int accuBuff        = 0;

    /*  BattleGem movement variables  */
    private int[,] gemsInColumn;
    /// <summary>
    /// Like gemsInColumn, each entry holds three ints: [i,0] counts gems queued to re-enter that
    /// line from off the board, and [i,1] and [i,2] are a low and a high bound around the cells
    /// that were cleared. Awake starts them at 0, the size and 0, and MoveGem resets the bounds
    /// when the count returns to 0.
    /// </summary>
    private int[,] gemsInRow;
    /// <summary>
    /// Number of swap and fall coroutines still running; with inputLimit set, CanInput refuses
    /// input while this is above zero.
    /// </summary>
    private int movingGems      = 0;

    /// <summary>
    /// Top edge of row 0 and left edge of column 0, half a gem from their centres; GetGemAtPos
    /// measures cell bands from these.
    /// </summary>
    private float rowStart      = 0;
    private float columnStart   = 0;
    /// <summary>
    /// Local y of each row and local x of each column, filled in CreateBoard and read by the refill
    /// and falling code.
    /// </summary>
    private float[] rowPositions;
    private float[] columnPositions;
    /// <summary>
    /// Spacing from row 0 to row 1. It is also used as the horizontal step in GetGemAtPos and to
    /// stack refill gems off the sides of the board.
    /// </summary>
    private float rowDistance   = 0;

    /// <summary>
    /// Absolute time until which Update skips its special, refill, input and state steps after a 4
    /// or 5 combo, so the line explosions play before gems fall; 0 means no hold.
    /// </summary>
    private float hangTimer     = 0;

    // Combo Spree
    private bool comboToggle    = false;

    /// <summary>
    /// Time of the last combo; comboShakeTime is 1.5 s after it and comboExpireTime is
    /// COMBO_SPREE_TIME after it.
    /// </summary>
    private float lastComboTime     = 0;
    /// <summary>
    /// When this passes without a new combo, UpdateState shakes the combo panel once, and
    /// comboToggle stops the shake from repeating.
    /// </summary>
    private float comboShakeTime    = 0;
    /// <summary>
    /// 0 means no spree is running, which lets AddComboSpree treat the next combo as a continuation
    /// instead of a break.
    /// </summary>
    private float comboExpireTime   = 0;
    private int comboSpree          = 0;
    /// <summary>
    /// Total combos in the current spree, shown on the right panel; unlike comboSpree it does not
    /// wrap at MAX_COMBO_SPREE.
    /// </summary>
    private int accumComboSpree     = 0;
    /// <summary>
    /// Grows by 0.2 per combo in a spree and is passed to each gem's Explode; BreakComboSpree
    /// resets it to 0.
    /// </summary>
    private float pitchCount        = 0f;

    // Combo checker
    private bool checkForCombos         = false;
    /// <summary>
    /// Absolute time of the next hint; 0 switches hints off until ResetHighlights or AddComboSpree
    /// sets it again.
    /// </summary>
    private float nextHighlight         = 0;
    /// <summary>
    /// Per-cell hole flags from the battle, indexed like gems; null when the battle uses no holes.
    /// </summary>
    private bool[] holes;

    /// <summary>
    /// Boards with this flag turn the fall direction after each successful swap and make the centre
    /// 2 by 2 cells holes.
    /// </summary>
    private bool directionOnMatch = false;
    /// <summary>
    /// Set by a successful swap; Update applies ChangeDirection only once combos, moving gems and
    /// used gems have all cleared.
    /// </summary>
    private bool pendingDirChange = false;
    /// <summary>
    /// Raised when a swap completes or a falling gem settles; in the inputLimit path Update then
    /// runs one pass over the "check" list.
    /// </summary>
    private bool shouldCheckCombos = false;

    /// <summary>
    /// Set when a gold rush starts; UpdateState plays the gold rush sound once more when under one
    /// second remains, then clears it.
    /// </summary>
    private bool endGoldRushAudio = false;
    /// <summary>
    /// Cleared once the end music has started, so it plays once per Playing state.
    /// </summary>
    private bool endGemboardMusic = true;
    private ImpulseAdReward activeImpulseAdReward = ImpulseAdReward.None;
    /// <summary>
    /// Amount of the pending advert reward; for AddHero it is a bitmask with bit n set for
    /// UnitClass value n.
    /// </summary>
    private int impulseAdBonus = 1;

    /// <summary>
    /// Multiplies every AddGold amount; only the gold advert reward changes it from 1.
    /// </summary>
    private int boardGoldMultiplier = 1;
    
    // Goo
    private bool spreadGoo           = false;

    // Scramble Timer - for long scramble checks
    private bool isBoardScrambling  = false;

    /// <summary>
    /// Player combo events counted in UpdateEvents outside gold rush; reaching ArmyLimit starts a
    /// gold rush, and ProcessCombo stops spawning unit icons at that point.
    /// </summary>
    private int spawnedUnits = 0;
    /// <summary>
    /// Local position of the centre of cell (0,0); x grows with the column and y falls with the row
    /// from here.
    /// </summary>
    public UnityEngine.Vector2 gemOffset = UnityEngine.Vector2.zero;

    /* Match variables */
    public Briteto.eDirection matchDir     = Briteto.eDirection.None;
    /// <summary>
    /// When not null, only gems whose key appears in this array can be pressed; Start clears it.
    /// </summary>
    public int[] selectIndexFilter;

    /* Battle Variables */
    public FallDirection fallDirection   = FallDirection.South;
    /// <summary>
    /// timeLimit caps how many time gems may be created over the whole board, counted by timeCount,
    /// and timeMax caps how many may be on the board at once.
    /// </summary>
    public int timeLimit                 = 1;
    public int timeMax                   = 1;
    public int timeCount                 = 1;
    public int goldLimit                 = 1;
    /// <summary>
    /// Gems from a double rainbow blast whose delayed explode callback has not yet run; while this
    /// is above 0 the refill and the inputLimit combo pass wait.
    /// </summary>
    private int doubleRainbowCount       = 0;
    public int rainbowMax                = 1;
    public int rainbowLimit              = 1;
    public int gooLimit                  = 1;
    public int frozenLimit               = 1;
    /// <summary>
    /// Range for a new frozen gem's m_matches; CanUseType truncates a roll in it and clamps the
    /// result to 0..3.
    /// </summary>
    public UnityEngine.Vector2 frozenMoves          = UnityEngine.Vector2.zero;
    public int bombLimit                 = 1;
    /// <summary>
    /// Range for a new bomb's m_moves; CanUseSubType truncates a float roll in it.
    /// </summary>
    public UnityEngine.Vector2 bombMoves            = UnityEngine.Vector2.zero;
    public int medallionLimit            = 1;
    public int medallionMax              = 1;
    public int destructibleLimit         = 1;
    public int buffLimit                 = 1;
    /// <summary>
    /// When true, combos are resolved only in frames where CanInput holds, which also blocks input
    /// while gems move. When false, Update resolves combos as soon as nothing moves, and SwapGems
    /// runs its own check for a dead board.
    /// </summary>
    public bool inputLimit               = true;
    public bool useTime                  = true;
    public float matchTime               = 60f;
    /// <summary>
    /// When true, only swaps that make a match cost a move; otherwise failed swaps cost one as
    /// well.
    /// </summary>
    public bool onlyMatches              = true;
    /// <summary>
    /// Move budget in move mode; SetupBattle loads it from the same round field as matchTime.
    /// </summary>
    public int totalMoves                = 30;

    /* First Match */
    public BattleGem[] firstMatch;
    /// <summary>
    /// Set for tutorial battles 0 to 3 until their tutorial flag is set;
    /// BoardHasPotentialCombinations then records the first hint combo in firstMatch and its
    /// direction in matchDir.
    /// </summary>
    private bool setupFirstMatch = false;

    /// <summary>
    /// Singletons cached in Start, which runs after every Awake.
    /// </summary>
    private CoroutineManager coroutineM;
    private User user;
    private Settings settings;
    private GameManager gameM;
    private PoolManager poolM;
    private Briteto.EventManager eventM;

    /*  Distribution Weights    */
    public int m_pBlue;
    /// <summary>
    /// Weights. The colour and special-type weights share one scale and the subtype weights below
    /// share another; UpdateProbability turns each group into cumulative thresholds.
    /// </summary>
    public int m_pRed;
    public int m_pYellow;
    public int m_pGreen;
    public int m_pPurple;
    public int m_pCyan;
    public int m_pTime;
    public int m_pDestructable;
    public int m_pRainbow;
    public int m_pFrozen;
    public int m_pGoo;

    /// <summary>
    /// Subtype weights; SetupBattle sets the standard weight to 50 and the others from the round.
    /// </summary>
    public int m_pStandard;
    public int m_pGold;
    public int m_pMedallion;
    public int m_pBuff;
    public int m_pBomb;

    /*  Probability For Battle  */
    private int ProbBlue;
    /// <summary>
    /// Cumulative thresholds from UpdateProbability; a roll that is below a threshold but not below
    /// the one before it picks that entry.
    /// </summary>
    private int ProbRed;
    private int ProbYellow;
    private int ProbGreen;
    private int ProbPurple;
    private int ProbCyan;
    /// <summary>
    /// Upper bound of the colour-only roll in RandomGemColour.
    /// </summary>
    private int ColorProbability;
    private int ProbTime;
    private int ProbDestructable;
    private int ProbRainbow;
    private int ProbFrozen;
    private int ProbGoo;
    /// <summary>
    /// Upper bound of the roll in RandomGemType, covering colours and special types.
    /// </summary>
    private int MaxProbability;

    private int ProbStandard;
    private int ProbGold;
    private int ProbMedallion;
    private int ProbBuff;
    private int ProbBomb;
    /// <summary>
    /// Upper bound of the roll in RandomGemSubType.
    /// </summary>
    private int MaxSubProbability;

    public UnityEngine.GameObject timerBackground;
    private UnityEngine.Animator displayAnim;

    /// <summary>
    /// -1 until ArmyLimit first reads the cap from UnitManager.
    /// </summary>
    private int _maxArmySize = -1;
    
    /// <summary>
    /// Caches the army cap on first read; a cap of 0 or less is not kept and is asked for again on
    /// the next read.
    /// </summary>
    private int ArmyLimit { get { if (_maxArmySize <= 0) { _maxArmySize = UnitManager.Instance.ArmyCap(); } return _maxArmySize; } }

    /// <summary>
    /// Five pooled selection effects taken in Start with m_canReturn off and a hide handler on
    /// ReturnDel, so they stay with the board; entering Inactive undoes both and returns them.
    /// </summary>
    private PoolObject[] cacheSelectedGemEfx = new PoolObject[5];

    /// <summary>
    /// Set by SwapGems so the bomb countdown and goo spread run once per player swap, after that
    /// swap's combos have been processed.
    /// </summary>
    private bool m_checkBombs           = false;
    private bool m_checkGoo             = false;

    /// <summary>
    /// Tutorial battles 1 to 3 set this in SetupBattle; CombosProcessed then raises some weights as
    /// combos are cleared and turns it off when done.
    /// </summary>
    private bool m_updateCombosProcessed= false;
    /// <summary>
    /// Combos processed since the board started, counted only while the flag above is on.
    /// </summary>
    private int m_combosProcessedCount  = 0;
    /// <summary>
    /// Combos found by RegisterGemCombos and queued by RegisterCombination; Update processes and
    /// clears them in one pass.
    /// </summary>
    private List<BattleGem[]> registeredCombinations = new List<BattleGem[]>();

    /// <summary>
    /// Turns each weight group into running totals so a single roll can pick an entry. With the six
    /// colours at 10 and time at 5, the thresholds run 10, 20, 30, 40, 50, 60 then 65, and a roll
    /// of 62 in RandomGemType is below 65 but not 60, giving Time. A weight of 0 repeats the
    /// previous total, so that entry can never be picked. Any change to an m_p weight needs a call
    /// here before the next roll.
    /// </summary>
    void UpdateProbability()
    {
        ProbBlue        = m_pBlue;
        ProbRed         = ProbBlue + m_pRed;
        ProbYellow      = ProbRed  + m_pYellow;
        ProbGreen       = ProbYellow + m_pGreen;
        ProbPurple      = ProbGreen + m_pPurple;
        ProbCyan        = ProbPurple + m_pCyan;
        ColorProbability= ProbCyan;
        ProbTime        = ColorProbability + m_pTime;
        ProbDestructable= ProbTime + m_pDestructable;
        ProbRainbow     = ProbDestructable + m_pRainbow;
        ProbFrozen      = ProbRainbow + m_pFrozen;
        ProbGoo         = ProbFrozen + m_pGoo;
        MaxProbability  = ProbGoo;

        ProbStandard    = m_pStandard;
        ProbGold        = ProbStandard  + m_pGold;
        ProbMedallion   = ProbGold      + m_pMedallion;
        ProbBuff        = ProbMedallion + m_pBuff;
        ProbBomb        = ProbBuff      + m_pBomb;
        MaxSubProbability = ProbBomb;
    }

    /// <summary>
    /// Called in Start after CreateBoard, so goo and frozen gems can appear only in the starting
    /// layout and never in refills; the recompute is skipped when both weights are already 0.
    /// </summary>
    void CleanupProbability()
    {
        if(m_pGoo > 0 || m_pFrozen >0)
        {
            m_pGoo = 0;
            m_pFrozen = 0;
            UpdateProbability();
        }
    }

    /// <summary>
    /// Caches child objects by their hierarchy names and resets the counters and lists. A missing
    /// child makes FindChild return null and the chained GetComponent then throws, so the child
    /// names here must match the board's hierarchy.
    /// </summary>
    void Awake()
    {
        BoardManager.Instance = this;
        Transform board = transform.FindChild("Board");

        background      = transform.FindChild("Sprite - Background").GetComponent<MeshRenderer>();
        boardSprites    = board.FindChild("Gem Board").GetComponent<GemBoardSpriteManager>();
        boardCover      = board.FindChild("Gem Board Gate").GetComponent<Animator>();
        boardLock       = board.FindChild("Gem Board Gate").FindChild("BoardGate_Lock").GetComponent<Animator>();
        boardStatues    = board.FindChild("BoardStatues").GetComponent<Animator>();
        pauseButton     = boardStatues.transform.FindChild("Statue_Dragon").FindChild("Button_Pause").GetComponent<tk2dUIItem>();

        goldRushPopup   = board.FindChild("Gold Rush").FindChild("GoldRush").gameObject;
        goldRushGlimmer = board.FindChild("Gold Rush").FindChild("GoldRush_BoardBling").gameObject;

        // timerBackground is a public field, so it has to be assigned before Awake runs.
        displayAnim     = timerBackground.GetComponent<Animator>();
        display         = timerBackground.transform.FindChild("Text - Timer").GetComponent<tk2dTextMesh>();

        scramblePopup   = board.FindChild("ScrambleBoard").GetComponent<Animator>();
        noTimePopup     = board.FindChild("TimeUp").GetComponent<Animator>();

        boardPanelLeft  = board.FindChild("ComboPanel_Left").GetComponent<Animator>();
        boardPanelRight = board.FindChild("ComboPanel_Right").GetComponent<Animator>();

        goldDisplay     = boardPanelLeft.transform.GetChild(0).FindChild("goldtext").GetComponent<tk2dTextMesh>();
        medallionDisplay= boardPanelLeft.transform.GetChild(0).FindChild("medalliontext").GetComponent<tk2dTextMesh>();
        buffDisplay     = boardPanelLeft.transform.GetChild(0).FindChild("bufftext").GetComponent<tk2dTextMesh>();
        comboDisplay    = boardPanelRight.transform.GetChild(0).FindChild("combo").GetComponent<tk2dTextMesh>();

        directionSpinner = transform.FindChild("Board_DirectionSpinner");
        
        goldDisplay.text    = "0";
        medallionDisplay.text = "0";
        buffDisplay.text    = "0";

        // Gems
        gemsInColumn    = new int[columns, 3];
        gemsInRow       = new int[rows, 3];

        // One loop fills both tables by running to the larger dimension; each entry starts with no
        // queued gems, its low bound at the size and its high bound at 0.
        int loop = columns > rows ? columns : rows;
        for(int i = 0; i < loop; i++)
        {
            if(i < columns)
            {
                gemsInColumn[i, 0] = 0;
                gemsInColumn[i, 1] = columns;
                gemsInColumn[i, 2] = 0;
            }
            if(i < rows)
            {
                gemsInRow[i, 0] = 0;
                gemsInRow[i, 1] = rows;
                gemsInRow[i, 2] = 0;
            }
        }

        // Panels, statues and popups start hidden; ChangeState and the pause events show them.
        boardPanelLeft.gameObject.SetActive(false);
        boardPanelRight.gameObject.SetActive(false);
        boardStatues.gameObject.SetActive(false);
        goldRushPopup.gameObject.SetActive(false);
        goldRushGlimmer.gameObject.SetActive(false);

        scramblePopup.gameObject.SetActive(false);
        noTimePopup.gameObject.SetActive(false);

        // These keys are used throughout; ScrambleBoard builds colour keys from the lower-cased
        // GemType name, so the colour keys must match those names.
        gemLists.Add("move", new List<BattleGem>());
        gemLists.Add("used", new List<BattleGem>());

        gemLists.Add("highlight", new List<BattleGem>());

        gemLists.Add("time", new List<BattleGem>());
        gemLists.Add("destructible", new List<BattleGem>());
        gemLists.Add("rainbow", new List<BattleGem>());
        gemLists.Add("buff", new List<BattleGem>());
        gemLists.Add("medallion", new List<BattleGem>());
        gemLists.Add("gold", new List<BattleGem>());
        gemLists.Add("check", new List<BattleGem>());

        gemLists.Add("frozen", new List<BattleGem>());
        gemLists.Add("goo", new List<BattleGem>());
        gemLists.Add("bomb", new List<BattleGem>());

        gemLists.Add("red", new List<BattleGem>());
        gemLists.Add("green", new List<BattleGem>());
        gemLists.Add("blue", new List<BattleGem>());
        gemLists.Add("yellow", new List<BattleGem>());
        gemLists.Add("purple", new List<BattleGem>());
        gemLists.Add("orange", new List<BattleGem>());
    }

    /// <summary>
    /// Returns the live list, so callers change board state through it; an unknown key gets a fresh
    /// empty list that is not stored.
    /// </summary>
    public List<BattleGem> GetGemList(string key)
    {
        if (gemLists.ContainsKey(key))
        {
            return gemLists[key];
        }
        else
        {
            TDebug.LogWarning("You are asking for GemList with key: " + key + " but it does not exist.");
            return new List<BattleGem>();
        }
    }

    /// <summary>
    /// SetupBattle must set the weights before CreateBoard rolls the starting gems, and
    /// CleanupProbability comes after it so goo and frozen gems only reach the starting layout.
    /// </summary>
    void Start()
    {
        coroutineM  = CoroutineManager.Instance;
        user        = User.Instance;
        eventM      = Briteto.EventManager.Instance;
        gameM       = GameManager.Instance;
        settings    = Settings.Instance;
        poolM       = PoolManager.Instance;

        /* Setup Stuff */
        SetupBattle();
        CreateBoard();
        CleanupProbability();
        UnitManager.Instance.SetScreenPositions();

        selectIndexFilter = null;
        boardDisplay.text = string.Empty;

        /* SELECTOR */
        for (int i = 0; i < cacheSelectedGemEfx.Length; i++)
        {
            // The five selection effects are taken up front so SelectGem never pulls from the pool
            // during play.
            cacheSelectedGemEfx[i] = poolM.Get("Effect_GemSelected").GetComponent<PoolObject>();
            cacheSelectedGemEfx[i].m_canReturn = false;
            cacheSelectedGemEfx[i].ReturnDel += HideGemSelect;
        }
    }
    
    /// <summary>
    /// Hooked to each cached selection effect's ReturnDel in Start and unhooked on entering
    /// Inactive; it switches off the effect's renderer.
    /// </summary>
    private void HideGemSelect(PoolObject obj)
    {
        obj.GetComponent<AnimRendererController>().SetActive(false);
    }

    /// <summary>
    /// Tutorial progression, called once per processed combo from the inputLimit path of Update.
    /// Battle 1 restores the round's medallion weight on its first combo and, after five combos
    /// with Tutorial_21 unset, sets the gold weight to 5. Battle 2 sets the time weight to 5 after
    /// five combos with Tutorial_20 unset. Battle 3 gives rainbows a weight of 1 on its first
    /// combo. Each change recomputes the thresholds, and each battle's final change switches the
    /// hook off.
    /// </summary>
    void CombosProcessed()
    {
        if (!m_updateCombosProcessed)
            return;

        m_combosProcessedCount++;
        switch (user.m_currentBattle.m_id)
        {
            case 1:
                if (m_pMedallion == 0)
                {
                    m_pMedallion = user.m_currentBattle.m_rounds[user.m_battleRound].m_pMedallion;
                    UpdateProbability();
                    
                }
                if (m_combosProcessedCount >= 5 && TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_21) == 0)
                {
                    m_pGold = 5;
                    UpdateProbability();
                    m_updateCombosProcessed = false;
                }

                break;
            case 2: //TUTORIAL #3
                if (m_combosProcessedCount >= 5 && TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_20) == 0)
                {
                    m_pTime = 5;
                    UpdateProbability();
                    m_updateCombosProcessed = false;
                }

                break;
            case 3:
                if (m_pRainbow == 0)
                {
                    m_pRainbow = 1;
                    UpdateProbability();
                    m_updateCombosProcessed = false;
                }
                break;
        }
    }

    /// <summary>
    /// Per-frame driver. Events are pumped even while paused so that pause and unpause can be
    /// handled. The combo pass runs before the hang check, and the hang only holds back special
    /// gems, refill, input and state.
    /// </summary>
    void Update()
    {
        if (!initalized)
            return;

        // EVENT PUMP.
        UpdateEvents();

        if (gameM.Paused)
        {
            return;
        }

        // Assumes the 8 by 8 grid; holes and gems destroyed by bombs are null and are skipped.
        for(int i = 0; i < 64; i++)
        {
            if(gems[i] != null){
                gems[i].NewUpdate();
            }
        }

        if(inputLimit){
            if (CanInput())
            {
                // The pass waits for a scramble to finish and for every delayed double rainbow
                // explosion, so no gem is checked in the middle of a blast.
                if (shouldCheckCombos && !isBoardScrambling && doubleRainbowCount == 0)
                {
                    // Cleared first so that gems settling during processing raise it again for the
                    // next frame.
                    shouldCheckCombos = false;

                    for(int i = 0; i < gems.Length; i++)
                    {
                        if(gems[i]){
                            gems[i].IsInvisibleCheck();
                        }
                    }

                    // "check" holds gems that have just settled. A gem already flagged was claimed
                    // by an earlier combo in this pass and is skipped; RegisterGemCombos flags
                    // every gem it registers, so one gem never lands in two combos.
                    List<BattleGem> tempCheckList = gemLists["check"];
                    for(int i = 0; i < tempCheckList.Count; i++)
                    {
                        if(tempCheckList[i].m_flag != 0) continue;
                        if(!RegisterGemCombos(tempCheckList[i], true))
                        {
                            // No combo runs through this gem, so its flag is cleared for later
                            // scans.
                            tempCheckList[i].m_flag = 0;
                        }
                    }

                    // Cleared before processing so that gems settling during the explosions start
                    // a fresh list.
                    tempCheckList.Clear();

                    // Each queued combo is cleared and rewarded, then counted by the tutorial
                    // hook.
                    for(int i = 0; i < registeredCombinations.Count; i++)
                    {
                        ProcessCombo(registeredCombinations[i]);      
                        CombosProcessed();
                    }

                    registeredCombinations.Clear();

                    // Goo spreads and bombs count down only after this swap's combos resolve, so
                    // clearing a goo gem first stops the spread.
                    if(m_checkGoo)
                    {
                        ProcessGooGems();
                        m_checkGoo = false;
                    }

                    if (m_checkBombs)
                    {
                        ProcessBombGems();
                        m_checkBombs = false;
                    }
                    
                    if (checkForCombos)
                    {
                        checkForCombos = false;

                        // Always scramble the board to be sure it is completely ok
                        if (!BoardHasPotentialCombinations())
                        {
                            // BoardHasPotentialCombinations also rebuilds the hint list. With no
                            // move left, a move-mode board scrambles at any time, while a timed
                            // board scrambles only with more than 0.2 s remaining.
                            if (!useTime || useTime && timer - Time.time > 0.2f)
                            {
                                if (!isBoardScrambling)
                                {
                                    StartCoroutine(ScrambleBoard());
                                }
                            }
                        }
                    }
                }
                else  if (!shouldCheckCombos && pendingDirChange && movingGems == 0 && gemLists["used"].Count == 0)
                {
                    // Runs only when no combo check is pending, nothing moves and no used gem
                    // waits for refill, so gems already falling finish in the old direction.
                    ChangeDirection();
                }
            }
        }

        else if(checkForCombos && movingGems <= 0){
            // Path for boards without inputLimit: the same resolution runs as soon as no gem
            // moves, but without the IsInvisibleCheck sweep, the tutorial hook or the wait for
            // double rainbows.
            checkForCombos = false;

            List<BattleGem> tempCheckList = gemLists["check"];
            for(int i = 0; i < tempCheckList.Count; i++)
            {
                if(tempCheckList[i].m_flag != 0) continue;
                if(!RegisterGemCombos(tempCheckList[i], true))
                {
                    tempCheckList[i].m_flag = 0;
                }
            }

            tempCheckList.Clear();

            for(int i = 0; i < registeredCombinations.Count; i++)
            {
                ProcessCombo(registeredCombinations[i]);
            }

            registeredCombinations.Clear();

            if(m_checkGoo)
            {
                ProcessGooGems();
                m_checkGoo = false;
            }

            if (m_checkBombs)
            {
                ProcessBombGems();
                m_checkBombs = false;
            }
            
            // Always scramble the board to be sure it is completely ok
            if (!BoardHasPotentialCombinations())
            {
                if (!useTime || useTime && timer - Time.time > 0.2f)
                {
                    if (!isBoardScrambling)
                    {
                        StartCoroutine(ScrambleBoard());
                    }
                }
            }
        }

        // During the hang after a 4 or 5 combo, refill, input and state wait, while events, gem
        // updates and combo resolution above still run.
        if (hangTimer != 0 && Time.time <= hangTimer)
        {
            return;
        }

        if (hangTimer != 0)
        {
            hangTimer = 0;
        }

        // Special gems that reached the bottom edge are cleared first, then used gems are
        // refilled, then input and the state machine run.
        UpdateSpecialGems();
        UpdateUsedGems();
        UpdateInput();
        UpdateState();
    }

    /// <summary>
    /// Returns the scratch gem and releases each zone; the grid gems themselves go back to the pool
    /// on entering Inactive.
    /// </summary>
    void OnDestroy()
    {
        Instance = null;

        if (spareGem != null)
        {
            poolM.Return(spareGem.gameObject);
        }

        for (int i = 0; i < zones.Length; i++)
        {
            zones[i].Release();
        }
    }

    /// <summary>
    /// Loads the current battle into the board: timing mode, fall direction, holes, and every
    /// weight and cap. The moon, goo, bomb, freeze and rock values and the round time come from
    /// round 0, while gold, medallion and buff come from the current round.
    /// </summary>
    void SetupBattle()
    {
        Battle battle = user.m_currentBattle;

        if (background != null)
        {
            background.material.mainTexture = poolM.battleTexture;
        }

        // A continued game whose saved round is past the end restarts at the battle's starting
        // round; this must happen before m_battleRound indexes m_rounds below.
        if (user.m_continuedGame && user.m_battleRound >= battle.m_rounds.Length)
        {
            user.m_battleRound = battle.m_startingRound;
        }

        battle.m_lastPlayed = true;

        if (battle.m_tugOfWar)
        {
            EventRoundAssert eRound = new EventRoundAssert(user.m_battleRound);
            eventM.AddEvent(eRound.AsEvent);
        }
        else
        {
            eventM.AddEvent(new Event(eEvent.RoundDisable));
        }

        /* Get required values */
        useTime = battle.m_useTime;
        // Both come from m_roundTime, and useTime decides which of them the board uses.
        totalMoves = battle.m_rounds[0].m_roundTime;
        matchTime  = battle.m_rounds[0].m_roundTime;
        fallDirection   = battle.m_fallDirection;
        directionOnMatch = battle.m_directionChanger;
        if(directionOnMatch){
            directionSpinner.gameObject.SetActive(true);

            // Uses the same angles as ChangeDirection: South (2) gives (-180 + 360) % 360 = 180,
            // and West (3) gives 90.
            float spinner = (-90f * (int)fallDirection + 360f) % 360;
            directionSpinner.eulerAngles = new Vector3(0, 0, spinner);
        }
        else{
            directionSpinner.gameObject.SetActive(false);
        }
        // Without holes this field stays null and CreateBoard makes every zone solid.
        if(battle.m_useHoles){
            holes = battle.m_holes;
        }

        // Red, Green, Blue, Purple, Yellow, Cyan, 
        m_pRed        = 10;
        // All six colours weigh 10, so each one is a sixth of the colour roll.
        m_pGreen      = 10;
        m_pBlue       = 10;
        m_pPurple     = 10;
        m_pYellow     = 10;
        m_pCyan       = 10;

        // Move-mode boards never roll time gems.
        m_pTime       = useTime ? battle.m_rounds[0].m_pMoon : 0;
        timeMax       = battle.m_rounds[0].m_mMoon;
        timeLimit     = battle.m_rounds[0].m_lMoon;
        timeCount     = 0;

        rainbowCount  = 0;
        medallionCount= 0;

        m_pGoo        = battle.m_rounds[0].m_pGoo;
        gooLimit      = battle.m_rounds[0].m_mGoo;

        m_pBomb       = battle.m_rounds[0].m_pBomb;
        bombLimit     = battle.m_rounds[0].m_mBomb;
        bombMoves     = battle.m_rounds[0].m_rBomb;

        m_pFrozen     = battle.m_rounds[0].m_pFreeze;
        frozenLimit   = battle.m_rounds[0].m_mFreeze;
        frozenMoves   = battle.m_rounds[0].m_rFreeze;

        m_pDestructable = battle.m_rounds[0].m_pRock;
        destructibleLimit = battle.m_rounds[0].m_mRock;

        // The rainbow settings come from the global settings rather than the battle.
        m_pRainbow      = settings.m_pRainbow;
        rainbowMax      = settings.m_mRainbow;
        rainbowLimit    = settings.m_lRainbow;

        // Basic
        m_pStandard       = 50;

        // These three read the current round, not round 0.
        m_pGold       = battle.m_rounds[user.m_battleRound].m_pGold;
        goldLimit     = battle.m_rounds[user.m_battleRound].m_mGold;
        m_pMedallion  = battle.m_rounds[user.m_battleRound].m_pMedallion;
        medallionLimit= battle.m_rounds[user.m_battleRound].m_mMedallion;
        medallionMax  = settings.m_mMedallion;
        m_pBuff       = battle.m_rounds[user.m_battleRound].m_pBuff;
        buffLimit     = battle.m_rounds[user.m_battleRound].m_mBuff;

        // Tutorial battles hold back some rewards until their tutorial flag is set; each override
        // turns on m_updateCombosProcessed so that CombosProcessed can restore them later.
        switch (user.m_currentBattle.m_id)
        {
            case 1:
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_21) == 0)
                {
                    m_updateCombosProcessed = true;
                    goldLimit = 1;
                }
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_22) == 0)
                {
                    m_updateCombosProcessed = true;
                    m_pGold = 0;
                    m_pMedallion = 0;
                }
                break;
            case 2: //TUTORIAL #3
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_19) == 0)
                {
                    m_updateCombosProcessed = true;
                    m_pTime = 0;
                }

                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_20) == 0)
                {
                    m_updateCombosProcessed = true;
                    timeLimit = 1;
                }
                break;
            case 3:
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_30) == 0)
                {
                    m_updateCombosProcessed = true;
                    m_pRainbow = 0;
                }
                break;
        }

        // Recomputed after the tutorial overrides so the starting layout uses them.
        UpdateProbability();
    }

    /// <summary>
    /// Drains every queued event of each type addressed to this instance, one type after another,
    /// so several events of one kind in a single frame are all handled.
    /// </summary>
    void UpdateEvents()
    {
        while (eventM.HasEvent(eEvent.GemCombo, GetInstanceID()))
        {
            EventGemCombo eCombo = (EventGemCombo)eventM.NextEvent(eEvent.GemCombo, GetInstanceID());

            // CAP ARMY LIMIT. Pool a new gold rush incase logic fails.
            if (eCombo.m_isPlayer && !isGoldRush)
            {
                // Counts player combos outside gold rush. When the count reaches the army cap, the
                // board announces it and starts a gold rush; because gold rush stops the counting
                // and only Concluding ends it, this fires at most once per board.
                spawnedUnits++;

                if (spawnedUnits >= ArmyLimit)
                {
                    eventM.AddEvent(new Event(eEvent.UnitLimitReached));
                    EventGoldRush eReward = new EventGoldRush(1, boardTime);
                    eventM.AddEvent(eReward.AsEvent);
                    SetGoldRush(true);
                }
            }
        }

        // Skipping the gems ends the board at once.
        while (eventM.HasEvent(eEvent.SkipGems, GetInstanceID()))
        {
            eventM.NextEvent(eEvent.SkipGems, GetInstanceID());
            ChangeState(State.Concluding);
        }

        // Drained without any action so the queue does not grow.
        while (eventM.HasEvent(eEvent.HeroSpawned, GetInstanceID()))
        {
            eventM.NextEvent(eEvent.HeroSpawned, GetInstanceID());
        }

        // The countdown finishing moves a Preparing board into play; in any other state the event
        // is dropped.
        while (eventM.HasEvent(eEvent.BoardTimeFinish, GetInstanceID()))
        {
            eventM.NextEvent(eEvent.BoardTimeFinish, GetInstanceID());

            switch (curState)
            {
                case State.Preparing:
                    ChangeState(State.Playing);
                    break;
            }
        }

        // In Concluding, the finished gate animation lets UpdateState move on; while preparing or
        // playing, it freezes the gate if the game is paused.
        while (eventM.HasEvent(eEvent.BoardAnimFinish, GetInstanceID()))
        {
            eventM.NextEvent(eEvent.BoardAnimFinish, GetInstanceID());
            switch (curState)
            {
                case State.Preparing:
                case State.Playing:
                    if (gameM.Paused)
                    {
                        boardCover.speed = 0f;
                    }
                    break;
                case State.Concluding:
                    pendingStateChange = true;
                    break;
            }
        }

        // Pausing during the countdown or play collapses the panels and statues and closes the
        // gate over the board.
        while (eventM.HasEvent(eEvent.GamePaused, GetInstanceID()))
        {
            eventM.NextEvent(eEvent.GamePaused, GetInstanceID());
            if (curState == State.Preparing || curState == State.Playing)
            {
                boardStatues.gameObject.SetActive(true);
                boardCover.gameObject.SetActive(true);
                boardPanelLeft.Play("Collapse", 0, 0);
                boardPanelRight.Play("Collapse", 0, 0);
                boardLock.Play("BoardGate Pause", 0, 0);
                boardCover.Play("BoardGate_Transition", 0, 0);
                boardStatues.Play("BoardStatue_Collapse", 0, 0);
            }
        }

        // The right panel reopens only if a spree is running, and the gate animation starts at
        // 0.55 of its length, the same point used on entering Playing.
        while (eventM.HasEvent(eEvent.GameUnPaused, GetInstanceID()))
        {
            eventM.NextEvent(eEvent.GameUnPaused, GetInstanceID());
            if (curState == State.Preparing || curState == State.Playing)
            {
                boardCover.speed = 1f;
                boardPanelLeft.gameObject.SetActive(true);
                boardPanelLeft.Play("Expand", 0, 0);
                if (accumComboSpree > 0)
                {
                    boardPanelRight.gameObject.SetActive(true);
                    boardPanelRight.Play("Expand", 0, 0);
                }
                boardLock.Play("BoardGate Pause", 0, 0);
                boardCover.Play("BoardGate_Transition", 0, 0.55f);
                boardStatues.Play("BoardStatue_Expand", 0, 0);
                SetGemsActive(true);
            }
        }
        // Adds five seconds, only while Playing; AddTime ignores it in move mode.
        while (eventM.HasEvent(eEvent.AddTime, GetInstanceID()))
        {
            eventM.NextEvent(eEvent.AddTime, GetInstanceID());
            if (curState == State.Playing)
            {
                AddTime(5f);
            }
        }
		
        // When a transition finishes and the board is idle, it may first show an advert offer: the
        // device must be online, the battle id above the configured minimum and a 0 to 99 roll
        // below the chance. The return leaves any later transition events for the next frame, and
        // the advert callbacks call BeginGemboard instead.
        while (eventM.HasEvent(eEvent.GameStateTransitionComplete, GetInstanceID()))
        {
            eventM.NextEvent(eEvent.GameStateTransitionComplete, GetInstanceID());
            //If the board is going to start automatically...
			if (curState == State.Initializing || curState == State.Inactive) 
            {
                if (Briteto.NetworkManager.Instance.network == Briteto.Network.Online)
                {
                    ImpulseAdvertisementSettings impulseAdvertSettings = ImpulseAdvertisementSettings.Instance;
                    //Attempt to show an advertisement offering an advantage...
                    int chance = UnityEngine.Random.Range(0, 100);
                    if (impulseAdvertSettings.m_noOffersOnNodesUnderThisId < user.m_currentBattle.m_id &&
                        chance < impulseAdvertSettings.m_chanceToAppearGemboard)
                    {
                        CreateImpulseAdOffer(impulseAdvertSettings);
                        return;
                    }
                }
                
                //Advertisement not allowed, disabling network, or none rolled for this time on this board.
                BeginGemboard();
            }
        }
    }
    #region Impulse Advertisement
    /// <summary>
    /// Builds one advert offer. The persistent offer counter decides whether this is a super offer:
    /// with m_offersBeforeSuperOffer at 5, offers 5, 10 and 15 get m_superOfferMultiplier and the
    /// rest get 1. The five chances become cumulative totals, and one roll below the last total
    /// picks the first bucket it falls under, in the order extra time or moves, unit buff, gold,
    /// unit cap, add hero.
    /// </summary>
    private void CreateImpulseAdOffer(ImpulseAdvertisementSettings impulseAdvertSettings)
    {
        int ctsExtraTimeMoves   = impulseAdvertSettings.m_chanceToOfferExtraTimeMoves;
        int ctsUnitBuffs        = impulseAdvertSettings.m_chanceToOfferUnitBuffs;
        int ctsGoldBuff         = impulseAdvertSettings.m_chanceToOfferGoldBuff;
        int ctsAdditionalHero   = impulseAdvertSettings.m_chanceToOfferAdditionalHero;
        int ctsIncreaseUnitCap  = impulseAdvertSettings.m_chanceToOfferIncreaseUnitCap;

        int totalOffered = ++user.PlayerPrefsGemboardAdvertImpulseOffersMade;
        // The multiplier scales every reward amount and, for heroes, the number of heroes offered.
        int offerMultiplier = (totalOffered % impulseAdvertSettings.m_offersBeforeSuperOffer == 0 ? impulseAdvertSettings.m_superOfferMultiplier : 1);

        //Track offers made.
        GameLogger.LogEvent("ImpulseAdvertisementOffer:Gemboard:OffersMade", totalOffered);

        CalculateGemboardRewardChances(ref ctsGoldBuff, ref ctsExtraTimeMoves, ref ctsUnitBuffs, ref ctsIncreaseUnitCap, ref ctsAdditionalHero);

        int selectedReward = UnityEngine.Random.Range(0, ctsAdditionalHero); //Add hero is the final upper bound, all chances add up.

        //Select a reward.
        if (selectedReward < ctsExtraTimeMoves)
        {
            activeImpulseAdReward = ImpulseAdReward.ExtraTimeMoves;
            // In timed mode the bonus is a percentage of extra time, otherwise of extra moves;
            // ApplyGemboardAdvertisementReward turns it into a multiplier.
            impulseAdBonus = (useTime ? impulseAdvertSettings.m_percentExtraTime : impulseAdvertSettings.m_percentExtraMoves) * offerMultiplier;
        }
        else if (selectedReward < ctsUnitBuffs)
        {
            activeImpulseAdReward = ImpulseAdReward.UnitBuff;
            impulseAdBonus = impulseAdvertSettings.m_unitBuffBonus * offerMultiplier;
        }
        else if (selectedReward < ctsGoldBuff)
        {
            activeImpulseAdReward = ImpulseAdReward.GoldMultiplier;
            impulseAdBonus = impulseAdvertSettings.m_goldMultiplierBonus * offerMultiplier;
        }
        else if (selectedReward < ctsIncreaseUnitCap)
        {
            activeImpulseAdReward = ImpulseAdReward.IncreaseUnitCap;
            impulseAdBonus = impulseAdvertSettings.m_unitCapIncrease * offerMultiplier;
        }
        else //Add Heroes
        {
            // One slot per hero to add; if fewer heroes are free than there are slots, the offer
            // falls back to a unit buff.
            UnitClass[] selectedHeroes = new UnitClass[impulseAdvertSettings.m_numberOfHeroesSpawned * offerMultiplier];
            
            List<UnitClass> possibleHeroes = new List<UnitClass>(user.GetOtherHeroes());

            if (possibleHeroes.Count > 0)
            {
                //Remove any heroes on downtime already.
                for (int i = possibleHeroes.Count - 1; i >= 0; --i)
                {
                    // Heroes with downtime left cannot be offered; the loop runs backwards so
                    // RemoveAt keeps the unvisited indices valid.
                    if (user.HeroDownTime(possibleHeroes[i]) > 0)
                    {
                        possibleHeroes.RemoveAt(i);
                    }
                }
            }

            if (selectedHeroes.Length > possibleHeroes.Count)
            {
                //Not enough heroes in current save for the bonus.
                activeImpulseAdReward = ImpulseAdReward.UnitBuff;
                impulseAdBonus = impulseAdvertSettings.m_unitBuffBonus * offerMultiplier;
            }
            else
            {
                //Need to generate a list of heroes.
                activeImpulseAdReward = ImpulseAdReward.AddHero;
                for (int i = 0, size = selectedHeroes.Length; i < size; ++i)
                {
                    selectedHeroes[i] = UnitClass.None;
                }

                int maxLevel = 0;
                int curLevel = 0;

                //Go through each selected hero slot, find a useable hero.
                for (int selected = 0; selected < selectedHeroes.Length; ++selected)
                {
                    // Keeps the highest-level free hero for this slot and breaks each tie with a
                    // coin flip. The None test accepts the first candidate of every slot, which
                    // also resets maxLevel to that hero's level.
                    for (int i = 0; i < possibleHeroes.Count; ++i)
                    {
                        curLevel = user.UnitToLevel(possibleHeroes[i], true);
                        if (selectedHeroes[selected] == UnitClass.None || //A currently unused hero.
                            curLevel > maxLevel ||  //This hero is of higher level than any previous.
                            (curLevel == maxLevel && UnityEngine.Random.Range(0, 100) < 50)) //Highest level so far, but tied with hero found this run? Select at random from them.
                        {
                            selectedHeroes[selected] = possibleHeroes[i];
                            maxLevel = user.UnitToLevel(selectedHeroes[selected], true);
                        }
                    }

                    //Remove from the pool of possibles so heroes are not duplicated.
                    possibleHeroes.Remove(selectedHeroes[selected]);
                }

                //Convert to a bitflag
                impulseAdBonus = 0;
                for (int i = 0; i < selectedHeroes.Length; ++i)
                {
                    // Bit n stands for UnitClass value n, so heroes 0 and 3 give 1 + 8 = 9.
                    // ShowImpulseAdvertisementOffer and ApplyGemboardAdvertisementReward read the
                    // mask back the same way.
                    impulseAdBonus |= (1 << (int)selectedHeroes[i]);
                }
            }
        }

        //Show impulse offer.
        ShowImpulseAdvertisementOffer(activeImpulseAdReward, impulseAdBonus, offerMultiplier);
    }

    //Calculates chances for the cumulative sums of rewards as they're selected by random for ease of use later.
    private void CalculateGemboardRewardChances(
        ref int goldChance, ref int timeMoveChance, ref int unitBuffChance, ref int unitCapChance, ref int addHeroChance)
    {
        // Triples some chances according to the game state, then makes all five cumulative. Gold
        // triples when the player holds less than half the cheapest upgrade, unit buff triples
        // after three or more fights on an incomplete node, and objective checks can triple time
        // or moves, or unit buff. With all five at 10 and nothing tripled, the totals become 10,
        // 20, 30, 40 and 50, and a roll of 25 selects gold.
        int boostChance = 3;

        //If upgrades are cheap chance to offer gold buff is higher.
        int numHeroes = (int)UnitClass.HeroUnitClassCount;
        int lowestUpgradeCost = int.MaxValue;

        //Lowest upgrade is the cheapest upgrade
        for (int i = 0; i < numHeroes; ++i)
        {
            // Checks both level kinds of each hero class, given by the two UnitToLevel flags, and
            // keeps the cheapest upgrade cost.
            lowestUpgradeCost = Mathf.Min(lowestUpgradeCost, UnitManager.LevelToUpgrade(user.UnitToLevel((UnitClass)i, false), false), UnitManager.LevelToUpgrade(user.UnitToLevel((UnitClass)i, true), false));
        }
        //If it's below half the cheapest it's probably pretty good normal play going on, increase the chances of it being offered.
        if (user.m_gold < (lowestUpgradeCost / 2))
        {
            goldChance = goldChance * boostChance;
            TDebug.Log("Increasing gold multiplier chance");
        }

        bool increaseUnitBuffChance = false;
        bool increaseTimeMoveChance = false;

        //If this boardgem is not yet complete, we will check how many times it's been performed.
        if (!user.m_currentBattle.IsComplete())
        {
            // The fight count is stored per player and battle, under a key made of the two ids
            // joined together, followed by the suffix.
            string prefix = user.m_playerId.ToString() + user.m_currentBattle.m_id.ToString();
            int timesFought = PlayerPrefs.GetInt(prefix + "_TimesFought", 0);

            //If the player has fought this node 3 or more times, bias towards unit buff icon.
            if (timesFought > 2)
                increaseUnitBuffChance = true;
        }

        //Check if any mission on this node is relevant to any buff options.
        Objective[] objectives = user.m_currentBattle.m_objectives;
        int actionMaskT = 392; //Match actions
        int actionMaskB = 22; //Point earned related actions.

        // Each incomplete objective's action n is tested as bit n of the two masks, and the loop
        // stops as soon as either chance is boosted.
        for (int i = 0; i < objectives.Length && (!increaseTimeMoveChance && !increaseUnitBuffChance); ++i)
        {
            //Incomplete objective.
            if (!objectives[i].m_complete)
            {
                if (((1 << (int)objectives[i].m_action & actionMaskT) != 0))
                {
                    //Objective likely requires extra time / moves
                    increaseTimeMoveChance = true;
                }
                else if ((1 << (int)objectives[i].m_action & actionMaskB) != 0)
                {
                    increaseUnitBuffChance = true;
                }
            }
        }

        if (increaseTimeMoveChance)
        {
            timeMoveChance = timeMoveChance * boostChance;
        }
        TDebug.Log("Increasing extra time/moves chance");

        if (increaseUnitBuffChance)
        {
            unitBuffChance = unitBuffChance * boostChance;
        }
        TDebug.Log("Increasing Unit Buff chance");
        
        //Don't show the Add Hero offer on gate battles, hero armies are tallied weirdly.
        if (user.m_currentBattle.m_isGate)
        {
            addHeroChance = 0; //Capping to the same as the one before it ensures a 0% chance.
        }

        //And lastly, ensure all chances are cumulative as above.
        unitBuffChance = unitBuffChance + timeMoveChance;
        goldChance = goldChance + unitBuffChance;
        unitCapChance = unitCapChance + goldChance;
        addHeroChance = addHeroChance + unitCapChance;
    }

    /// <summary>
    /// Builds the localised title and message for the chosen reward and raises a popup event whose
    /// two callbacks either apply the reward or skip it; both callbacks then start the board.
    /// </summary>
    private void ShowImpulseAdvertisementOffer(ImpulseAdReward reward, int adReward, int superOfferMultiplier)
    {
        LocalisationManager local = LocalisationManager.Instance;
        string offerMessage = string.Empty;
        string offerTitle = (superOfferMultiplier > 1 ? local.GetString("ui_impulse_offer_title_bonus") : local.GetString("ui_impulse_offer_title"));
        
        switch (reward)
        {
            case ImpulseAdReward.AddHero:
                List<string> heroStrings = new List<string>();
                // Hero names are decoded from the bitmask in class order; the string array is
                // passed as String.Format's argument array, so {0}, {1} and so on take the names
                // in that order.
                for (int i = 0, size = (int)UnitClass.HeroUnitClassCount; i < size; ++i)
                {
                    if ((adReward & (1 << i)) != 0)
                    {
                        heroStrings.Add(((UnitClass)i).AsHeroNameString());
                    }
                }
                
                //Generate text for selected heroes.
                if (superOfferMultiplier > 1)
                {
                    offerMessage = String.Format(local.GetString("ui_impulse_offer_addhero_bonus"), heroStrings.ToArray());
                }
                else
                {
                    offerMessage = String.Format(local.GetString("ui_impulse_offer_addhero"), heroStrings.ToArray());
                }
                break;
            case ImpulseAdReward.ExtraTimeMoves:
                if (useTime)
                {
                    offerMessage = String.Format(local.GetString("ui_impulse_offer_time"), adReward);
                }
                else
                {
                    offerMessage = String.Format(local.GetString("ui_impulse_offer_moves"), adReward);
                }
                break;
            case ImpulseAdReward.GoldMultiplier:
                offerMessage = String.Format(local.GetString("ui_impulse_offer_gold"), adReward);
                break;
            case ImpulseAdReward.IncreaseUnitCap:
                offerMessage = String.Format(local.GetString("ui_impulse_offer_unitcap"), adReward);
                break;
            case ImpulseAdReward.UnitBuff:
                offerMessage = String.Format(local.GetString("ui_impulse_offer_unitbuff"), adReward);
                break;
            default:
                break;
        }

        EventImpulseAdPopup popupEvent = new EventImpulseAdPopup(offerTitle, offerMessage, AdvertisementFinished, AdvertisementDeclined);
        eventM.AddEvent(popupEvent.AsEvent);
    }

    /// <summary>
    /// Applies the chosen reward before BeginGemboard moves the board into Preparing, so time and
    /// move changes are already in place when Playing reads matchTime and totalMoves.
    /// </summary>
    private void ApplyGemboardAdvertisementReward(ImpulseAdReward reward)
    {
        switch (reward)
        {
            case ImpulseAdReward.UnitBuff:
                AddBuff(impulseAdBonus);
                break;
            case ImpulseAdReward.IncreaseUnitCap:
                // Sets the bonus army size to this reward's amount.
                UnitManager.Instance.m_bonusArmySize = impulseAdBonus;
                break;
            case ImpulseAdReward.ExtraTimeMoves:
                // The bonus is a percentage: 20 gives 1.2, so 60 s becomes 72 s and 25 moves
                // become ceil(30.0) = 30.
                float multiplier = 1.0f + (impulseAdBonus / 100.0f);
                if (useTime)
                {
                    matchTime *= multiplier;
                }
                else
                {
                    totalMoves = Mathf.CeilToInt(totalMoves * multiplier);
                }
                break;
            case ImpulseAdReward.AddHero:
                for (int i = 0, size = (int)UnitClass.HeroUnitClassCount; i < size; ++i)
                {
                    if ((impulseAdBonus & (1 << i)) != 0)
                    {
                        user.AddAlliedHero((UnitClass)i);
                    }
                }
                break;
            case ImpulseAdReward.GoldMultiplier:
                // From here on, AddGold multiplies every payout by this value.
                boardGoldMultiplier = impulseAdBonus;
                break;
            default:
                TDebug.Log(reward + " Ad reward is not implemented!");
                break;
        }
    }

    /// <summary>
    /// Logs an acceptance for any result, grants the reward only when the advert played to the end,
    /// and always starts the board.
    /// </summary>
    private void AdvertisementFinished(UnityAdsHelper.AdResult adResult)
    {
        GameLogger.LogEvent("ImpulseAdvertisementOffer:Gemboard:Accepted:" + activeImpulseAdReward.ToString() + ":" + impulseAdBonus.ToString());
        GameLogger.LogEvent("ImpulseAdvertisementOffer:Gemboard:OffersAccepted", ++user.PlayerPrefsGemboardAdvertImpulseOffersAccepted);

        switch (adResult)
        {
            case UnityAdsHelper.AdResult.Finished:
                ApplyGemboardAdvertisementReward(activeImpulseAdReward);
                break;
            default:
                GameLogger.LogEvent("ImpulseAdvertisementOffer:Gemboard:" + adResult.ToString() + ":" + activeImpulseAdReward.ToString() + ":" + impulseAdBonus.ToString());
                TDebug.Log("BoardManager advertisement didn't finish correctly, so no rewards given");
                break;
        }
        BeginGemboard();
    }

    private void AdvertisementDeclined()
    {
        GameLogger.LogEvent("ImpulseAdvertisementOffer:Gemboard:Declined:" + activeImpulseAdReward.ToString() + ":" + impulseAdBonus.ToString());
        GameLogger.LogEvent("ImpulseAdvertisementOffer:Gemboard:OffersDeclined", ++user.PlayerPrefsGemboardAdvertImpulseOffersDeclined);
        BeginGemboard();
    }

    /// <summary>
    /// Clears the reward so a later offer starts fresh, then starts the countdown.
    /// </summary>
    private void BeginGemboard()
    {
        impulseAdBonus = 0;
        activeImpulseAdReward = ImpulseAdReward.None;
        ChangeState(State.Preparing);
    }
    #endregion
    /// <summary>
    /// Handles both tap-tap and swipe swaps. A press on a gem tries to swap it with the current
    /// selection; failing that, it selects the pressed gem unless it is the selected one. While the
    /// button is held, the drag from the press point picks a neighbour, one swap is tried and the
    /// selection is dropped, so one swipe makes at most one attempt. Release always clears the
    /// selection.
    /// </summary>
    void UpdateInput()
    {
        if (!CanInput())
            return;

        if (Input.GetMouseButtonDown(0))
        {
            mouseDown = Input.mousePosition;
            BattleGem gem = GetGemAtPos(mouseDown);
            bool validGem = false;

            // Filter via index
            if (selectIndexFilter != null && gem != null)
            {
                // With a filter active, only gems whose key appears in it count as pressed.
                int index = KeyFromCoords(gem.m_row, gem.m_column);
                for (int i = 0; i < selectIndexFilter.Length; i++)
                {
                    if (index == selectIndexFilter[i])
                    {
                        validGem = true;
                    }
                }
            }
            else if (gem != null)
            {
                validGem = true;
            }

            if (!validGem)
            {
                return;
            }

            // Succeeds only if the pressed gem is one of the highlighted neighbours of the current
            // selection.
            if (TrySwapGems(gem.m_row, gem.m_column))
            {
                DeselectGem();
            }
            else
            {
                // Adjacent is 0 only for the selected cell itself; with no selection the -1
                // coordinates make it positive, so the first press always selects.
                if (Adjacent(gem.m_row, gem.m_column, selectedRow, selectedColumn) > 0)
                {
                    DeselectGem();
                    SelectGem(gem.m_row, gem.m_column);
                }
            }
        }

        else if (Input.GetMouseButton(0))
        {
            mouseUp = Input.mousePosition;
            bool isValidDirection = true;
            // Start from the selection; a swipe off the edge leaves them unchanged, and
            // TrySwapGems then refuses the zero-distance swap.
            int row = selectedRow;
            int col = selectedColumn;

            Briteto.eDirection dir = Briteto.Helper.Direction(mouseDown, mouseUp, INPUT_SENSITIVITY);
            switch (dir)
            {
                case eDirection.Left:
                    if (selectedColumn > 0)
                    {
                        col = selectedColumn - 1;
                    }
                    break;
                case eDirection.Right:
                    if (selectedColumn < columns - 1)
                    {
                        col = selectedColumn + 1;
                    }
                    break;
                // Up lowers the row index because row 0 is the top row.
                case eDirection.Up:
                    if (selectedRow > 0)
                    {
                        row = selectedRow - 1;
                    }
                    break;
                case eDirection.Down:
                    if (selectedRow < rows - 1)
                    {
                        row = selectedRow + 1;
                    }
                    break;
                case eDirection.None:
                    isValidDirection = false;
                    break;
            }

            if (isValidDirection)
            {
                TrySwapGems(row, col);
                DeselectGem();
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            DeselectGem();
        }
    }

    /// <summary>
    /// Clears a gem as a one-gem combo when it sits on the edge gems fall toward, which is row 7 on
    /// this board for South. Column and Row are not handled, so nothing is cleared for them.
    /// </summary>
    private void BottomOfBoard(BattleGem gem)
    {
        switch (fallDirection)
        {
            case FallDirection.South:
                if (gem.m_row == (rows - 1))
                {
                    BattleGem[] combo = new BattleGem[1] { gem };
                    ProcessCombo(combo);
                }
                break;
            case FallDirection.North:
                if (gem.m_row == 0)
                {
                    BattleGem[] combo = new BattleGem[1] { gem };
                    ProcessCombo(combo);
                }
                break;
            case FallDirection.East:
                if (gem.m_column == (columns - 1))
                {
                    BattleGem[] combo = new BattleGem[1] { gem };
                    ProcessCombo(combo);
                }
                break;
            case FallDirection.West:
                if (gem.m_column == 0)
                {
                    BattleGem[] combo = new BattleGem[1] { gem };
                    ProcessCombo(combo);
                }
                break;
        }
    }

    /// <summary>
    /// Time and destructible gems are collected by reaching the bottom edge. The lists are copied
    /// first because clearing a gem removes it from its list.
    /// </summary>
    void UpdateSpecialGems()
    {
        if (!CanInput())
            return;

        BattleGem[] specials = gemLists["time"].ToArray();
        for (int i = 0; i < specials.Length; i++)
        {
            BottomOfBoard(specials[i]);
        }

        specials = gemLists["destructible"].ToArray();
        for (int i = 0; i < specials.Length; i++)
        {
            BottomOfBoard(specials[i]);
        }
    }

    /// <summary>
    /// Recycles cleared gems. Each used gem gets a new random type, moves just outside the side
    /// gems fall from, and every gem between its old cell and that side gains one fall space. The
    /// recycled gems are then stacked off the board in queue order, and every gem with fall spaces
    /// starts MoveGem. Nothing happens while a double rainbow is still exploding.
    /// </summary>
    void UpdateUsedGems()
    {
        // Don't update if we are still processing rainbows
        if (doubleRainbowCount > 0)
        {
            return;
        }

        List<BattleGem> usedGems = gemLists["used"];
        List<BattleGem> moveList = gemLists["move"];
        int usedCount = usedGems.Count;
        if (usedCount > 0)
        {
            for (int i = 0; i < usedCount; i++)
            {
                BattleGem gem = usedGems[i];
                int row = gem.m_row;
                int col = gem.m_column;

                // A gem already placed just off the board, at row or column -1, yields a negative
                // key and is skipped so it is not recycled twice.
                int index = KeyFromCoords(row, col);
                if(index < 0){
                    TDebug.LogWarning("Gem has an index of less than 0. Hack fixed for now");
                }
                else{
                    // ScrambleGem with Standard also rolls a new subtype.
                    ScrambleGem(index, GemSubType.Standard);

                    switch (fallDirection)
                    {
                        case FallDirection.South:
                        {
                            // South example: a gem cleared at row 5 moves to row -1, rows 4 to 0
                            // of its column each gain a fall space, and the column's queue count
                            // goes up to 1.
                            gem.m_row = -1;
                            for (int j = row - 1; j >= 0; j--)
                            {
                                AddFallSpace(j, col);
                            }

                            gemsInColumn[col, 0]++;
                            break;
                        }
                        case FallDirection.North:
                        {
                            gem.m_row = rows;
                            for (int j = row + 1; j < rows; j++)
                            {
                                AddFallSpace(j, col);
                            }

                            gemsInColumn[col, 0]++;
                            break;
                        }
                        case FallDirection.East:
                        {
                            gem.m_column = -1;
                            for (int j = col - 1; j >= 0; j--)
                            {
                                AddFallSpace(row, j);
                            }

                            gemsInRow[row, 0]++;
                            break;
                        }
                        case FallDirection.West:
                        {
                            gem.m_column = columns;
                            for (int j = col + 1; j < columns; j++)
                            {
                                AddFallSpace(row, j);
                            }

                            gemsInRow[row, 0]++;
                            break;
                        }
                    }

                    // We will only be adding to the board :)
                    if (col - 1 < gemsInRow[row, 1])
                    {
                        gemsInRow[row, 1] = col - 1;
                    }
                    // Each line's bounds widen to one cell past the cleared cell; MoveGem reads
                    // them to stagger when each gem starts falling.
                    if (col + 1 > gemsInRow[row, 2])
                    {
                        gemsInRow[row, 2] = col + 1;
                    }

                    // We will only be adding to the board :)
                    if (row - 1 < gemsInColumn[col, 1])
                    {
                        gemsInColumn[col, 1] = row - 1;
                    }
                    if (row + 1 > gemsInColumn[col, 2])
                    {
                        gemsInColumn[col, 2] = row + 1;
                    }

                    // The recycled gem itself needs one space to enter the board.
                    gem.m_fallSpaces++;
                }
            }

            for (int i = 0; i < usedCount; i++)
            {
                BattleGem gem = usedGems[i];
                int order = 0;
                Vector3 gemPos = gem.transform.localPosition;
                float x = gemPos.x;
                float y = gemPos.y;
                float z = gemPos.z;

                switch (fallDirection)
                {
                    case FallDirection.North:
                        // Position in the queue above the edge: a single recycled gem in a column
                        // has count 1 and fall spaces 1, so order 1 puts it one row spacing above
                        // row 0 for South.
                        order = gemsInColumn[gem.m_column, 0] - gem.m_fallSpaces + 1;
                        y = rowPositions[rows - 1] - (rowDistance*order);
                        gem.transform.localPosition = new Vector3(x, y, z);
                        break;
                    case FallDirection.South:
                        order = gemsInColumn[gem.m_column, 0] - gem.m_fallSpaces + 1;
                        y = rowPositions[0] + (rowDistance*order);
                        gem.transform.localPosition = new Vector3(x, y, z);
                        break;
                    case FallDirection.East:
                        order = gemsInRow[gem.m_row, 0] - gem.m_fallSpaces + 1;
                        x = columnPositions[0] - (rowDistance*order);
                        gem.transform.localPosition = new Vector3(x, y, z);
                        break;
                    case FallDirection.West:
                        order = gemsInRow[gem.m_row, 0] - gem.m_fallSpaces + 1;
                        x = columnPositions[columns - 1] + (rowDistance*order);
                        gem.transform.localPosition = new Vector3(x, y, z);
                        break;
                }
                // AddUnique keeps a gem already queued by AddFallSpace from starting two falls.
                moveList.AddUnique(gem);
            }

            usedGems.Clear();
        }

        if (moveList.Count > 0)
        {
            // Slows time briefly on each clear. Invoke counts in scaled time, so the 0.35 s delay
            // lasts longer in real time while slowed, and a new clear cancels the pending restore
            // and starts it again.
            if (settings.m_slowTimeOnMatch)
            {
                Time.timeScale = settings.m_slowTime;

                if (IsInvoking("LolTime"))
                {
                    CancelInvoke("LolTime");
                }
                Invoke("LolTime", 0.35f);
            }

            if (settings.m_logMessages)
            {
                TDebug.Log("-=:: MoveList Start ::=-");
            }

            for(int i = 0; i < moveList.Count; i++){                    //m_fallSpaces is the count of space that THIS object has moved so far.
                if (settings.m_logMessages)
                {
                    TDebug.Log(moveList[i].name + " [" + moveList[i].m_row + "," + moveList[i].m_column + "] " + moveList[i].m_fallSpaces);
                }
                // MoveGem ignores a gem already in use, so a gem that is still falling keeps its
                // running coroutine.
                StartCoroutine(MoveGem(moveList[i]));
            }

            moveList.Clear();
        }
    }

    /// <summary>
    /// Adds a fall space to the gem at a cell and queues it to move; empty cells are skipped.
    /// </summary>
    private void AddFallSpace(int r, int c)
    {
        int index = KeyFromCoords(r, c);
        if (gems[index] != null)
        {
            gems[index].m_fallSpaces++;
            gemLists["move"].AddUnique(gems[index]);
        }
    }

    /// <summary>
    /// Restores normal time after the match slow-down; it is invoked by name, so the string in
    /// UpdateUsedGems must match it.
    /// </summary>
    private void LolTime()
    {
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Runs the exit step of the current state, switches, then runs the entry step of the new one.
    /// Leaving Playing logs the board time and resets the time scale in case a slow-down is still
    /// pending.
    /// </summary>
    void ChangeState(State newState)
    {
        switch (curState)
        {
            case State.Initializing:
                break;
            case State.Preparing:
                break;
            case State.Playing:
                GameLogger.SetGemboardTime(boardTime);

                Time.timeScale = 1f;
                break;
            case State.Concluding:
                break;
            case State.Inactive:
                break;
        }

        curState = newState;
        pendingStateChange = false;

        switch (curState)
        {
            case State.Initializing:
                break;
            case State.Preparing:
                // Each region has its own music folder, and the track path is built from the
                // region's name.
                string track = "Music/" + user.m_currentBattle.m_regionArea.ToString() + "/Gemboard/Start";
                MusicManager.Instance.PlayMusic(track);
                EventGameState eEvent = new EventGameState(EventGameState.eGameState.BoardCountDown, 0, 0);
                eventM.AddEvent(eEvent.AsEvent);
                // The countdown animation; the BoardTimeFinish event that follows moves the board
                // to Playing.
                boardLock.Play("CountDown", 0, 0);
                break;
            case State.Playing:
                EventGameState eEvent2 = new EventGameState(EventGameState.eGameState.BoardStart, 0, 0);
                eventM.AddEvent(eEvent2.AsEvent);

                boardTime = 0;
                boardCover.speed = 1f;
                // Opens the gate from 0.55 of its animation and shows the panels; the right panel
                // is set to the end of its collapse so it stays hidden until the first combo.
                boardCover.Play("BoardGate_Transition", 0, 0.55f);
                boardPanelLeft.gameObject.SetActive(true);
                boardPanelLeft.Play("Expand", 0, 0);
                boardPanelRight.gameObject.SetActive(true);
                boardPanelRight.Play("Collapse", 0, 1);
                boardStatues.gameObject.SetActive(true);
                boardStatues.Play("BoardStatue_Expand", 0, 0);
                // The first hint waits HELP_TIMER seconds.
                nextHighlight = Time.time + HELP_TIMER;
                endGemboardMusic = true;

                if (useTime)
                {
                    // The end time is absolute; AddTime moves it later.
                    timer = Time.time + matchTime;
                }
                else
                {
                    display.text = (totalMoves - usedMoves).ToString();
                }
                break;
            case State.Concluding:
                // The board's totals are sent once, as it closes.
                eventM.AddEvent(new EventGoldAccum(accuGold, false).AsEvent);
                eventM.AddEvent(new EventMedallionAccum(accuMedallion).AsEvent);
                eventM.AddEvent(new EventUnitBuff(accuBuff, EventUnitBuff.Target.All, EventUnitBuff.Buff.All).AsEvent);
                EventGameState eEvent3 = new EventGameState(EventGameState.eGameState.BoardRetry, 0, 0);
                eventM.AddEvent(eEvent3.AsEvent);

                // Change Animation
                noTimePopup.gameObject.SetActive(true);
                display.gameObject.SetActive(false);          // SET INACTIVE!!!
                displayAnim.gameObject.SetActive(false);      // SET INACTIVE!!!
                // Ends hints, the spree, gold rush and the selection before the gate closes.
                ResetHighlights();
                BreakComboSpree();

                boardCover.gameObject.SetActive(true);
                boardCover.Play("BoardGate_Transition", 0, 0);
                boardCover.speed = 1f;
                boardPanelLeft.Play("Collapse", 0, 0);
                boardStatues.gameObject.SetActive(true);
                boardStatues.Play("BoardStatue_Collapse", 0, 0);
                boardLock.Play("Fight", 0, 0);

                SetGoldRush(false);
                DeselectGem();
                break;
            case State.Inactive:
                EventGameState eEvent4 = new EventGameState(EventGameState.eGameState.BoardEnd, 0, 0);
                eventM.AddEvent(eEvent4.AsEvent);
                // The board's child objects are hidden, and the pooled selection effects and gems
                // go back to the pool (as the board's children, the gems would die with it).
                SetBoardActive(false);

                Transform board = transform.FindChild("Board");
                board.gameObject.SetActive(false);

                // Reverses the setup from Start so the effects can go back to the pool.
                for (int i = 0; i < cacheSelectedGemEfx.Length; i++)
                {
                    cacheSelectedGemEfx[i].m_canReturn = true;
                    cacheSelectedGemEfx[i].ReturnDel -= HideGemSelect;
                    cacheSelectedGemEfx[i].Return();
                }

                // The grid gems go back to the pool here, not in OnDestroy.
                for (int i = 0; i < gems.Length; i++)
                {
                    if (gems[i] != null)
                    {
                        poolM.Return(gems[i].gameObject);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Per-frame work for the current state. In Playing it advances boardTime, shakes the combo
    /// panel once, runs hints and ends the board when time or moves run out, but only after moving
    /// and used gems finish, so the last combos resolve first.
    /// </summary>
    void UpdateState()
    {
        switch (curState)
        {
            case State.Initializing:
                break;
            case State.Preparing:
                break;
            case State.Playing:
                boardTime += Time.deltaTime;
                if (accumComboSpree > 0)
                {
                    if (!comboToggle && Time.time > comboShakeTime)
                    {
                        comboToggle = true;
                        boardPanelRight.Play("Shake", 0, 0);
                    }
                }

                UpdateGemHighlighter();

                if (useTime)
                {
                    // TimeLeft rounds up and also drives the blitz animation and the beeps.
                    float displayedTime = TimeLeft();
                    display.text = displayedTime.ToString("0");

                    if (displayedTime < 10f)
                    {
                        boardDisplay.text = display.text;
                    }
                    else
                    {
                        boardDisplay.text = string.Empty;
                    }

                    if (Time.time >= timer)
                    {
                        if (movingGems <= 0 && gemLists["used"].Count <= 0)
                        {
                            ChangeState(State.Concluding);
                        }
                    }
                    else if (endGemboardMusic && !isGoldRush && displayedTime <= INPUT_SENSITIVITY)
                    {
                        // With 20 or fewer seconds shown and no gold rush, the end track starts,
                        // once.
                        endGemboardMusic = false;
                        Battle battle = user.m_currentBattle;
                        string track = "Music/" + battle.m_regionArea.ToString() + "/Gemboard/End";
                        MusicManager.Instance.PlayMusic(track);
                    }

                    // GoldRush Sound
                    if (endGoldRushAudio && displayedTime < 1f)
                    {
                        // The gold rush sound plays when under one second is left, once per gold
                        // rush.
                        eventM.AddEvent(new EventAudio("SFX/GoldRush/Event", null).AsEvent);
                        endGoldRushAudio = false;
                    }
                }
                else
                {
                    if (MovesLeft() <= 0 && movingGems <= 0 && gemLists["used"].Count <= 0)
                    {
                        ChangeState(State.Concluding);
                    }
                }

                break;
            case State.Concluding:
                // Waits both for the finished gate animation and for the time-up popup to be gone.
                if (pendingStateChange && !noTimePopup.gameObject.activeInHierarchy)
                {
                    ChangeState(State.Inactive);
                }

                break;
            case State.Inactive:
                break;
        }
    }

    /// <summary>
    /// At hint time, ends the spree and highlights one possible move. The tutorial board highlights
    /// the first candidate, the same gem BoardHasPotentialCombinations recorded as firstMatch;
    /// otherwise one is picked at random. An empty hint list requests a recheck, which can lead to
    /// a scramble when no move exists.
    /// </summary>
    private void UpdateGemHighlighter()
    {
        if (nextHighlight != 0 && Time.time >= nextHighlight)
        {
            nextHighlight = 0;
            List<BattleGem> highlightList = gemLists["highlight"];
            int length = highlightList.Count;

            BreakComboSpree();

            if (length > 0)
            {
                if (user.m_currentBattle.m_id == 0 && TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_04) == 0)
                {
                    highlightIndex = 0;
                    highlightList[0].Highlight();
                }
                else
                {
                    highlightIndex = UnityEngine.Random.Range(0, length);
                    highlightList[highlightIndex].Highlight();
                }
            }
            else
            {
                TDebug.LogWarning("Our highlight list length is 0 why isnt the board scrambled?");
                checkForCombos = true;
            }

        }
    }

    /// <summary>
    /// Flat row-major index: (2,3) gives 3 + 2 * 8 = 19. There is no bounds check, so (-1,3) gives
    /// -5.
    /// </summary>
    public int KeyFromCoords(int r, int c)
    {
        return (c + (r * columns));
    }

    /// <summary>
    /// Inverse of KeyFromCoords: 19 gives row 2, column 3.
    /// </summary>
    void CoordsFromKey(int key, out int r, out int c)
    {
        r = key / columns;
        c = key - (r * columns);
    }

    /// <summary>
    /// Same as above, packed into a Vector2 with x as the row and y as the column.
    /// </summary>
    Vector2 CoordsFromKey(int key)
    {
        int r = Mathf.FloorToInt(key/columns);
        int c = key - (r*columns);
        return new Vector2(r, c);
    }

    /// <summary>
    /// Manhattan distance between two cells: 1 for orthogonal neighbours, 2 for diagonal ones and 0
    /// for the same cell.
    /// </summary>
    private int Adjacent(int r1, int c1, int r2, int c2)
    {
        int adjacent = Mathf.Abs(r1 - r2);
        adjacent += Mathf.Abs(c1 - c2);
        return adjacent;
    }
    
    /// <summary>
    /// Stores a gem in a cell. If a different idle gem still claims these coordinates, it gets one
    /// more fall space and is queued to move, so it does not sit unreferenced under the new gem.
    /// </summary>
    private void SetGemArray(int r, int c, BattleGem gem)
    {
        int index = KeyFromCoords(r, c);

        if(gems[index] == gem){
            return;
        }

        if (gems[index] != null && !gems[index].m_inUse && gems[index].m_row == r && gems[index].m_column == c)
        {
            TDebug.LogWarning("You are about to Null out gem: " + gems[index].name + " Adding a fall space.");
            gems[index].m_fallSpaces++;
            gemLists["move"].AddUnique(gems[index]);
        }

        gems[index] = gem;
    }

    /// <summary>
    /// Unchecked store, used while CreateBoard fills empty cells.
    /// </summary>
    private void SetGemArray(int index, BattleGem gem){
        gems[index] = gem;
    }

    /// <summary>
    /// Input is allowed only while Playing, and with inputLimit only when no gem is moving.
    /// </summary>
    public bool CanInput()
    {
        if(inputLimit && movingGems > 0)
        {
            return false;
        }

        switch (curState)
        {
            case State.Playing:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Three gems play Smash plus Break, four play LineBreak plus LineBreakLightning, and five play
    /// FiveMatchBreak alone; any other size, such as a one-gem clear or a six, sounds like three.
    /// </summary>
    private void PlayMatchAudio(int numGemsMatched)
    {
        string audio = "SFX/Gems/";

        switch (numGemsMatched)
        {
            case 3:
                audio += "Smash";
                eventM.AddEvent(new EventAudio("SFX/Gems/Break", null));
                break;
            case 4:
                audio += "LineBreak";
                eventM.AddEvent(new EventAudio(audio + "Lightning", null));
                break;
            case 5:
                audio += "FiveMatchBreak";
                break;
            default:
                audio += "Smash";
                eventM.AddEvent(new EventAudio("SFX/Gems/Break", null));
                break;
        }
        EventAudio eAudio2 = new EventAudio(audio, null);
        eventM.AddEvent(eAudio2.AsEvent);
    }

    public Vector3 LeftPanelPosition()
    {
        return buffDisplay.transform.position;
    }

    /// <summary>
    /// Lays out the grid row by row from the top-left cell. Each cell gets a zone and, unless it is
    /// a hole, a pooled gem with a starting type, and the row and column positions are recorded.
    /// With gemOffset (0,0), a gem size of 1 and gemSpacer 0.1, cell (1,2) sits at x 2.2, y -1.1.
    /// After the layout it makes sure a move exists and applies the tutorial overrides.
    /// </summary>
    void CreateBoard()
    {
        int length = rows * columns;
        zones = new BoardZone[length];
        gems = new BattleGem[length];

        int row = 0;
        int col = 0;

        rowPositions = new float[rows];
        columnPositions = new float[columns];

        zPos = -29.0f;

        for (int i = 0; i < length; i++)
        {
            // Increment Row
            if (i != 0 && (i % columns) == 0)
            {
                row++;
            }

            // Change to col
            col = i - (row * columns);

            // Create a zone maybe hole.
            BoardZone zone = new BoardZone(row, col, holes == null ? false : holes[i]);
            zones[i] = zone;

            // Direction-changer boards turn the centre 2 by 2 cells into holes.
            if (col == 3 || col == 4)
            {
                if (row == 3 || row == 4)
                {
                    if (directionOnMatch)
                    {
                        zones[i].isHole = true;
                    }
                }
            }

            if (!zones[i].isHole)
            {
                /* Setup Transform */
                BattleGem gem = poolM.Get("BattleGem").GetComponent<BattleGem>();
                gem.name = "BattleGem" + i;
                gem.transform.parent = this.transform;
                gem.transform.localPosition = new Vector3(gemOffset.x + (col * (BattleGem.Width + gemSpacer)), gemOffset.y - (row * (BattleGem.Height + gemSpacer)), zPos);
                gem.m_row = row;
                gem.m_column = col;
                SetGemArray(i, gem);
                // removeGem is false because the new gem is in no colour list yet; ScrambleGem
                // checks its type against the gems above and to the left, which are already
                // placed.
                ScrambleGem(i, GemSubType.Standard, false);
            }
            else if (zones[i].holeArt != null)
            {
                zones[i].holeArt.transform.position = new Vector3(gemOffset.x + (zones[i].column * (BattleGem.Width + gemSpacer)), gemOffset.y - (zones[i].row * (BattleGem.Height + gemSpacer)), this.transform.position.z + zPos);
            }

            // Setup edge values for movement
            if (rowPositions[row] == 0)
            {
                // A slot still at 0 counts as unset; a real 0 position is simply recomputed to the
                // same value.
                rowPositions[row] = gemOffset.y - (row * (BattleGem.Height + gemSpacer));
            }

            if (columnPositions[col] == 0)
            {
                columnPositions[col] = gemOffset.x + (col * (BattleGem.Width + gemSpacer));
            }
        }

        // Positive, since y falls with each row.
        rowDistance = rowPositions[0] - rowPositions[1];
        rowStart = rowPositions[0] + (BattleGem.Height / 2);
        columnStart = columnPositions[0] - (BattleGem.Width / 2);

        // Scratch gem that is never placed in the grid.
        spareGem = poolM.Get("BattleGem").GetComponent<BattleGem>();

        // Tutorial battles whose flag is unset record the first hint combo, so this must be set
        // before the move check below.
        switch (user.m_currentBattle.m_id)
        {
            case 0: //TUTORIAL #1
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_04) == 0)
                {
                    setupFirstMatch = true;
                }

                break;
            case 1: //TUTORIAL #2
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_22) == 0)
                {
                    setupFirstMatch = true;
                }

                break;
            case 2: //TUTORIAL #3
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_19) == 0)
                {
                    setupFirstMatch = true;
                }

                break;
            case 3: //TUTORIAL #4
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_30) == 0)
                {
                    setupFirstMatch = true;
                }

                break;
        }
        // The starting layout must offer a move; otherwise a scramble starts.
        if (!BoardHasPotentialCombinations() && !isBoardScrambling)
        {
            StartCoroutine(ScrambleBoard());
        }

        // The tutorial overrides turn the first hint candidate found above into a medallion or a
        // rainbow, so the guided first move uses it.
        switch (user.m_currentBattle.m_id)
        {
            case 1: //TUTORIAL #2
                //Medallion Override
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_21) == 0)
                {
                    BattleGem b = gemLists["highlight"][0];
                    int i = KeyFromCoords(b.m_row, b.m_column);
                    OverrideGem(i, b.m_gemType, GemSubType.Medallion);
                }

                break;
            case 3: //TUTORIAL #4
                //Rainbow Override
                if (TutorialManager.GetTutorialFlag(TutorialManager.Tutorial.Tutorial_30) == 0)
                {
                    BattleGem b = gemLists["highlight"][0];
                    int i = KeyFromCoords(b.m_row, b.m_column);
                    OverrideGem(i, GemType.Rainbow, GemSubType.Standard);
                }

                break;
        }

        // Update does nothing until this is set.
        initalized = true;
    }

    /// <summary>
    /// Shows or hides the board sprites, gold rush bar, statues, spinner and gems together; a call
    /// matching the current state does nothing.
    /// </summary>
    void SetBoardActive(bool active)
    {
        if (boardSprites.gameObject.activeSelf == active)
        {
            return;
        }

        uiGoldRushBar.Instance.gameObject.SetActive(active);
        boardSprites.gameObject.SetActive(active);
        boardStatues.gameObject.SetActive(active);

        if(directionOnMatch){
            directionSpinner.gameObject.SetActive(active);
        }

        if (gems.Length <= 0)
        {
            TDebug.LogError("You are trying to call 'SetGemsActive' whilst no gems exists.");
            return;
        }

        SetGemsActive(active);
    }

    /// <summary>
    /// Always updates the bar, board sprites and popups; the music, sound and panel sprites change
    /// only when the state actually flips. Turning gold rush on also adds one second and fades the
    /// screen.
    /// </summary>
    void SetGoldRush(bool toggle)
    {
        uiGoldRushBar.Instance.SetGoldRush(toggle);

        if (isGoldRush != toggle)
        {
            string track;
            if (toggle)
            {
                track = "Music/GoldRush";
                EventAudio eGoldRush = new EventAudio("SFX/GoldRush/Event", null);
                eventM.AddEvent(eGoldRush.AsEvent);
                endGoldRushAudio = true;

                displayAnim.GetComponent<tk2dSprite>().SetSprite("Board_TimeCounter_Gold");
                boardPanelLeft.transform.GetChild(0).GetComponent<tk2dSprite>().SetSprite("ComboPanel_Right_Gold");
                boardPanelRight.transform.GetChild(0).GetComponent<tk2dSprite>().SetSprite("ComboPanel_Right_Gold");
            }
            else
            {
                track = "Music/" + user.m_currentBattle.m_regionArea.ToString() + "/Gemboard/Start";
                displayAnim.GetComponent<tk2dSprite>().SetSprite("Board_TimeCounter");
                boardPanelLeft.transform.GetChild(0).GetComponent<tk2dSprite>().SetSprite("ComboPanel_Right");
                boardPanelRight.transform.GetChild(0).GetComponent<tk2dSprite>().SetSprite("ComboPanel_Right");
            }

            MusicManager.Instance.PlayMusic(track);
        }

        isGoldRush = toggle;

        boardSprites.SetGold(toggle);
        goldRushPopup.gameObject.SetActive(toggle);
        goldRushGlimmer.gameObject.SetActive(toggle);
        if (toggle)
        {
            // Adding Time to compensate for the bling pop-up.
            AddTime(1f);
            StartCoroutine(SkillManager.Instance.FadeScreen(0.25f, 0.8f, 0.25f));
        }
    }

    /// <summary>
    /// Counts a combo toward the spree and shows it. A combo before comboExpireTime, or the first
    /// one, extends the spree, while a late one restarts it at 1 through BreakComboSpree(1, 1).
    /// With combos at 10 s, 12 s and 16 s, the second lands before 13 s and makes 2, and the third
    /// comes after 15 s and restarts at 1. The shake, expiry and hint times are then reset from
    /// now.
    /// </summary>
    void AddComboSpree(Vector3 pos)
    {
        Color c1 = new Color(0.95f, 0.76f, 0.29f);
        Color c2 = new Color(0.66f, 0.16f, 0.03f);
        float time = Time.time;

        comboToggle = false;

        if (accumComboSpree == 0)
        {
            boardPanelRight.Play("Expand", 0, 0);
        }
        else
        {
            boardPanelRight.Play("Idle", 0, 0);
        }

        if (time < comboExpireTime || comboExpireTime == 0)
        {
            pitchCount += 0.2f;
            comboSpree++;
            accumComboSpree++;

            // Wraps 11 back to 1; accumComboSpree is not wrapped.
            if (comboSpree > MAX_COMBO_SPREE)
            {
                comboSpree -= MAX_COMBO_SPREE;
            }

            if (accumComboSpree % NARRATOR_COMMENT_COMBO_SPREE == 0)
            {
                ArmyManager.Instance.CheerArmy(UnitControl.Player, false);
            }
        }
        else
        {
            BreakComboSpree(1, 1);
        }
        
        comboDisplay.text = accumComboSpree.ToString();
        comboDisplay.transform.localScale = new Vector3(2, 2, 2);
        comboDisplay.color = Color.white;
        comboDisplay.color2 = new Color(0.8f, 0.8f, 0.8f);
        
        // Pulses the counter: doubled in size and white, then scaled back and faded to the spree
        // colours over half a second.
        StartCoroutine(coroutineM.Scale(comboDisplay.transform, Vector3.one, 0.5f));
        StartCoroutine(coroutineM.FadeGradient(comboDisplay, c1, c2, 0.5f));

        GameObject efx = poolM.Get("Effect_GemCombo");
        if (efx != null)
        {
            efx.transform.position = new Vector3(pos.x, pos.y, zPos - 1f);
            efx.GetComponent<Effect_Combo>().SetCombo(accumComboSpree);
        }

        lastComboTime = time;
        comboShakeTime = lastComboTime + 1.5f;
        comboExpireTime = lastComboTime + COMBO_SPREE_TIME;
        nextHighlight = time + COMBO_SPREE_TIME;
    }

    /// <summary>
    /// Ends a running spree by sending its length and resetting the counters to the given values.
    /// The defaults also collapse the right panel, while AddComboSpree passes 1, 1 so a restarted
    /// spree keeps the panel open.
    /// </summary>
    void BreakComboSpree(int spree = 0, int accumSpree = 0)
    {
        if (comboSpree == 0)
            return;

        eventM.AddEvent(new EventComboEnd(comboSpree).AsEvent);

        comboToggle = false;

        comboSpree = spree;
        accumComboSpree = accumSpree;
        pitchCount = 0;
        comboExpireTime = 0;
        if (spree == 0 && accumSpree == 0)
        {
            boardPanelRight.Play("Collapse", 0, 0);
        }
    }

    /// <summary>
    /// Pushes the next hint out, removes the current hint's glow and empties the candidate list.
    /// </summary>
    void ResetHighlights()
    {
        nextHighlight = Time.time + HELP_TIMER;
        List<BattleGem> highlights = gemLists["highlight"];
        if (highlightIndex > -1 && highlights.Count > highlightIndex)
        {
            highlights[highlightIndex].Dehighlight();
        }
        highlightIndex = -1;
        highlights.Clear();
    }

    /// <summary>
    /// Counts only in move mode; failed swaps pass false and cost a move only when onlyMatches is
    /// off.
    /// </summary>
    void IncreaseMoveCount(bool wasMatch)
    {
        if (useTime) return;
        if (!onlyMatches)
        {
            usedMoves++;
        }
        else
        {
            if (wasMatch) usedMoves++;
        }
        display.text = (totalMoves - usedMoves).ToString();
    }

    /// <summary>
    /// Moves left also drive the blitz display, which starts at 5.
    /// </summary>
    int MovesLeft()
    {
        int movesLeft = totalMoves - usedMoves;

        CheckTimerDisplay(movesLeft, 5);
        return movesLeft;
    }


    /// <summary>
    /// Whole seconds left, rounded up: 9.2 s shows 10, and any time past the end shows 0. The blitz
    /// display starts at 10.
    /// </summary>
    float TimeLeft()
    {
        if (!useTime) return 0;
        float timeLeft = timer - Time.time;
        float roundedUp = Mathf.Ceil(timeLeft);

        if (timeLeft < 0)
        {
            timeLeft = 0f;
        }
        CheckTimerDisplay((int)roundedUp, 10);

        return Mathf.Max(roundedUp, 0);
    }

    /// <summary>
    /// Reacts only when the value changes. It starts the blitz animation when the value first drops
    /// to the limit and returns to idle above it; every change at or below the limit beeps and
    /// pulses the display white before fading it back to its own colours.
    /// </summary>
    void CheckTimerDisplay(int val, int limit)
    {
        int cache = (int)lastTimeLeft;
        if (cache != val)
        {
            lastTimeLeft = val;

            if (val <= limit && !timerBlitzing)
            {
                timerBlitzing = true;
                displayAnim.Play("blitz");
            }
            else if (val > limit && timerBlitzing)
            {
                timerBlitzing = false;
                displayAnim.Play("idle");
            }

            if (val <= limit)
            {
                eventM.AddEvent(new EventAudio("SFX/UI/Beep", null).AsEvent);
                Color c1 = display.color;
                Color c2 = display.color2;
                display.transform.localScale = new Vector3(2, 2, 2);
                display.color = Color.white;
                display.color2 = new Color(0.8f, 0.8f, 0.8f);

                StartCoroutine(coroutineM.Scale(display.transform, Vector3.one, 0.5f));
                StartCoroutine(coroutineM.FadeGradient(display, c1, c2, 0.5f));
            }
        }
    }

    /// <summary>
    /// Whether the timer display is currently playing its blitz animation.
    /// </summary>
    private bool timerBlitzing = false;
    
    /// <summary>
    /// Extends the absolute end time; does nothing in move mode.
    /// </summary>
    void AddTime(float extra)
    {
        if (!useTime) return;
        timer += extra;
    }

    /// <summary>
    /// Reshuffles the board when no move is left. It adds two seconds, closes the gate, empties the
    /// working lists and re-rolls every plain gem until a move exists, gems start moving, or under
    /// 0.2 s of play remain. Special gems keep their places, and colour gems with a special subtype
    /// go back into their colour lists. The gate stays closed for at least 0.3 s of real time, then
    /// reopens before input returns.
    /// </summary>
    IEnumerator ScrambleBoard()
    {
        // Flag to stop input
        if (!isBoardScrambling)
        {
            // Blocks input, the combo pass and further scrambles until the end.
            isBoardScrambling = true;
            scramblePopup.gameObject.SetActive(true);
            boardCover.gameObject.SetActive(true);
            scramblePopup.Play("GoldRush_SlideCompile", 0, 0);
            if (curState == State.Playing)
                boardLock.Play("BoardGate Pause", 0, 0);
            boardCover.Play("BoardGate_Transition", 0, 0);
            boardStatues.Play("BoardStatue_Collapse", 0, 0);

            // Increase timer
            AddTime(2f);

            yield return new WaitForSeconds(0.5f);
            boardCover.Play("BoardGate_Closed", 0, 0);

            // reset stuff
            eventM.AddEvent(new Event(eEvent.BoardReset));
            ResetHighlights();
            DeselectGem();

            gemLists["used"].Clear();
            gemLists["move"].Clear();
            gemLists["check"].Clear();
            gemLists["red"].Clear();
            gemLists["blue"].Clear();
            gemLists["orange"].Clear();
            gemLists["yellow"].Clear();
            gemLists["purple"].Clear();
            gemLists["green"].Clear();

            // Real time, so a slowed time scale does not stretch the measurement.
            float scrambleDuration = Time.realtimeSinceStartup;
            do
            {
                // Ignore special
                for (int i = 0; i < rows * columns; i++)
                {
                    BattleGem gem = gems[i];

                    if (gem != null && gem.m_gemType != GemType.Goo && gem.m_gemType != GemType.Destructible && gem.m_gemType != GemType.Frozen && gem.m_gemType != GemType.Rainbow && gem.m_gemType != GemType.Time && gem.m_subType != GemSubType.Medallion && gem.m_subType != GemSubType.Bomb && gem.m_subType != GemSubType.Money && gem.m_subType != GemSubType.AttackBuff)
                    {
                        ScrambleGem(i, GemSubType.Standard, false);
                    }
                    else if (gem != null && gem.m_gemType <= GemType.Orange)
                    {
                        // Colour values sit at or below Orange, and the key is the lower-cased
                        // name, so Red goes to "red".
                        gemLists[gem.m_gemType.ToString().ToLower()].Add(gem);
                    }
                }
            } while (movingGems <= 0 && !BoardHasPotentialCombinations() && (!useTime || curState != State.Playing || timer - Time.time > 0.2f));
            scrambleDuration = Time.realtimeSinceStartup - scrambleDuration;

            if (scrambleDuration < 0.3f)
                yield return new WaitForSeconds(0.3f - scrambleDuration);
            else
                yield return new WaitForEndOfFrame();

            if (curState == State.Playing)
                boardLock.Play("BoardGate Pause", 0, 0);
            boardCover.Play("BoardGate_Transition", 0, 0.55f);
            boardStatues.Play("BoardStatue_Expand", 0, 0);

            yield return new WaitForSeconds(0.5f);
            scramblePopup.gameObject.SetActive(false);
            isBoardScrambling = false;
        }

    }

    /// <summary>
    /// Turns the fall direction a quarter turn: North, East, South, West, then North again. The
    /// spinner target is -90 times the new value, wrapped into 0..360 unless the spinner is exactly
    /// at 0; East gives -90, or 270 after wrapping, and the spinner rotates there over 0.25 s.
    /// </summary>
    void ChangeDirection()
    {
        if(directionOnMatch == false){
            return;
        }

        pendingDirChange = false;
        fallDirection = (FallDirection)(((int)fallDirection + 1) % 4);

        // North = 0
        // East = -90
        // South = -180 (180)
        // West = -270 (90)

        float val = -90f * (int)fallDirection;
        if (directionSpinner.eulerAngles.z != 0) // if it starts at 0 dont transform it
        {
            val = (val + 360f) % 360;
        }

        Briteto.EffectManager.RotateTo(this, directionSpinner.gameObject, new Vector3(0f, 0f, val), 0.25f,
            Briteto.EffectManager.TransformData.TransitionType.SquareRoot);
    }

    // Score conditions
    void AddGold(int amount)
    {
        // With the gold advert multiplier at 2, a 20-gold pickup adds 40. The counter is then
        // pulsed like the other panel numbers.
        amount *= boardGoldMultiplier;
        accuGold += amount;
        goldDisplay.text = accuGold.ToString();
        Color c1 = goldDisplay.color;
        Color c2 = goldDisplay.color2;
        goldDisplay.transform.localScale = new Vector3(2, 2, 2);
        goldDisplay.color = Color.white;
        goldDisplay.color2 = new Color(0.8f, 0.8f, 0.8f);
        StartCoroutine(coroutineM.Scale(goldDisplay.transform, new Vector3(1, 1, 1), 0.5f));
        StartCoroutine(coroutineM.FadeGradient(goldDisplay, c1, c2, 0.5f));
    }

    /// <summary>
    /// Adds medallions to the board total and pulses the counter; no multiplier applies.
    /// </summary>
    void AddMedallion(int amount)
    {
        accuMedallion += amount;
        medallionDisplay.text = accuMedallion.ToString();
        Color c1 = medallionDisplay.color;
        Color c2 = medallionDisplay.color2;
        medallionDisplay.transform.localScale = new Vector3(2, 2, 2);
        medallionDisplay.color = Color.white;
        medallionDisplay.color2 = new Color(0.8f, 0.8f, 0.8f);
        StartCoroutine(coroutineM.Scale(medallionDisplay.transform, new Vector3(1, 1, 1), 0.5f));
        StartCoroutine(coroutineM.FadeGradient(medallionDisplay, c1, c2, 0.5f));
    }

    /// <summary>
    /// Adds to the buff total that is sent when the board concludes, and pulses the counter.
    /// </summary>
    void AddBuff(int amount)
    {
        accuBuff += amount;
        buffDisplay.text = accuBuff.ToString();
        Color c1 = buffDisplay.color;
        Color c2 = buffDisplay.color2;
        buffDisplay.transform.localScale = new Vector3(2, 2, 2);
        buffDisplay.color = Color.white;
        buffDisplay.color2 = new Color(0.8f, 0.8f, 0.8f);
        StartCoroutine(coroutineM.Scale(buffDisplay.transform, new Vector3(1, 1, 1), 0.5f));
        StartCoroutine(coroutineM.FadeGradient(buffDisplay, c1, c2, 0.5f));
    }

    /// <summary>
    /// Runs when a unit spawn icon reaches its spawn point: the icon vanishes and the combo event
    /// it carries is sent, which UpdateEvents counts toward the army cap.
    /// </summary>
    void OnMoveComplete(Effect_Move effectMove)
    {
        effectMove.GetComponent<Animator>().SetTrigger("Vanish");
        UnitSpawnIcon unitSpawnIcon = effectMove.GetComponent<UnitSpawnIcon>();
        eventM.AddEvent(new EventGemCombo(unitSpawnIcon.comboType, unitSpawnIcon.trueCombo, unitSpawnIcon.accumCombo, true, false, false, 0).AsEvent);
    }

    /// <summary>
    /// Clears one combo and pays for it. It extends the spree and clears by size: one gem, three, a
    /// full line for four, a cross for five or more. It counts rainbows among the cleared gems and
    /// then either clears a colour, blasts the whole board or handles the plain specials.
    /// Medallions are paid from how many medallion gems left their list; match events, a unit spawn
    /// icon and gold rush gold follow.
    /// </summary>
    void ProcessCombo(BattleGem[] combo)
    {
        List<BattleGem> modifiedList = gemLists["used"];
        BattleGem[] extraGems = null;
        int gemCount = combo.Length;
        int explodedCount = 0;
        int rainbowCount = 0;
        // Medallion gems on the board before clearing; the drop after clearing is the number
        // collected. Going from 3 to 1 with three gems used gives AddMedallion 3 * 2 = 6.
        int count = gemLists["medallion"].Count;

        GemType comboType = combo.AsGemType();

        if (settings.m_logMessages)
        {
            string output = "Processing Combo:\n";
            for (int i = 0; i < gemCount; i++)
            {
                output += i + ". " + combo[i].name + " (" + combo[i].m_row + ", " + combo[i].m_column + ")\n";
            }
            TDebug.Log(output);
        }

        /* Add combo spree litrally before needed anything */
        AddComboSpree(combo[Random.Range(0, gemCount)].transform.position);

        // Process appropriately
        if (combo.Length == 1)
        {
            // One gem comes from BottomOfBoard, three is a plain line, four clears a whole line
            // and five or more a cross; a pair only logs an error.
            Process1Combo(combo[0]);
        }
        else if (combo.Length == 3)
        {
            Process3Combo(combo);
        }
        else if (combo.Length == 4)
        {
            extraGems = Process4Combo(combo);
        }
        else if (combo.Length >= 5)
        {
            extraGems = Process5Combo(combo);
        }
        else
        {
            TDebug.LogError("A combo " + combo.Length + " was passed and we did not handle it.");
        }
        // Everything queued for refill so far, including gems from earlier combos in the same
        // frame.
        int usedCount = modifiedList.Count;

        /* Send the amount of rainbows reguardless of amount */
        if (combo.Length <= 3)
        {
            // Small combos count rainbows among their own gems, while line and cross clears count
            // them among everything they cleared.
            for(int i = 0; i < combo.Length; i++)
            {
                rainbowCount += combo[i].m_gemType == GemType.Rainbow ? 1 : 0;
            }
        }
        else
        {
            for (int i = 0; i < extraGems.Length; i++)
            {
                rainbowCount += extraGems[i].m_gemType == GemType.Rainbow ? 1 : 0;
            }
        }

        // Rainbow check
        if (rainbowCount > 0)
        {
            eventM.AddEvent(new EventRainbowGemCombo(rainbowCount).AsEvent);

            if (rainbowCount == 1)
            {
                // One rainbow clears every gem on the board of the combo's colour; a combo type
                // that is not a colour scans the whole grid.
                GemType t = comboType;
                BattleGem[] typeList = null;
                switch (t)
                {
                    case GemType.Blue:
                        typeList = gemLists["blue"].ToArray();
                        break;
                    case GemType.Green:
                        typeList = gemLists["green"].ToArray();
                        break;
                    case GemType.Orange:
                        typeList = gemLists["orange"].ToArray();
                        break;
                    case GemType.Purple:
                        typeList = gemLists["purple"].ToArray();
                        break;
                    case GemType.Red:
                        typeList = gemLists["red"].ToArray();
                        break;
                    case GemType.Yellow:
                        typeList = gemLists["yellow"].ToArray();
                        break;
                    default:
                        typeList = gems;
                        break;
                }

                int listCount = typeList.Length;
                BattleGem gem = null;

                for (int i = 0; i < listCount; i++)
                {
                    gem = typeList[i];
                    if (gem != null && gem.m_gemType == t)
                    {
                        NotifyAdjacent(gem);
                        if (gem.Explodeable())
                        {
                            explodedCount++;
                        }

                        ProcessSpecial(gem);
                        gem.Explode(0f, pitchCount, null);
                        modifiedList.AddUnique(gem);
                    }
                }

                int medallionCount = gemLists["medallion"].Count;
                count = count - medallionCount;
                if (count > 0)
                {
                    // Medallions pay by the combo size plus the exploded gems, times the
                    // medallions collected.
                    AddMedallion((combo.Length + explodedCount) * count);
                }
                eventM.AddEvent(new EventAudio("SFX/Gems/RainbowColourBreak", null));
            }
            else if (rainbowCount >= 2)
            {
                // Two or more rainbows blast every gem on the board. Each gem explodes after its
                // distance from the middle gem divided by 16 seconds, so a gem 4 units away waits
                // 0.25 s. AddGemToUsedList runs as each one goes and counts doubleRainbowCount
                // back to 0, which holds the refill until all have exploded.
                doubleRainbowCount = 0;
                gemLists["used"].Clear();

                BattleGem middleGem = GetMiddleGem(combo);

                // Create a new Shockwave
                GameObject efx = poolM.Get("Effect_GemExplode_DoubleRainbow");
                if (efx != null)
                {
                    efx.transform.position = new Vector3(middleGem.transform.position.x, middleGem.transform.position.y, -25.0f);
                }

                // Bomb!
                for (int i = 0; i < gems.Length; i++)
                {
                    if (gems[i] != null)
                    {
                        doubleRainbowCount++;

                        float dist = Vector2.Distance(middleGem.transform.position, gems[i].transform.position);
                        float time = dist / 16f;

                        // Count Goldpile
                        if (gems[i].Explodeable())
                        {
                            explodedCount++;
                        }

                        gems[i].Explode(time, pitchCount, AddGemToUsedList);
                        ProcessSpecial(gems[i]);
                    }
                }

                // Rainbow sound effect
                eventM.AddEvent(new EventAudio("SFX/Gems/DoubleRainbow", null));

                // Medallions collected times the number of gems blasted.
                if (count > 0) AddMedallion(count * doubleRainbowCount);
            }
        }

        // Other types
        else
        {
            // No rainbow: play the sound for the combo size and settle specials for every queued
            // used gem.
            PlayMatchAudio(gemCount);

            for (int i = 0; i < usedCount; i++)
            {
                ProcessSpecial(modifiedList[i]);
            }

            // Add medallion to total amount.
            int medallionCount = gemLists["medallion"].Count;
            count = count - medallionCount;
            if (count > 0)
            {
                AddMedallion(usedCount * count);
            }
        }


        // Check how many we actually removed and pass in what type we removed
        int len = ((extraGems == null) ? gemCount : extraGems.Length) + explodedCount;
        eventM.AddEvent(new EventGemMatched(comboType, gemCount, accumComboSpree, true, false).AsEvent);

        //Don't spawn more at army cap.
        if (spawnedUnits >= ArmyLimit)
        {
            // At the army cap no icon flies, and the combo event is sent straight away instead.
            eventM.AddEvent(new EventGemCombo(comboType, gemCount, accumComboSpree, true, false, false, 0).AsEvent);
        }
        else //Under army cap, spawn unit.
        {
            UnitClass unitClass = GemManager.Instance.GemToClass(comboType);
            // A combo type without a unit class spawns nothing and sends no combo event.
            if (unitClass != UnitClass.None)
            {
                GameObject unitSpawn = poolM.Get("Effect_UnitSpawnIcon");
                if (unitSpawn != null)
                {
                    Vector3 pos = combo[Random.Range(0, gemCount)].transform.position;
                    unitSpawn.transform.position = new Vector3(pos.x, pos.y, zPos - 1);
                    UnitSpawnIcon usIcon = unitSpawn.GetComponent<UnitSpawnIcon>();
                    usIcon.comboType = comboType;
                    usIcon.trueCombo = gemCount;
                    usIcon.accumCombo = accumComboSpree;

                    Effect_Move effectMove = usIcon.moveEfx;
                    // The icon flies to a random player spawn point after 0.1 to 0.3 s, and
                    // OnMoveComplete then sends the combo event.
                    effectMove.SetDestination(ArmyManager.Instance.RandomSpawnPoint(UnitControl.Player));
                    effectMove.SetDelay(Random.Range(0.1f, 0.3f));
                    effectMove.OnComplete = OnMoveComplete;
                    usIcon.classIcon.SetSprite("Icon_" + unitClass);
                }
            }
        }

        // During gold rush every removed gem pays gold, scaled by the gold multiplier in AddGold.
        if (isGoldRush)
        {
            AddGold(len);
        }
    }

    /// <summary>
    /// Callback for each gem in a double rainbow blast once it explodes: settles its special,
    /// queues it for refill and lowers the outstanding count.
    /// </summary>
    void AddGemToUsedList(BattleGem gem)
    {
        ProcessSpecial(gem);
        gemLists["used"].AddUnique(gem);
        doubleRainbowCount--;
    }

    /** Processes a combo of only 1 gem. */
    void Process1Combo(BattleGem gem)
    {
        // Neighbours are notified before the gem goes, so specials that break from adjacent clears
        // go with it.
        NotifyAdjacent(gem);

        // Explode or Smaller
        gem.Explode(0, pitchCount);
        gemLists["used"].AddUnique(gem);
    }

    /// <summary>
    /// Clears a plain three: each gem warns its neighbours, explodes at once and is queued for
    /// refill.
    /// </summary>
    void Process3Combo(BattleGem[] combo)
    {
        List<BattleGem> usedGems = gemLists["used"];
        int length = combo.Length;

        for (int i = 0; i < length; i++)
        {
            NotifyAdjacent(combo[i]);
            combo[i].Explode(0f, pitchCount, null);
            usedGems.AddUnique(combo[i]);
        }
    }

    /// <summary>
    /// Clears the whole row or column of a four. Step i clears the cell i before and the cell i
    /// after combo[0], so the line is covered wherever combo[0] sits, and each step outward
    /// explodes 0.06 s later. With combo[0] at column 2, step 1 clears columns 1 and 3 and step 5
    /// clears only column 7. The loop runs columns times in both orientations, which covers a
    /// column because the board is square. A hang holds the refill meanwhile.
    /// </summary>
    BattleGem[] Process4Combo(BattleGem[] combo)
    {
        float timeOffset = 0.06f;
        List<BattleGem> gemList = new List<BattleGem>();
        hangTimer = Time.time + settings.m_gemHangTime;

        ComboType type = GetComboType(combo);

        for (int i = 0; i < columns; i++)
        {
            int row = combo[0].m_row - ((type == ComboType.Horizontal) ? 0 : i);
            int col = combo[0].m_column - ((type == ComboType.Veritical) ? 0 : i);
            float time = i * timeOffset;
            BattleGem removeMe = combo[0];

            if (row >= 0 && row < rows && col >= 0 && col < columns)
            {
                removeMe = gems[KeyFromCoords(row, col)];
                if (removeMe != null)
                {
                    removeMe.Explode(time, pitchCount);
                    gemList.AddUnique(removeMe);
                    gemLists["used"].AddUnique(removeMe);
                    NotifyAdjacent(removeMe);
                }
            }

            // The shockwave effect starts once, at combo[0], aligned with the cleared line.
            if (i == 0)
            {
                GameObject efx = poolM.Get("Effect_GemCombo_Explosion");
                if (efx != null)
                {
                    GemShockwave.Mode mode = type == ComboType.Horizontal ? GemShockwave.Mode.Horizontal : GemShockwave.Mode.Vertical;
                    efx.transform.parent = this.transform;
                    efx.transform.localPosition = new Vector3(removeMe.transform.localPosition.x, removeMe.transform.localPosition.y, zPos - 0.15f);
                    efx.GetComponent<GemShockwave>().SetMode(mode);
                }
            }
            else
            {
                row = combo[0].m_row + ((type == ComboType.Horizontal) ? 0 : i);
                col = combo[0].m_column + ((type == ComboType.Veritical) ? 0 : i);

                if (row >= 0 && row < rows && col >= 0 && col < columns)
                {
                    removeMe = gems[KeyFromCoords(row, col)];
                    if (removeMe != null)
                    {
                        removeMe.Explode(time, pitchCount);
                        gemList.AddUnique(removeMe);
                        gemLists["used"].AddUnique(removeMe);
                        NotifyAdjacent(removeMe);
                    }
                }
            }
        }

        return gemList.ToArray();
    }

    /// <summary>
    /// Clears a cross through the middle gem: its whole column and row, spreading outward 0.06 s
    /// per step. Step 0 covers only the middle, and from step 1 four cells go per step; with the
    /// middle at (4,4), step 1 clears (3,4), (5,4), (4,5) and (4,3). The combo's own gems are
    /// cleared afterwards as well, since a T or L reaches outside the cross.
    /// </summary>
    BattleGem[] Process5Combo(BattleGem[] combo)
    {
        float timeOffset = 0.06f;
        List<BattleGem> gemList = new List<BattleGem>();
        hangTimer = Time.time + settings.m_gemHangTime;
        BattleGem middleGem = GetMiddleGem(combo);

        for (int i = 0; i < columns; i++)
        {
            int row = middleGem.m_row - i;
            int col = middleGem.m_column;
            float time = i * timeOffset;
            BattleGem removeMe = middleGem;

            if (row >= 0 && row < rows)
            {
                removeMe = gems[KeyFromCoords(row, middleGem.m_column)];
                if (removeMe != null)
                {
                    removeMe.Explode(time, pitchCount);
                    gemList.AddUnique(removeMe);
                    gemLists["used"].AddUnique(removeMe);
                    NotifyAdjacent(removeMe);
                }
            }

            if (i == 0)
            {
                GameObject efx = poolM.Get("Effect_GemCombo_Explosion");
                if (efx != null)
                {
                    efx.transform.parent = this.transform;
                    efx.transform.localPosition = new Vector3(removeMe.transform.localPosition.x, removeMe.transform.localPosition.y, zPos - 0.15f);
                    efx.GetComponent<GemShockwave>().SetMode(GemShockwave.Mode.Cross);
                }
            }
            else
            {
                row = middleGem.m_row + i;
                if (row >= 0 && row < rows)
                {
                    removeMe = gems[KeyFromCoords(row, middleGem.m_column)];
                    if (removeMe != null)
                    {
                        removeMe.Explode(time, pitchCount);
                        gemList.AddUnique(removeMe);
                        gemLists["used"].AddUnique(removeMe);
                        NotifyAdjacent(removeMe);
                    }
                }

                col = middleGem.m_column + i;
                if (col >= 0 && col < columns)
                {
                    removeMe = gems[KeyFromCoords(middleGem.m_row, col)];
                    if (removeMe != null)
                    {
                        removeMe.Explode(time, pitchCount);
                        gemList.AddUnique(removeMe);
                        gemLists["used"].AddUnique(removeMe);
                        NotifyAdjacent(removeMe);
                    }
                }

                col = middleGem.m_column - i;
                if (col >= 0 && col < columns)
                {
                    removeMe = gems[KeyFromCoords(middleGem.m_row, col)];
                    if (removeMe != null)
                    {
                        removeMe.Explode(time, pitchCount);
                        gemList.AddUnique(removeMe);
                        gemLists["used"].AddUnique(removeMe);
                        NotifyAdjacent(removeMe);
                    }
                }
            }
        }

        for (int i = 0; i < combo.Length; i++)
        {
            combo[i].Explode(0f, pitchCount);
            gemList.AddUnique(combo[i]);
            NotifyAdjacent(combo[i]);
            gemLists["used"].AddUnique(combo[i]);
        }

        return gemList.ToArray();
    }

    /// <summary>
    /// Takes a gem out of the first special list that holds it and plays the reward sound. With
    /// reward set, time gems add 5 s, gold gems 20 gold and buff gems 1 buff, and a cleared goo
    /// stops this swap's goo spread. Medallions are paid in ProcessCombo instead. A bomb cleared
    /// here sends EventGemBombExpire(false), while one that runs out in ProcessBombGems sends true.
    /// </summary>
    void ProcessSpecial(BattleGem gem, bool reward = true)
    {
        List<BattleGem> times = gemLists["time"];
        List<BattleGem> gold = gemLists["gold"];
        List<BattleGem> medallion = gemLists["medallion"];
        List<BattleGem> buff = gemLists["buff"];
        List<BattleGem> destructibles = gemLists["destructible"];
        List<BattleGem> rainbows = gemLists["rainbow"];
        List<BattleGem> goos = gemLists["goo"];
        List<BattleGem> bombs = gemLists["bomb"];
        List<BattleGem> frozens = gemLists["frozen"];

        string audio = string.Empty;

        if (times.Contains(gem))
        {
            times.Remove(gem);
            if (reward) AddTime(5);
            audio = "SFX/Gems/Reward";
        }
        else if (gold.Contains(gem))
        {
            gold.Remove(gem);
            if (reward) AddGold(20);
            audio = "SFX/Gems/Reward";
        }
        else if (medallion.Contains(gem))
        {
            medallion.Remove(gem);
            audio = "SFX/Gems/Reward";
        }
        else if (buff.Contains(gem))
        {
            buff.Remove(gem);
            if (reward) AddBuff(1);
            audio = "SFX/Gems/Reward";
        }
        else if (destructibles.Contains(gem))
        {
            destructibles.Remove(gem);
            audio = "SFX/Gems/Reward";
        }
        else if (rainbows.Contains(gem))
        {
            rainbows.Remove(gem);
            audio = "SFX/Gems/Reward";
        }
        else if (goos.Contains(gem))
        {
            goos.Remove(gem);
            if (reward)
            {
                spreadGoo = false;
            }
            audio = "SFX/Gems/Reward";
        }
        else if (bombs.Contains(gem))
        {
            bombs.Remove(gem);
            audio = "SFX/Gems/Reward";
            eventM.AddEvent(new EventGemBombExpire(false));
        }
        else if (frozens.Contains(gem))
        {
            frozens.Remove(gem);
            audio = "SFX/Gems/Reward";
        }

        // No danger play reward sound.
        if (audio != string.Empty)
        {
            EventAudio eAudio = new EventAudio(audio, null);
            eventM.AddEvent(eAudio.AsEvent);
        }
    }

    /// <summary>
    /// The first two gems share a row in a horizontal line; anything else counts as vertical.
    /// </summary>
    private ComboType GetComboType(BattleGem[] gems)
    {
        if (gems[1].m_row == gems[0].m_row)
        {
            return ComboType.Horizontal;
        }
        return ComboType.Veritical;
    }

    /// <summary>
    /// Offers each on-board orthogonal neighbour the chance to break from the adjacent clear.
    /// </summary>
    void NotifyAdjacent(BattleGem gem)
    {
        int row = gem.m_row;
        int col = gem.m_column;
        BattleGem adjacent = null;

        if (row > 0)
        {
            adjacent = gems[KeyFromCoords(row - 1, col)];
            TryNotify(adjacent);
        }

        if (row < rows - 1)
        {
            adjacent = gems[KeyFromCoords(row + 1, col)];
            TryNotify(adjacent);
        }

        if (col > 0)
        {
            adjacent = gems[KeyFromCoords(row, col - 1)];
            TryNotify(adjacent);
        }

        if (col < columns - 1)
        {
            adjacent = gems[KeyFromCoords(row, col + 1)];
            TryNotify(adjacent);
        }
    }

    /// <summary>
    /// The gem decides through AdjacentExplode; if it breaks, it is settled as a special and queued
    /// for refill.
    /// </summary>
    void TryNotify(BattleGem gem)
    {
        if (gem != null)
        {
            if (gem.AdjacentExplode())
            {
                ProcessSpecial(gem);
                gem.Explode(0, pitchCount);
                gemLists["used"].AddUnique(gem);
            }
        }
    }


    
    /// <summary>
    /// A rainbow matches any type: Red with Rainbow is true, Red with Blue is false.
    /// </summary>
    bool TypeCompare(GemType in_1, GemType in_2)
    {
        if(in_1 == in_2){
            return true;
        }
        else if((in_1 == GemType.Rainbow || in_2 == GemType.Rainbow)){
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tests a gem against the run type so far. A gem in motion never matches. While the run is
    /// still Rainbow it adopts the first real colour it meets, so scanning from a rainbow, a Red
    /// neighbour fixes the run as Red and a later Blue stops it.
    /// </summary>
    bool GemCompare(ref GemType type, BattleGem gem, bool flag = true)
    {
        if (gem == null || gem.m_inUse)
        {
            return false;
        }

        GemType comp;
        comp = gem.m_gemType;

        if (TypeCompare(type, comp))
        {
            if(type == GemType.Rainbow){
                type = comp;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// True for two distinct gems that are both swappable and not yet claimed by a combo.
    /// </summary>
    bool CanSwap(BattleGem g1, BattleGem g2)
    {
        if (g1 == null || g2 == null)
        {
            return false;
        }

        if (g1 == g2)
        {
            return false;
        }

        if (g1.m_flag != 0 || g2.m_flag != 0)
        {
            return false;
        }

        if (!g1.m_swappable || !g2.m_swappable)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A run stops at a missing gem, one already claimed by a combo, or one that cannot be swapped.
    /// </summary>
    bool CanComboGem(BattleGem g)
    {
        if (g == null)
        {
            return false;
        }

        if(g.m_flag != 0)
        {
            return false;
        }

        if (!g.m_swappable)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Queues a combo for Update to process; with logging on, it first writes each gem's type and
    /// cell.
    /// </summary>
    void RegisterCombination(BattleGem[] combo)
    {
        if(settings.m_logMessages)
        {
            string pLog = "Registering new combination of size: " + combo.Length + "\n";

            for(int i = 0; i < combo.Length; i++)
            {
                pLog += "["+ i +"] " + combo[i].m_gemType + " ("
                    + combo[i].m_row + ", " + combo[i].m_column + ")\n";
            }

            TDebug.Log(pLog);
        }

        registeredCombinations.Add(combo);
    }

    /// <summary>
    /// Finds the runs of matching gems next to a gem, not counting the gem itself. Single
    /// directions walk one way. Column and Row walk both ways in step, each side stopping at its
    /// first mismatch and keeping its own type, so a rainbow in the middle can match different
    /// colours on either side. A side of two or more makes a line of three with the gem. Every
    /// non-rainbow gem returned is flagged so later scans skip it.
    /// </summary>
    BattleGem[][] GemCheckDirectionNew(BattleGem gem, FallDirection dir, bool checkResults = false)
    {
        List<BattleGem[]> listCombos = new List<BattleGem[]>();
        BattleGem[] firstSide = new BattleGem[12];
        BattleGem[] secondSide = new BattleGem[12];
        GemType firstType = gem.m_gemType;
        GemType secondType = gem.m_gemType;
        int firstCount = 0;
        int secondCount = 0;
        int row = gem.m_row;
        int col = gem.m_column;
        bool mutliCheck = false;

        switch (dir)
        {
            // 0
            case FallDirection.North:
                {
                    for (int i = row - 1; i >= 0; i--)
                    {
                        BattleGem neighbour = gems[KeyFromCoords(i, col)];
                        if (CanComboGem(neighbour))
                        {
                            if (GemCompare(ref firstType, neighbour))
                            {
                                firstSide[firstCount++] = neighbour;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            // 1
            case FallDirection.East:
                {
                    for (int i = col + 1; i < columns; i++)
                    {
                        BattleGem neighbour = gems[KeyFromCoords(row, i)];
                        if (CanComboGem(neighbour))
                        {
                            if (GemCompare(ref firstType, neighbour))
                            {
                                firstSide[firstCount++] = neighbour;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            // 2
            case FallDirection.South:
                {
                    for (int i = row + 1; i < rows; i++)
                    {
                        BattleGem neighbour = gems[KeyFromCoords(i, col)];
                        if (CanComboGem(neighbour))
                        {
                            if (GemCompare(ref firstType, neighbour))
                            {
                                firstSide[firstCount++] = neighbour;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            // 3
            case FallDirection.West:
                {
                    for (int i = col - 1; i >= 0; i--)
                    {
                        BattleGem neighbour = gems[KeyFromCoords(row, i)];
                        if (CanComboGem(neighbour))
                        {
                            if (GemCompare(ref firstType, neighbour))
                            {
                                firstSide[firstCount++] = neighbour;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            // Multi Directions
            // 4
            case FallDirection.Column:
                {
                    mutliCheck = true;
                    bool doLoop = true;
                    bool doLoop2 = true;
                    int ind1 = 0;
                    int ind2 = 0;
                    for (int i = 1; i < rows; i++)
                    {
                        ind1 = row - i;
                        ind2 = row + i;

                        // idx 0
                        if (doLoop)
                        {
                            if (ind1 >= 0)
                            {
                                BattleGem neighbour = gems[KeyFromCoords(ind1, col)];
                                if (CanComboGem(neighbour))
                                {
                                    if (GemCompare(ref firstType, neighbour))
                                    {
                                        firstSide[firstCount++] = neighbour;
                                    }
                                    else
                                    {
                                        doLoop = false;
                                    }
                                }
                                else
                                {
                                    doLoop = false;
                                }
                            }
                            else
                            {
                                doLoop = false;
                            }
                        }

                        if (doLoop2)
                        {
                            if (ind2 < rows)
                            {
                                BattleGem neighbour = gems[KeyFromCoords(ind2, col)];
                                if (CanComboGem(neighbour))
                                {
                                    if (GemCompare(ref secondType, neighbour))
                                    {
                                        secondSide[secondCount++] = neighbour;
                                    }
                                    else
                                    {
                                        doLoop2 = false;
                                    }
                                }
                                else
                                {
                                    doLoop2 = false;
                                }
                            }
                            else
                            {
                                doLoop2 = false;
                            }
                        }

                        if (!doLoop2 && !doLoop)
                        {
                            break;
                        }
                    }
                    break;
                }
            // 5
            case FallDirection.Row:
                {
                    mutliCheck = true;
                    bool doLoop = true;
                    bool doLoop2 = true;
                    int ind1 = 0;
                    int ind2 = 0;
                    for (int i = 1; i < columns; i++)
                    {
                        ind1 = col - i;
                        ind2 = col + i;

                        // idx 0
                        if (doLoop)
                        {
                            if (ind1 >= 0)
                            {
                                BattleGem neighbour = gems[KeyFromCoords(row, ind1)];
                                if (CanComboGem(neighbour))
                                {
                                    if (GemCompare(ref firstType, neighbour))
                                    {
                                        firstSide[firstCount++] = neighbour;
                                    }
                                    else
                                    {
                                        doLoop = false;
                                    }
                                }
                                else
                                {
                                    doLoop = false;
                                }
                            }
                            else
                            {
                                doLoop = false;
                            }
                        }

                        if (doLoop2)
                        {
                            if (ind2 < columns)
                            {
                                BattleGem neighbour = gems[KeyFromCoords(row, ind2)];
                                if (CanComboGem(neighbour))
                                {
                                    if (GemCompare(ref secondType, neighbour))
                                    {
                                        secondSide[secondCount++] = neighbour;
                                    }
                                    else
                                    {
                                        doLoop2 = false;
                                    }
                                }
                                else
                                {
                                    doLoop2 = false;
                                }
                            }
                            else
                            {
                                doLoop2 = false;
                            }
                        }

                        if (!doLoop2 && !doLoop)
                        {
                            break;
                        }
                    }
                    break;
                }
        }

        // In the avalanche pass each run member is also scanned across the line and its hits are
        // appended, so T and L shapes settle into one combo.
        if (mutliCheck && checkResults)
        {
            FallDirection tDir = (dir == FallDirection.Column ? FallDirection.Row : FallDirection.Column);

            // Check validity
            if (firstType == secondType)
            {
                int total = firstCount + secondCount;

                if (total >= 2)
                {
                    for (int i = 0; i < total; i++)
                    {
                        BattleGem g = firstSide[i];
                        if (i >= firstCount)
                        {
                            g = secondSide[i - firstCount];
                        }
                        BattleGem[] res = GemCheckDirection(g, tDir);
                        for (int j = 0; j < res.Length; j++)
                        {
                            if (i < firstCount)
                            {
                                firstSide[firstCount++] = res[j];
                            }
                            else
                            {
                                secondSide[secondCount++] = res[j];
                            }
                        }
                    }
                }
            }

            else if (gem.m_gemType == GemType.Rainbow)
            {
                // Scan a index
                if (firstCount >= 2)
                {
                    for (int i = 0; i < firstCount; i++)
                    {
                        BattleGem[] res = GemCheckDirection(firstSide[i], tDir);
                        for (int j = 0; j < res.Length; j++)
                        {
                            firstSide[firstCount++] = res[j];
                        }
                    }
                }

                if (secondCount >= 2)
                {
                    for (int i = 0; i < secondCount; i++)
                    {
                        BattleGem[] res = GemCheckDirection(secondSide[i], tDir);
                        for (int j = 0; j < res.Length; j++)
                        {
                            secondSide[secondCount++] = res[j];
                        }
                    }
                }
            }
        }

        // Arrays to BattleGem List
        if (mutliCheck)
        {
            // Sides of one type join into a single combo; with a rainbow origin and different
            // sides, each side of two or more becomes its own combo.
            if (firstType == secondType)
            {
                int total = firstCount + secondCount;

                if (total >= 2)
                {
                    BattleGem[] comboList = new BattleGem[total];
                    for (int i = 0; i < total; i++)
                    {
                        if (i < firstCount)
                        {
                            comboList[i] = firstSide[i];
                        }
                        else
                        {
                            comboList[i] = secondSide[i - firstCount];
                        }

                        if (comboList[i].m_gemType != GemType.Rainbow)
                        {
                            comboList[i].m_flag = 1;
                        }
                    }
                    listCombos.Add(comboList);
                }
            }
            else if (gem.m_gemType == GemType.Rainbow)
            {
                if (firstCount >= 2)
                {
                    BattleGem[] comboList = new BattleGem[firstCount];
                    for (int i = 0; i < firstCount; i++)
                    {
                        comboList[i] = firstSide[i];
                        if (comboList[i].m_gemType != GemType.Rainbow)
                        {
                            comboList[i].m_flag = 1;
                        }
                    }
                    listCombos.Add(comboList);
                }

                if (secondCount >= 2)
                {
                    BattleGem[] comboList = new BattleGem[secondCount];
                    for (int i = 0; i < secondCount; i++)
                    {
                        comboList[i] = secondSide[i];
                        if (comboList[i].m_gemType != GemType.Rainbow)
                        {
                            comboList[i].m_flag = 1;
                        }
                    }
                    listCombos.Add(comboList);
                }
            }
        }
        else
        {
            // Single-direction scans return their one side when it holds two or more gems.
            if (firstCount >= 2)
            {
                BattleGem[] comboList = new BattleGem[firstCount];
                for (int i = 0; i < firstCount; i++)
                {
                    comboList[i] = firstSide[i];
                    if (comboList[i].m_gemType != GemType.Rainbow)
                    {
                        comboList[i].m_flag = 1;
                    }
                }
                listCombos.Add(comboList);
            }
        }

        return listCombos.ToArray();
    }

    /// <summary>
    /// Same scan as GemCheckDirectionNew, returning a single run. The start is clamped onto the
    /// board, so a gem still outside scans from the nearest edge line. For Column and Row, sides of
    /// one type merge; otherwise the longer side wins, and a tie of two or more returns the first
    /// side. With a rainbow between Red, Red on one side and Blue, Blue, Blue on the other, the
    /// blue side is returned.
    /// </summary>
    BattleGem[] GemCheckDirection(BattleGem gem, FallDirection dir)
    {
        BattleGem[] combo = new BattleGem[0];
        BattleGem[] firstSide = new BattleGem[8];
        BattleGem[] secondSide = new BattleGem[8];
        GemType firstType = gem.m_gemType;
        GemType secondType = gem.m_gemType;
        int firstCount = 0;
        int secondCount = 0;
        int row = Mathf.Clamp(gem.m_row, 0, rows - 1);
        int col = Mathf.Clamp(gem.m_column, 0, columns - 1);
        bool mutliCheck = false;

        switch (dir)
        {
            // 0 
            case FallDirection.North:
                {
                    for (int i = row - 1; i >= 0; i--)
                    {
                        BattleGem neighbour = gems[KeyFromCoords(i, col)];
                        if (CanComboGem(neighbour))
                        {
                            if (GemCompare(ref firstType, neighbour))
                            {
                                firstSide[firstCount++] = neighbour;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            // 1
            case FallDirection.East:
                {
                    for (int i = col + 1; i < columns; i++)
                    {
                        BattleGem neighbour = gems[KeyFromCoords(row, i)];
                        if (CanComboGem(neighbour))
                        {
                            if (GemCompare(ref firstType, neighbour))
                            {
                                firstSide[firstCount++] = neighbour;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            // 2
            case FallDirection.South:
                {
                    for (int i = row + 1; i < rows; i++)
                    {
                        BattleGem neighbour = gems[KeyFromCoords(i, col)];
                        if (CanComboGem(neighbour))
                        {
                            if (GemCompare(ref firstType, neighbour))
                            {
                                firstSide[firstCount++] = neighbour;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            // 3
            case FallDirection.West:
                {
                    for (int i = col - 1; i >= 0; i--)
                    {
                        BattleGem neighbour = gems[KeyFromCoords(row, i)];
                        if (CanComboGem(neighbour))
                        {
                            if (GemCompare(ref firstType, neighbour))
                            {
                                firstSide[firstCount++] = neighbour;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }
            // Multi Directions
            // 4
            case FallDirection.Column:
                {
                    mutliCheck = true;
                    bool doLoop = true;
                    bool doLoop2 = true;
                    int i1 = 0;
                    int i2 = 0;
                    for (int i = 1; i < rows; i++)
                    {
                        i1 = row - i;
                        i2 = row + i;

                        // idx 0
                        if (doLoop)
                        {
                            if (i1 >= 0)
                            {
                                BattleGem neighbour = gems[KeyFromCoords(i1, col)];
                                if (CanComboGem(neighbour))
                                {
                                    if (GemCompare(ref firstType, neighbour))
                                    {
                                        firstSide[firstCount++] = neighbour;
                                    }
                                    else
                                    {
                                        doLoop = false;
                                    }
                                }
                                else
                                {
                                    doLoop = false;
                                }
                            }
                            else
                            {
                                doLoop = false;
                            }
                        }

                        if (doLoop2)
                        {
                            if (i2 < rows)
                            {
                                BattleGem neighbour = gems[KeyFromCoords(i2, col)];
                                if (CanComboGem(neighbour))
                                {
                                    if (GemCompare(ref secondType, neighbour))
                                    {
                                        secondSide[secondCount++] = neighbour;
                                    }
                                    else
                                    {
                                        doLoop2 = false;
                                    }
                                }
                                else
                                {
                                    doLoop2 = false;
                                }
                            }
                            else
                            {
                                doLoop2 = false;
                            }
                        }

                        if (!doLoop2 && !doLoop)
                        {
                            break;
                        }
                    }
                    break;
                }
            // 5
            case FallDirection.Row:
                {
                    mutliCheck = true;
                    bool doLoop = true;
                    bool doLoop2 = true;
                    int i1 = 0;
                    int i2 = 0;
                    for (int i = 1; i < columns; i++)
                    {
                        i1 = col - i;
                        i2 = col + i;

                        // idx 0
                        if (doLoop)
                        {
                            if (i1 >= 0)
                            {
                                BattleGem neighbour = gems[KeyFromCoords(row, i1)];
                                if (CanComboGem(neighbour))
                                {
                                    if (GemCompare(ref firstType, neighbour))
                                    {
                                        firstSide[firstCount++] = neighbour;
                                    }
                                    else
                                    {
                                        doLoop = false;
                                    }
                                }
                                else
                                {
                                    doLoop = false;
                                }
                            }
                            else
                            {
                                doLoop = false;
                            }
                        }

                        if (doLoop2)
                        {
                            if (i2 < columns)
                            {
                                BattleGem neighbour = gems[KeyFromCoords(row, i2)];
                                if (CanComboGem(neighbour))
                                {
                                    if (GemCompare(ref secondType, neighbour))
                                    {
                                        secondSide[secondCount++] = neighbour;
                                    }
                                    else
                                    {
                                        doLoop2 = false;
                                    }
                                }
                                else
                                {
                                    doLoop2 = false;
                                }
                            }
                            else
                            {
                                doLoop2 = false;
                            }
                        }

                        if (!doLoop2 && !doLoop)
                        {
                            break;
                        }
                    }
                    break;
                }
        }

        if (mutliCheck)
        {
            // Check both arrays
            if (firstType == secondType)
            {
                int total = firstCount + secondCount;

                if (total >= 2)
                {
                    // Send back both
                    combo = new BattleGem[total];
                    for (int i = 0; i < total; i++)
                    {
                        if (i < firstCount)
                        {
                            combo[i] = firstSide[i];
                        }
                        else
                        {
                            combo[i] = secondSide[i - firstCount];
                        }

                        if (combo[i].m_gemType != GemType.Rainbow)
                        {
                            combo[i].m_flag = 1;
                        }
                    }
                }
            }

            // now we check which one is biggest
            else
            {
                if (firstCount > secondCount && firstCount >= 2)
                {
                    // Transform into BattleGem[]
                    combo = new BattleGem[firstCount];
                    for (int i = 0; i < combo.Length; i++)
                    {
                        combo[i] = firstSide[i];
                        if (combo[i].m_gemType != GemType.Rainbow)
                        {
                            combo[i].m_flag = 1;
                        }
                    }
                }
                else if (secondCount > firstCount && secondCount >= 2)
                {
                    // Transform into BattleGem[]
                    combo = new BattleGem[secondCount];
                    for (int i = 0; i < combo.Length; i++)
                    {
                        combo[i] = secondSide[i];
                        if (combo[i].m_gemType != GemType.Rainbow)
                        {
                            combo[i].m_flag = 1;
                        }
                    }
                }
                else if (secondCount >= 2 && firstCount >= 2)            // ok one is bigger they could be both 3 but different values
                {
                    combo = new BattleGem[firstCount];
                    for (int i = 0; i < combo.Length; i++)
                    {
                        combo[i] = firstSide[i];
                        if (combo[i].m_gemType != GemType.Rainbow)
                        {
                            combo[i].m_flag = 1;
                        }
                    }
                }
            }
        }
        else if (firstCount >= 2)
        {
            // Transform into BattleGem[]
            combo = new BattleGem[firstCount];
            for (int i = 0; i < combo.Length; i++)
            {
                combo[i] = firstSide[i];
                if (combo[i].m_gemType != GemType.Rainbow)
                {
                    combo[i].m_flag = 1;
                }
            }
        }
        return combo;
    }

    /// <summary>
    /// Counts matching neighbours along a column or row without building arrays or flagging,
    /// stopping at two per side, which is enough to prove a line of three. Off-board gems count 0.
    /// Sides of the same type add up; otherwise the larger side counts, so R R [gem] R returns 2 +
    /// 1 = 3.
    /// </summary>
    int GemCheckDirectionQuick(BattleGem gem, FallDirection dir)
    {
        int firstCount;
        int secondCount;
        firstCount = 0;
        secondCount = 0;

        GemType firstType = gem.m_gemType;
        GemType secondType = gem.m_gemType;

        int row = gem.m_row;
        int col = gem.m_column;

        if (row < 0 || row >= rows || col < 0 || col >= columns)
        {
            return 0;
        }

        BattleGem check = null;

        switch (dir)
        {
            // Multi Directions
            // 4
            case FallDirection.Column:
                {
                    bool doLoop = true;
                    bool doLoop2 = true;
                    int ind1 = 0;
                    int ind2 = 0;
                    for (int i = 1; i < rows; i++)
                    {
                        ind1 = row - i;
                        ind2 = row + i;

                        // idx 0
                        if (doLoop)
                        {
                            if (ind1 >= 0 && firstCount < 2)
                            {
                                check = gems[KeyFromCoords(ind1, col)];
                                if (CanComboGem(check))
                                {
                                    if (GemCompare(ref firstType, check))
                                    {
                                        firstCount++;
                                        if (firstCount == 2)
                                        {
                                            doLoop = false;
                                        }
                                    }
                                    else
                                    {
                                        doLoop = false;
                                    }
                                }
                                else
                                {
                                    doLoop = false;
                                }
                            }
                            else
                            {
                                doLoop = false;
                            }
                        }

                        if (doLoop2)
                        {
                            if (ind2 < rows && secondCount < 2)
                            {
                                check = gems[KeyFromCoords(ind2, col)];
                                if (CanComboGem(check))
                                {
                                    if (GemCompare(ref secondType, check))
                                    {
                                        secondCount++;
                                        if (secondCount == 2)
                                        {
                                            doLoop2 = false;
                                        }
                                    }
                                    else
                                    {
                                        doLoop2 = false;
                                    }
                                }
                                else
                                {
                                    doLoop2 = false;
                                }
                            }
                            else
                            {
                                doLoop2 = false;
                            }
                        }

                        if (!doLoop2 && !doLoop)
                        {
                            break;
                        }
                    }
                    break;
                }

            // 5
            case FallDirection.Row:
                {
                    bool doLoop = true;
                    bool doLoop2 = true;
                    int ind1 = 0;
                    int ind2 = 0;
                    for (int i = 1; i < columns; i++)
                    {
                        ind1 = col - i;
                        ind2 = col + i;

                        // idx 0
                        if (doLoop)
                        {
                            if (ind1 >= 0 && firstCount < 2)
                            {
                                check = gems[KeyFromCoords(row, ind1)];
                                if (CanComboGem(check))
                                {
                                    if (GemCompare(ref firstType, check))
                                    {
                                        firstCount++;
                                        if (firstCount == 2)
                                        {
                                            doLoop = false;
                                        }
                                    }
                                    else
                                    {
                                        doLoop = false;
                                    }
                                }
                                else
                                {
                                    doLoop = false;
                                }
                            }
                            else
                            {
                                doLoop = false;
                            }
                        }

                        if (doLoop2)
                        {
                            if (ind2 < columns && secondCount < 2)
                            {
                                check = gems[KeyFromCoords(row, ind2)];
                                if (CanComboGem(check))
                                {
                                    if (GemCompare(ref secondType, check))
                                    {
                                        secondCount++;
                                        if (secondCount == 2)
                                        {
                                            doLoop2 = false;
                                        }
                                    }
                                    else
                                    {
                                        doLoop2 = false;
                                    }
                                }
                                else
                                {
                                    doLoop2 = false;
                                }
                            }
                            else
                            {
                                doLoop2 = false;
                            }
                        }

                        if (!doLoop2 && !doLoop)
                        {
                            break;
                        }
                    }
                    break;
                }
        }

        if (firstType == secondType)
        {
            return firstCount + secondCount;
        }
        else if (firstCount > secondCount)
        {
            return firstCount;
        }

        return secondCount;
    }

    /// <summary>
    /// True when a gem completes a line of three or more across or down. Each axis counts only with
    /// two or more neighbours: one above and two to the right give 1 + 2 = 3, which is true, while
    /// one on each axis gives 1, which is false.
    /// </summary>
    bool IsGemCombo(BattleGem gem)
    {
        int total = 1;
        int lengthV = 0;
        int lengthH = 0;

        lengthV += GemCheckDirectionQuick(gem, FallDirection.Column);
        lengthH += GemCheckDirectionQuick(gem, FallDirection.Row);

        if (lengthV >= 2)
        {
            total += lengthV;
        }

        if (lengthH >= 2)
        {
            total += lengthH;
        }

        if (total >= 3)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Registers every combo through a gem and rejects gems off the board. Each horizontal run of
    /// two or more joins with any unused vertical run of the same colour, giving crosses, Ts and
    /// Ls, and is registered with the gem; vertical runs left over are registered alone. Every
    /// member is flagged. isAvalanch lets the scans extend across the line. Returns whether
    /// anything was registered.
    /// </summary>
    bool RegisterGemCombos(BattleGem gem, bool isAvalanch = false)
    {
        if(gem.m_row < 0 || gem.m_column < 0)
        {
            return false;
        }

        BattleGem[][] horiz = new BattleGem[0][];
        BattleGem[][] verti = new BattleGem[0][];

        verti = GemCheckDirectionNew(gem, FallDirection.Column, isAvalanch);
        horiz = GemCheckDirectionNew(gem, FallDirection.Row, isAvalanch);

        int lengthV = verti.Length;
        int lengthH = horiz.Length;

        // No combos
        if (lengthH+lengthV <= 0)
        {
            return false;
        }

        // Recursion bool list
        bool[] cacheList = new bool[lengthH + lengthV];
        // Slots 0 to lengthH-1 mark horizontal runs as used and the slots from lengthH mark
        // vertical runs, so a vertical run merged into a horizontal one is not registered twice.
        for (int i = 0; i < cacheList.Length; i++)
        {
            cacheList[i] = false;
        }

        string valueLog = string.Empty;

        if (settings.m_logMessages)
        {
            valueLog = "Register Gem Combos from Gem "
                + gem.m_gemType + " ("
                + gem.m_row + "," + gem.m_column
                + ")\n"
                + "IsAvalanch: " + isAvalanch
                + "\n";
        }

        List<BattleGem> recurseList = new List<BattleGem>();

        for (int i = 0; i < lengthH; i++)
        {
            if (settings.m_logMessages)
            {
                valueLog += "Horizontal[" + i + "] Length: " + horiz[i].Length + "\n";
            }

            if (horiz[i].Length >= 2)
            {
                cacheList[i] = true;
                GemType t = horiz[i].AsGemType();
                for (int v = 0; v < lengthV; v++)
                {
                    if (settings.m_logMessages)
                    {
                        valueLog += ("Vertical[" + v + "] Length: " + verti[v].Length + "\n");
                    }

                    if (verti[v].Length >= 2 && !cacheList[lengthH + v])
                    {
                        // Only a vertical run of the same colour joins; AsGemType gives each run's
                        // colour.
                        if (verti[v].AsGemType() == t)
                        {
                            cacheList[lengthH + v] = true;
                            for (int j = 0; j < verti[v].Length; j++)
                            {
                                if (settings.m_logMessages)
                                {
                                    valueLog += "V[" + v + "][" + j + "] - "
                                        + verti[v][j].m_gemType + " ("
                                        + verti[v][j].m_row + "," + verti[v][j].m_column
                                        + ")\n";
                                }

                                verti[v][j].m_flag = 1;
                                recurseList.AddUnique(verti[v][j]);
                            }
                        }
                    }
                }

                recurseList.AddUnique(gem);
                gem.m_flag = 1;
                for (int j = 0; j < horiz[i].Length; j++)
                {
                    if (settings.m_logMessages)
                    {
                        valueLog += "H[" + i + "][" + j + "] - "
                            + horiz[i][j].m_gemType + " ("
                            + horiz[i][j].m_row + "," + horiz[i][j].m_column
                            + ")\n";
                    }

                    horiz[i][j].m_flag = 1;
                    recurseList.AddUnique(horiz[i][j]);
                }
                RegisterCombination(recurseList.ToArray());
                recurseList.Clear();
            }
        }

        for (int i = 0; i < lengthV; i++)
        {
            // We dont want another verti combo
            if (cacheList[lengthH + i])
            {
                continue;
            }

            if (verti[i].Length >= 2)
            {
                if (settings.m_logMessages)
                {
                    valueLog += "Vertical[" + i + "] Length: " + verti[i].Length + "\n";
                }

                cacheList[lengthH + i] = true;
                recurseList.AddUnique(gem);
                gem.m_flag = 1;

                for (int j = 0; j < verti[i].Length; j++)
                {
                    if (settings.m_logMessages)
                    {
                        valueLog += "V[" + i + "][" + j + "] - "
                            + verti[i][j].m_gemType + " ("
                            + verti[i][j].m_row + "," + verti[i][j].m_column
                            + ")\n";
                    }

                    verti[i][j].m_flag = 1;
                    recurseList.AddUnique(verti[i][j]);
                }

                RegisterCombination(recurseList.ToArray());
                recurseList.Clear();
            }
        }

        if (settings.m_logMessages)
        {
            if (cacheList.Contains(true))
            {
                TDebug.Log(valueLog);
            }
        }

        return cacheList.Contains(true);
    }

    /// <summary>
    /// Builds the full match through a gem: the row run, the column run and the gem itself in
    /// front. With useFlags off, every flag it set is cleared again, so
    /// BoardHasPotentialCombinations can preview the tutorial's first match on the scratch gem
    /// without claiming any gems.
    /// </summary>
    BattleGem[] GetGemCombo(BattleGem gem, bool useFlags = true)
    {
        BattleGem[] combo = new BattleGem[0];
        BattleGem[] verticalComo = new BattleGem[0];

        List<BattleGem> gemList = new List<BattleGem>();

        verticalComo = GemCheckDirection(gem, FallDirection.Column);
        combo = GemCheckDirection(gem, FallDirection.Row);

        if (combo.Length >= 2)
        {
            for (int i = 0; i < combo.Length; i++)
            {
                gemList.Add(combo[i]);
            }
        }

        if (verticalComo.Length >= 2)
        {
            for (int i = 0; i < verticalComo.Length; i++)
            {
                gemList.Add(verticalComo[i]);
            }
        }

        if (gemList.Count >= 2)
        {
            if (gem.m_gemType != GemType.Rainbow && useFlags)
            {
                gem.m_flag = 1;
            }
            gemList.Insert(0, gem);

            // Shouldnt of flagged so clean up
            if (!useFlags)
            {
                for (int i = 0; i < gemList.Count; i++)
                {
                    gemList[i].m_flag = 0;
                }
            }
        }
        else
        {
            CleanFlags(gemList.ToArray());
            gemList.Clear();
        }

        // Anti-Testing for broken combo
        BrokenCheck(gem, gemList.ToArray(), verticalComo, combo);

        return gemList.ToArray();
    }

    /* Get a test for broken combo */
    void BrokenCheck(BattleGem gem, BattleGem[] combo, BattleGem[] vertical, BattleGem[] horizontal)
    {
        // Break fix for combos registering double value #1
        bool validCheck = false;
        // Diagnostics only: logs an error when the same gem appears twice in a combo of three or
        // more; the result is not used.
        if (combo.Length >= 3)
        {
            for (int i = 0; i < combo.Length; i++)
            {
                // check everytime we haven't found a broken combo
                if (!validCheck)
                {
                    for (int j = 0; j < combo.Length; j++)
                    {
                        // we cant use the same value so don't check the same index
                        if (j != i)
                        {
                            if (combo[i] == combo[j])
                            {
                                validCheck = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (validCheck)
            {
                TDebug.LogError("GetGemCombo called on: " + gem.name);
            }
        }
    }

    /// <summary>
    /// Picks the gem a cross or long line centres on. The row and column are set when neighbouring
    /// list entries share them. Despite their names, highestRow and highestColumn hold the smallest
    /// index and lowestRow and lowestColumn the largest. With both set, the gem at the crossing is
    /// returned; for a straight line it is the one two before the largest index, so columns 2 to 6
    /// give column 4. Otherwise it logs a warning and returns the first gem.
    /// </summary>
    BattleGem GetMiddleGem(BattleGem[] list)
    {
        int row = -1;
        int highestRow = 100;
        int lowestRow = -1;

        int column = -1;
        int highestColumn = 100;
        int lowestColumn = -1;

        for (int i = 0; i < list.Length; i++)
        {
            if (i > 0)
            {
                row = (list[i].m_row == list[i - 1].m_row) ? list[i].m_row : row;
                column = (list[i].m_column == list[i - 1].m_column) ? list[i].m_column : column;
            }

            if (list[i].m_column == column)
            {
                // Check high & low row
                highestRow = (list[i].m_row < highestRow) ? list[i].m_row : highestRow;
                lowestRow = (list[i].m_row > lowestRow) ? list[i].m_row : lowestRow;
            }

            if (list[i].m_row == row)
            {
                // Check high & low row
                highestColumn = (list[i].m_column < highestColumn) ? list[i].m_column : highestColumn;
                lowestColumn = (list[i].m_column > lowestColumn) ? list[i].m_column : lowestColumn;
            }
        }

        for (int i = 0; i < list.Length; i++)
        {
            // cross
            if (row != -1 && column != -1)
            {
                if (list[i].m_row == row && list[i].m_column == column)
                {
                    return list[i];
                }
            }
            // horizontal
            else if (row != -1)
            {
                if (list[i].m_column == lowestColumn - 2)
                {
                    return list[i];
                }
            }
            // veritical
            else
            {
                if (column != -1 && list[i].m_row == lowestRow - 2)
                {
                    return list[i];
                }
            }
        }

        TDebug.LogWarning("Cannot find middle gem? o-o");
        return list[0];
    }


    /// <summary>
    /// Safe lookup that returns null past the end of the hint list.
    /// </summary>
    public BattleGem GetHighlightIndex(int i)
    {
        if (gemLists["highlight"].Count > i)
        {
            return gemLists["highlight"][i];
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the hint list and reports whether any swap makes a match. For each breakable,
    /// swappable gem it tries the left, right, upper and lower neighbour in turn: the scratch gem
    /// takes this gem's data at the neighbour's cell while this gem takes the neighbour's type,
    /// which simulates the swap on the real grid. The first direction that works is stored on the
    /// gem, the gem joins the hints, and its other directions are skipped.
    /// </summary>
    bool BoardHasPotentialCombinations()
    {
        bool hasCombo = false;
        List<BattleGem> highlights = gemLists["highlight"];
        highlights.Clear();

        // Total Row * Col
        for (int i = 0; i < (rows * columns); i++)
        {
            BattleGem gem = gems[i];

            if (FilterGem(gem))
            {
                continue;
            }

            bool comboFound = false;

            int row = gem.m_row;
            int col = gem.m_column;
            int indIns = 0;

            // LEFT
            if (col > 0)
            {
                indIns = KeyFromCoords(row, col - 1);
                if (!FilterGem(gems[indIns]))
                {
                    SetTempGem(gem, row, col - 1);
                    // The original cell must read as the neighbour's type, because runs through
                    // the new cell may pass back through it.
                    gem.m_gemType = gems[indIns].m_gemType;

                    if (IsGemCombo(spareGem))
                    {
                        if (setupFirstMatch && highlights.Count == 0)
                        {
                            // Only the first candidate becomes the tutorial's first match, and the
                            // tutorial board's hint picks the same gem.
                            firstMatch = GetGemCombo(spareGem, false);
                            matchDir = eDirection.Left;
                        }

                        gem.SetMatchDir(eDirection.Left);
                        highlights.Add(gem);
                        hasCombo = true;
                        comboFound = true;
                    }
                    // The scratch gem still holds this gem's type, so it is restored from there.
                    gem.m_gemType = spareGem.m_gemType;
                    if (comboFound)
                    {
                        continue;
                    }
                }
            }

            // RIGHT
            if (col < columns - 1)
            {
                indIns = KeyFromCoords(row, col + 1);
                if (!FilterGem(gems[indIns]))
                {
                    SetTempGem(gem, row, col + 1);
                    gem.m_gemType = gems[indIns].m_gemType;

                    if (IsGemCombo(spareGem))
                    {
                        if (setupFirstMatch && highlights.Count == 0)
                        {
                            firstMatch = GetGemCombo(spareGem, false);
                            matchDir = eDirection.Right;
                        }

                        gem.SetMatchDir(eDirection.Right);
                        highlights.Add(gem);
                        hasCombo = true;
                        comboFound = true;
                    }

                    gem.m_gemType = spareGem.m_gemType;
                    if (comboFound)
                    {
                        continue;
                    }
                }
            }

            // UP
            if (row > 0)
            {
                indIns = KeyFromCoords(row - 1, col);
                if (!FilterGem(gems[indIns]))
                {
                    SetTempGem(gem, row - 1, col);
                    gem.m_gemType = gems[indIns].m_gemType;

                    if (IsGemCombo(spareGem))
                    {
                        if (setupFirstMatch && highlights.Count == 0)
                        {
                            firstMatch = GetGemCombo(spareGem, false);
                            matchDir = eDirection.Up;
                        }

                        gem.SetMatchDir(eDirection.Up);
                        highlights.Add(gem);
                        hasCombo = true;
                        comboFound = true;
                    }

                    gem.m_gemType = spareGem.m_gemType;

                    if (comboFound)
                    {
                        continue;
                    }
                }
            }

            // BOTTOM
            if (row < rows - 1)
            {
                indIns = KeyFromCoords(row + 1, col);
                if (!FilterGem(gems[indIns]))
                {
                    SetTempGem(gem, row + 1, col);
                    gem.m_gemType = gems[indIns].m_gemType;

                    if (IsGemCombo(spareGem))
                    {
                        if (setupFirstMatch && highlights.Count == 0)
                        {
                            firstMatch = GetGemCombo(spareGem, false);
                            matchDir = eDirection.Down;
                        }

                        gem.SetMatchDir(eDirection.Down);
                        highlights.Add(gem);
                        hasCombo = true;
                        comboFound = true;
                    }

                    gem.m_gemType = spareGem.m_gemType;
                    if (comboFound)
                    {
                        continue;
                    }
                }
            }
        }

        return hasCombo;
    }

    /// <summary>
    /// Spreads goo once after a swap when goo existed at the swap and none has been cleared since.
    /// A random idle goo tries its upper, lower, left and right neighbours in that order; each one
    /// that is a gooable gem on a solid cell gets a 1 in 10 roll, and the first success is
    /// converted. A goo with no eligible neighbour is dropped and another is picked, while one
    /// whose eligible neighbours all fail the roll tries again. The spread effect turns toward the
    /// chosen side.
    /// </summary>
    void ProcessGooGems()
    {
        if (!spreadGoo)
        {
            return;
        }

        BattleGem[] goos = gemLists["goo"].ToArray();
        List<BattleGem> filteredGoos = new List<BattleGem>();
        for (int i = 0; i < goos.Length; i++)
        {
            if (!goos[i].m_inUse)
            {
                filteredGoos.Add(goos[i]);
            }
        }

        if (filteredGoos.Count <= 0)
        {
            TDebug.LogWarning("Could not find new goo gem, ignoring. possible goo list count: " + filteredGoos.Count);
            return;
        }

        // Random.Range with ints excludes the top value, so every candidate can be rolled.
        int roll = Random.Range(0, filteredGoos.Count);
        BattleGem gem = filteredGoos[roll];

        int row = gem.m_row;
        int col = gem.m_column;

        BattleGem choosenOne = null;
        while (choosenOne == null && filteredGoos.Count > 0)
        {
            int repeat = 0;
            int limit = 0;

            // Keys are computed before the edge test but only read inside it, so off-board cells
            // are never indexed.
            int index = KeyFromCoords(row - 1, col);
            if (row > 0)
            {
                repeat++;
                if (zones[index].isHole == false && gems[index] != null && gems[index].IsGooable())
                {
                    if (Random.Range(0, 10) == 1)        // Roll
                    {
                        gem.m_gooSpread.transform.eulerAngles = new Vector3(0, 0, 0);
                        choosenOne = gems[index];
                        break;
                    }
                }
                else
                {
                    limit++;
                }
            }

            index = KeyFromCoords(row + 1, col);
            if (row < rows - 1)
            {
                repeat++;
                if (zones[index].isHole == false && gems[index] != null && gems[index].IsGooable())
                {
                    if (Random.Range(0, 10) == 1)        // Roll
                    {
                        gem.m_gooSpread.transform.eulerAngles = new Vector3(0, 0, 180);
                        choosenOne = gems[index];
                        break;
                    }
                }
                else
                {
                    limit++;
                }
            }

            index = KeyFromCoords(row, col - 1);
            if (col > 0)
            {
                repeat++;
                if (zones[index].isHole == false && gems[index] != null && gems[index].IsGooable())
                {
                    if (Random.Range(0, 10) == 1)        // Roll
                    {
                        gem.m_gooSpread.transform.eulerAngles = new Vector3(0, 0, 90);
                        choosenOne = gems[index];
                        break;
                    }
                }
                else
                {
                    limit++;
                }
            }

            index = KeyFromCoords(row, col + 1);
            if (col < columns - 1)
            {
                repeat++;
                if (zones[index].isHole == false && gems[index] != null && gems[index].IsGooable())
                {
                    if (Random.Range(0, 10) == 1)        // Roll
                    {
                        gem.m_gooSpread.transform.eulerAngles = new Vector3(0, 0, 270);
                        choosenOne = gems[index];
                        break;
                    }
                }
                else
                {
                    limit++;
                }
            }

            // Every neighbour is ineligible, so this goo cannot spread.
            if (limit >= repeat)
            {
                // Removeat to avoid infinite loop
                filteredGoos.RemoveAt(roll);

                if (filteredGoos.Count <= 0)
                {
                    break;
                }

                // Redo a new round
                roll = Random.Range(0, filteredGoos.Count);
                gem = filteredGoos[roll];

                row = gem.m_row;
                col = gem.m_column;
            }
        }

        if (choosenOne == null || filteredGoos.Count <= 0)
        {
            TDebug.LogWarning("Could not find new goo gem, ignoring. possible goo list count: " + filteredGoos.Count);
            return;
        }

        gem.m_gooSpread.SetActive(true);

        // Strips any special status without paying its reward before the gem becomes goo.
        ProcessSpecial(choosenOne, false);
        choosenOne.AssignGemType(GemType.Goo, GemSubType.Standard);
        choosenOne.ConfirmGemType();

        gemLists["goo"].AddUnique(choosenOne);
        eventM.AddEvent(new Event(eEvent.GemGooed));
        eventM.AddEvent(new EventAudio("SFX/Gems/GooSpread", null));
    }

    /// <summary>
    /// Counts down every bomb after each swap. A bomb whose count falls below zero while alive
    /// destroys its cell for good: the grid entry becomes null, the zone a hole with its art placed
    /// at the cell, and the gem is hidden and dropped from the bomb and colour lists. The loop runs
    /// backwards so RemoveAt keeps the unvisited entries in place.
    /// </summary>
    void ProcessBombGems()
    {
        for (int i = gemLists["bomb"].Count - 1; i >= 0; i--)
        {
            BattleGem gem = gemLists["bomb"][i];
            gem.AddMoves(-1);

            if (gem.m_moves < 0 && gem.m_alive)
            {
                int index = KeyFromCoords(gem.m_row, gem.m_column);
                gems[index] = null;
                zones[index].SetHole(true);
                if (zones[index].holeArt != null)
                {
                    zones[index].holeArt.transform.position = new Vector3(gemOffset.x + (zones[index].column * (BattleGem.Width + gemSpacer)), gemOffset.y - (zones[index].row * (BattleGem.Height + gemSpacer)), this.transform.position.z + zPos);
                }
                GameObject exp = poolM.Get("Effect_BombDebris");
                exp.transform.position = new Vector3(gem.transform.position.x, gem.transform.position.y, gem.transform.position.z - 1);

                // Exhaust bomb
                gemLists["bomb"].RemoveAt(i);

                switch (gem.m_gemType)
                {
                    case GemType.Blue:
                        gemLists["blue"].Remove(gem);
                        break;
                    case GemType.Red:
                        gemLists["red"].Remove(gem);
                        break;
                    case GemType.Yellow:
                        gemLists["yellow"].Remove(gem);
                        break;
                    case GemType.Purple:
                        gemLists["purple"].Remove(gem);
                        break;
                    case GemType.Orange:
                        gemLists["orange"].Remove(gem);
                        break;
                    case GemType.Green:
                        gemLists["green"].Remove(gem);
                        break;
                    default:
                        // Do nothing
                        break;
                }

                gem.gameObject.SetActive(false);
                eventM.AddEvent(new EventGemBombExpire(true).AsEvent);
                eventM.AddEvent(new EventAudio("SFX/Gems/BombExplosion", null).AsEvent);
            }
        }
    }



    /// <summary>
    /// True means skip: there is no gem, or it cannot break or be swapped.
    /// </summary>
    bool FilterGem(BattleGem gem)
    {
        if (gem == null || !gem.m_breakable || !gem.m_swappable)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rolls a colour only, over the first six thresholds.
    /// </summary>
    GemType RandomGemColour()
    {
        int roll = Random.Range(0, ColorProbability);

        if (roll < ProbBlue)
        {
            return GemType.Blue;
        }

        if (roll < ProbRed)
        {
            return GemType.Red;
        }

        if (roll < ProbYellow)
        {
            return GemType.Yellow;
        }

        if (roll < ProbGreen)
        {
            return GemType.Green;
        }

        if (roll < ProbPurple)
        {
            return GemType.Purple;
        }

        if (roll < ProbCyan)
        {
            return GemType.Orange;
        }

        TDebug.LogWarning("An issue occured pooling a gem colour. Roll: " + roll + "/" + ColorProbability);
        return GemType.Blue;
    }

    /// <summary>
    /// Rolls a type over the colours and special types. With the colours at 10, time at 5 and the
    /// rest at 0, a roll of 0 to 59 gives a colour and 60 to 64 gives Time; zero weights are never
    /// picked because their threshold equals the one before.
    /// </summary>
    GemType RandomGemType()
    {
        int roll = Random.Range(0, MaxProbability);

        if (roll < ProbBlue)
        {
            return GemType.Blue;
        }

        if (roll < ProbRed)
        {
            return GemType.Red;
        }

        if (roll < ProbYellow)
        {
            return GemType.Yellow;
        }

        if (roll < ProbGreen)
        {
            return GemType.Green;
        }

        if (roll < ProbPurple)
        {
            return GemType.Purple;
        }

        if (roll < ProbCyan)
        {
            return GemType.Orange;
        }

        if (roll < ProbTime)
        {
            return GemType.Time;
        }

        if (roll < ProbDestructable)
        {
            return GemType.Destructible;
        }

        if (roll < ProbRainbow)
        {
            return GemType.Rainbow;
        }

        if (roll < ProbFrozen)
        {
            return GemType.Frozen;
        }

        if (roll < ProbGoo)
        {
            return GemType.Goo;
        }

        TDebug.LogWarning("An issue occured pooling a gem type. Roll: " + roll + "/" + MaxProbability);
        return GemType.Blue;
    }

    /// <summary>
    /// Rolls a subtype. With standard 50, gold 5, medallion 0, buff 5 and bomb 0 the bound is 60: 0
    /// to 49 gives Standard, 50 to 54 Money and 55 to 59 AttackBuff.
    /// </summary>
    GemSubType RandomGemSubType()
    {
        int roll = Random.Range(0, MaxSubProbability);

        if (roll < ProbStandard)
        {
            return GemSubType.Standard;
        }

        if (roll < ProbGold)
        {
            return GemSubType.Money;
        }

        if (roll < ProbMedallion)
        {
            return GemSubType.Medallion;
        }

        if (roll < ProbBuff)
        {
            return GemSubType.AttackBuff;
        }

        if (roll < ProbBomb)
        {
            return GemSubType.Bomb;
        }

        TDebug.LogWarning("An issue occured pooling a gem sub type. Roll: " + roll + "/" + MaxSubProbability);
        return GemSubType.Standard;
    }

    /* Board management */
    void SetTempGem(BattleGem gem, int r, int c)
    {
        // Places the scratch gem at a cell with this gem's data; it is not written into the grid,
        // so scans from it read the real neighbours.
        spareGem.m_row = r;
        spareGem.m_column = c;
        spareGem.m_gemType = gem.m_gemType;
        spareGem.m_subType = gem.m_subType;
        spareGem.m_breakable = gem.m_breakable;
        spareGem.m_swappable = gem.m_swappable;
    }

    /// <summary>
    /// Clears the combo claim on each gem so later scans can use them.
    /// </summary>
    void CleanFlags(BattleGem[] gems)
    {
        for (int i = 0; i < gems.Length; i++)
        {
            gems[i].m_flag = 0;
        }
    }

    /// <summary>
    /// Swaps type, subtype and the breakable and swappable flags between two gems through the
    /// scratch gem; the objects, cells and positions stay put. Calling it twice restores both gems.
    /// </summary>
    void GemDataSwap(BattleGem gem1, BattleGem gem2)
    {
        spareGem.m_gemType = gem1.m_gemType;
        spareGem.m_subType = gem1.m_subType;
        spareGem.m_breakable = gem1.m_breakable;
        spareGem.m_swappable = gem1.m_swappable;

        gem1.m_gemType = gem2.m_gemType;
        gem1.m_subType = gem2.m_subType;
        gem1.m_breakable = gem2.m_breakable;
        gem1.m_swappable = gem2.m_swappable;

        gem2.m_gemType = spareGem.m_gemType;
        gem2.m_subType = spareGem.m_subType;
        gem2.m_breakable = spareGem.m_breakable;
        gem2.m_swappable = spareGem.m_swappable;
    }

    /* Swaping */
    bool TrySwapGems(int r, int c)
    {
        // Validates and starts a swap between the selected gem and (r, c). The target must be one
        // of the highlighted neighbours, one step away and swappable. In strict mode the swap is
        // first simulated on the data and goes ahead only if either gem would make a line and is
        // breakable; gems of the same type never qualify. A rejected swap breaks the spree, plays
        // a swap-and-return and reports a wrong move. Returns true when a real swap started.
        bool canCountSkull = true;

        if (selectedRow == -1 || selectedColumn == -1)
        {
            return false;
        }

        int index = KeyFromCoords(r, c);
        if (gems[index] == null)
        {
            return false;
        }

        if (!gems[index].Selected)
        {
            return false;
        }

        if (Adjacent(r, c, selectedRow, selectedColumn) != 1)
        {
            return false;
        }

        if (!gems[index].m_swappable)
        {
            return false;
        }

        // Swap the two Gems
        int indexUsed = KeyFromCoords(selectedRow, selectedColumn);
        if (settings.m_strictMoves)
        {
            BattleGem gem1 = gems[indexUsed];
            BattleGem gem2 = gems[index];

            if (gem1.m_gemType != gem2.m_gemType)
            {
                GemDataSwap(gem1, gem2);
                bool test1 = IsGemCombo(gem1) && gem1.m_breakable == canCountSkull;
                bool test2 = IsGemCombo(gem2) && gem2.m_breakable == canCountSkull;
                GemDataSwap(gem1, gem2);

                if (test1 || test2)
                {
                    ResetHighlights();
                    StartCoroutine(SwapGems(gems[index], gems[indexUsed]));
                    return true;
                }
            }

            BreakComboSpree();
            StartCoroutine(FakeSwapGems(gems[index], gems[indexUsed]));
            eventM.AddEvent(new Event(eEvent.GemBoardWrongMove));

            return false;
        }
        else
        {
            StartCoroutine(SwapGems(gems[index], gems[indexUsed]));
            return true;
        }
    }

    /// <summary>
    /// Switches every gem and every hole's art on or off.
    /// </summary>
    void SetGemsActive(bool active)
    {
        for (int i = 0; i < rows * columns; i++)
        {
            if (gems[i] != null)
            {
                gems[i].gameObject.SetActive(active);
            }
        }

        for (int i = 0; i < zones.Length; i++)
        {
            if (zones[i].isHole && zones[i].holeArt != null)
            {
                zones[i].holeArt.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Selects a gem and highlights its swappable neighbours, each with a fixed effect slot;
    /// TrySwapGems accepts only those highlighted neighbours as targets.
    /// </summary>
    void SelectGem(int r, int c)
    {
        int index = KeyFromCoords(r, c);
        if (gems[index] == null || !gems[index].m_swappable)
        {
            return;
        }

        selectedRow = r;
        selectedColumn = c;
        // now go to control
        gems[index].Select(cacheSelectedGemEfx[0]);
        selectedGems[0] = gems[index];

        if (selectedColumn > 0)
        {
            index = KeyFromCoords(r, c - 1);
            if (gems[index] != null && gems[index].m_swappable)
            {
                gems[index].Select(cacheSelectedGemEfx[1]);
                selectedGems[1] = gems[index];
            }
        }

        if (selectedColumn < columns - 1)
        {
            index = KeyFromCoords(r, c + 1);
            if (gems[index] != null && gems[index].m_swappable)
            {
                gems[index].Select(cacheSelectedGemEfx[2]);
                selectedGems[2] = gems[index];
            }
        }

        if (selectedRow > 0)
        {
            index = KeyFromCoords(r - 1, c);
            if (gems[index] != null && gems[index].m_swappable)
            {
                gems[index].Select(cacheSelectedGemEfx[3]);
                selectedGems[3] = gems[index];
            }
        }

        if (selectedRow < rows - 1)
        {
            index = KeyFromCoords(r + 1, c);
            if (gems[index] != null && gems[index].m_swappable)
            {
                gems[index].Select(cacheSelectedGemEfx[4]);
                selectedGems[4] = gems[index];
            }
        }
    }

    /// <summary>
    /// Clears every selection slot and sets the selected cell back to -1.
    /// </summary>
    void DeselectGem()
    {
        for (int i = 0; i < selectedGems.Length; i++)
        {
            if (selectedGems[i] != null)
            {
                selectedGems[i].Deselect();
                selectedGems[i] = null;
            }
        }

        selectedRow = -1;
        selectedColumn = -1;
    }

    /// <summary>
    /// Maps a screen point to a grid gem through the main camera. Column bands start at columnStart
    /// and row bands run down from rowStart, each rowDistance wide; with columnStart -0.5 and a
    /// step of 1.1, x = 1.0 lands in column 1. A point off the grid returns null.
    /// </summary>
    BattleGem GetGemAtPos(Vector3 mousePos)
    {
        Vector3 bestPos = Camera.main.ScreenToWorldPoint(mousePos);
        int r = -1;
        int c = -1;

        int length = rows > columns ? rows : columns;
        for (int i = 0; i < length; i++)
        {
            if (i < rows)
            {
                if (bestPos.x >= (columnStart + (rowDistance * i)) && bestPos.x <= (columnStart + (rowDistance * (i + 1))))
                {
                    c = i;
                }
            }

            if (i < columns)
            {
                if (bestPos.y <= (rowStart - (rowDistance * i)) && bestPos.y >= (rowStart - (rowDistance * (i + 1))))
                {
                    r = i;
                }
            }
        }

        if (r != -1 && c != -1)
        {
            return gems[KeyFromCoords(r, c)];
        }

        return null;
    }

    /// <summary>
    /// Checks a freshly rolled type and records it when accepted. A non-rainbow is refused if it
    /// would make a line with the two gems above or to the left, the cells already filled when the
    /// board is laid out; those scans flag gems, so the flags are cleared. A rainbow is refused
    /// before the board is ready and next to a rainbow above or to the left. Special types must
    /// also fit their caps, and time, destructible and rainbow gems must sit in rows 0 to 4.
    /// Acceptance adds the gem to its special list, so each call that returns true registers it.
    /// </summary>
    bool CanUseType(BattleGem gem)
    {
        BattleGem[] northRun;
        BattleGem[] westRun;

        if (gem.m_gemType != GemType.Rainbow)
        {
            northRun = GemCheckDirection(gem, FallDirection.North);
            CleanFlags(northRun);
            if (northRun.Length >= 2)
            {
                return false;
            }

            westRun = GemCheckDirection(gem, FallDirection.West);
            CleanFlags(westRun);
            if (westRun.Length >= 2)
            {
                return false;
            }
        }
        else
        {
            if (!initalized)
            {
                return false;
            }

            // Only one rainbow per row or col
            int r = gem.m_row;
            int c = gem.m_column;

            int index = 0;

            if (r > 0 && c >= 0 && c < columns)
            {
                index = KeyFromCoords(r - 1, c);
                if (gems[index] != null && gems[index].m_gemType == GemType.Rainbow)
                {
                    return false;
                }
            }

            if (c > 0 && r >= 0 && r < rows)
            {
                index = KeyFromCoords(r, c - 1);
                if (gems[index] != null && gems[index].m_gemType == GemType.Rainbow)
                {
                    return false;
                }
            }
        }

        // Special Checking, limit amount on screen
        if (gem.m_gemType == GemType.Time)
        {
            if (!useTime)
            {
                return false;
            }

            if (gem.m_subType != GemSubType.Standard)
            {
                return false;
            }

            // Rows 0 to 4 only; a gem in row 5 or below is refused.
            if (gem.m_row > 4)
            {
                return false;
            }

            List<BattleGem> timeList = gemLists["time"];
            // Both the on-screen count and the lifetime count must have room.
            if (timeList.Count < timeMax && timeCount < timeLimit)
            {
                timeList.AddUnique(gem);
                timeCount++;
            }
            else
            {
                return false;
            }
        }

        else if (gem.m_gemType == GemType.Destructible)
        {
            if (gem.m_row > 4)
            {
                return false;
            }

            if (gem.m_subType != GemSubType.Standard)
            {
                return false;
            }

            List<BattleGem> destList = gemLists["destructible"];
            if (destList.Count < destructibleLimit)
            {
                destList.AddUnique(gem);
            }
            else
            {
                return false;
            }
        }

        else if (gem.m_gemType == GemType.Rainbow)
        {
            if (gem.m_row > 4)
            {
                return false;
            }

            if (gem.m_subType != GemSubType.Standard)
            {
                return false;
            }

            if (rainbowCount >= rainbowLimit)
            {
                return false;
            }

            List<BattleGem> rainbowList = gemLists["rainbow"];
            if (rainbowList.Count < rainbowMax)
            {
                rainbowList.AddUnique(gem);
                rainbowCount++;
            }
            else
            {
                return false;
            }
        }
        
        else if (gem.m_gemType == GemType.Frozen)
        {
            if (gem.m_subType != GemSubType.Standard)
            {
                return false;
            }

            List<BattleGem> frozenList = gemLists["frozen"];
            if (frozenList.Count < frozenLimit)
            {
                // Truncated roll in frozenMoves, clamped to 0..3.
                gem.m_matches = Mathf.Clamp((int)Random.Range(frozenMoves.x, frozenMoves.y), 0, 3);
                frozenList.AddUnique(gem);
            }
            else
            {
                return false;
            }
        }

        else if (gem.m_gemType == GemType.Goo)
        {
            if (gem.m_subType != GemSubType.Standard)
            {
                return false;
            }

            List<BattleGem> gooList = gemLists["goo"];
            if (gooList.Count < gooLimit)
            {
                gooList.AddUnique(gem);
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks a rolled subtype against its cap and, when accepted, adds the gem to that subtype's
    /// list. Money, medallion and buff gems must sit in rows 0 to 4, and medallions also count
    /// toward medallionMax for the whole board.
    /// </summary>
    bool CanUseSubType(BattleGem gem)
    {
        if (gem.m_subType == GemSubType.Money)
        {
            if (gem.m_row > 4)
            {
                return false;
            }

            List<BattleGem> goldList = gemLists["gold"];
            if (goldList.Count < goldLimit)
            {
                goldList.AddUnique(gem);
            }
            else
            {
                return false;
            }
        }
        else if (gem.m_subType == GemSubType.Medallion)
        {
            if (gem.m_row > 4)
            {
                return false;
            }

            List<BattleGem> medalList = gemLists["medallion"];
            if (medalList.Count < medallionLimit && medallionCount < medallionMax)
            {
                medallionCount++;
                medalList.AddUnique(gem);
            }
            else
            {
                return false;
            }
        }
        else if (gem.m_subType == GemSubType.AttackBuff)
        {
            if (gem.m_row > 4)
            {
                return false;
            }

            List<BattleGem> buffList = gemLists["buff"];
            if (buffList.Count < buffLimit)
            {
                buffList.AddUnique(gem);
            }
            else
            {
                return false;
            }
        }

        else if (gem.m_subType == GemSubType.Bomb)
        {
            List<BattleGem> bombList = gemLists["bomb"];

            if (bombList.Count < bombLimit)
            {
                // A float roll is truncated: with bombMoves (3, 6) this gives 3 to 5, or 6 only if
                // the roll lands exactly on the maximum.
                gem.m_moves = (int)Random.Range(bombMoves.x, bombMoves.y);
                bombList.AddUnique(gem);
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /* Gem Editing */
    void OverrideGem(int index, GemType t, GemSubType st)
    {
        // Forces a gem to a given type and subtype and moves it between lists: it leaves its
        // colour list if the type changes and its subtype list if the subtype changes, then joins
        // the lists for the new subtype and special type. Holes and empty cells are ignored.
        if (zones[index].isHole || gems[index] == null)
        {
            return;
        }

        BattleGem gem = gems[index];

        // remove from gem list
        if (t != gem.m_gemType)
        {
            switch (gem.m_gemType)
            {
                case GemType.Blue:
                    gemLists["blue"].Remove(gem);
                    break;
                case GemType.Red:
                    gemLists["red"].Remove(gem);
                    break;
                case GemType.Yellow:
                    gemLists["yellow"].Remove(gem);
                    break;
                case GemType.Purple:
                    gemLists["purple"].Remove(gem);
                    break;
                case GemType.Orange:
                    gemLists["orange"].Remove(gem);
                    break;
                case GemType.Green:
                    gemLists["green"].Remove(gem);
                    break;
                default:
                    // Do nothing
                    break;
            }
        }

        //Medallion Morph handles here
        if (st != gem.m_subType)
        {
            switch (gem.m_subType)
            {
                case GemSubType.Money:
                    gemLists["gold"].Remove(gem);
                    break;
                case GemSubType.Medallion:
                    gemLists["medallion"].Remove(gem);
                    break;
                case GemSubType.AttackBuff:
                    gemLists["buff"].Remove(gem);
                    break;
                case GemSubType.Bomb:
                    gemLists["bomb"].Remove(gem);
                    break;
            }
        }

        gem.AssignGemType(t, st);
        gem.ConfirmGemType();

        switch (st)
        {
            case GemSubType.Money:
                gemLists["gold"].AddUnique(gem);
                break;
            case GemSubType.Medallion:
                gemLists["medallion"].AddUnique(gem);
                break;
            case GemSubType.AttackBuff:
                gemLists["buff"].AddUnique(gem);
                break;
            case GemSubType.Bomb:
                gemLists["bomb"].AddUnique(gem);
                break;
        }

        switch (t)
        {
            case GemType.Time:
                gemLists["time"].AddUnique(gem);
                break;
            case GemType.Destructible:
                gemLists["destructible"].AddUnique(gem);
                break;
            case GemType.Rainbow:
                gemLists["rainbow"].AddUnique(gem);
                break;
            case GemType.Frozen:
                gemLists["frozen"].AddUnique(gem);
                break;
            case GemType.Goo:
                gemLists["goo"].AddUnique(gem);
                break;
        }
    }

    /// <summary>
    /// Gives one gem a new random type and subtype; passing Standard means the subtype is rolled
    /// too. Subtype rolls repeat until CanUseSubType accepts one, then type rolls repeat until
    /// CanUseType does, each for up to 101 tries; if the type tries run out, the gem becomes a
    /// plain blue. Both checks add the gem to their lists on acceptance, and the gem finally joins
    /// its colour list.
    /// </summary>
    void ScrambleGem(int index, GemSubType subType = GemSubType.Standard, bool removeGem = true)
    {
        if (zones[index].isHole || gems[index] == null)
        {
            return;
        }

        BattleGem gem = gems[index];

        if (removeGem)
        {
            // remove from gem list
            switch (gem.m_gemType)
            {
                case GemType.Blue:
                    gemLists["blue"].Remove(gem);
                    break;
                case GemType.Red:
                    gemLists["red"].Remove(gem);
                    break;
                case GemType.Yellow:
                    gemLists["yellow"].Remove(gem);
                    break;
                case GemType.Purple:
                    gemLists["purple"].Remove(gem);
                    break;
                case GemType.Orange:
                    gemLists["orange"].Remove(gem);
                    break;
                case GemType.Green:
                    gemLists["green"].Remove(gem);
                    break;
                default:
                    // Do nothing
                    break;
            }
        }

        // Clears any combo claim so the reused gem can match again.
        gem.m_flag = 0;
        if (subType == GemSubType.Standard)
        {
            subType = RandomGemSubType();
        }

        int inf = 0;
        GemType t = RandomGemType();
        gem.AssignGemType(t, subType);

        // Is a sub type go into the loop
        if (subType != GemSubType.Standard)
        {
            for (; inf <= 100 && !CanUseSubType(gem); inf++)
            {
                gem.AssignGemType(gem.m_gemType, RandomGemSubType());
            }

            if (inf >= 100)
            {
                TDebug.LogWarning("Assigning gem subtype loop x100, Loop broken.");
            }
            inf = 0;
        }

        subType = gem.m_subType;
        for (; inf <= 100 && !CanUseType(gem); inf++)
        {
            gem.AssignGemType(RandomGemType(), subType);
        }

        if (inf >= 100)
        {
            gem.m_gemType = GemType.Blue;
            gem.m_subType = GemSubType.Standard;
            TDebug.LogWarning("Assigning gem loop x100, Loop broken.");
        }

        gem.ConfirmGemType();

        switch (gem.m_gemType)
        {
            case GemType.Blue:
                gemLists["blue"].Add(gem);
                break;
            case GemType.Red:
                gemLists["red"].Add(gem);
                break;
            case GemType.Yellow:
                gemLists["yellow"].Add(gem);
                break;
            case GemType.Purple:
                gemLists["purple"].Add(gem);
                break;
            case GemType.Orange:
                gemLists["orange"].Add(gem);
                break;
            case GemType.Green:
                gemLists["green"].Add(gem);
                break;
            default:
                // Do nothing
                break;
        }
    }

    /* Coroutines */
    IEnumerator FakeSwapGems(BattleGem gem1, BattleGem gem2)
    {
        // Animates a rejected swap: both gems slide to each other's places and back with no data
        // change. movingGems blocks input until it ends, and the attempt costs a move only when
        // onlyMatches is off. Gems already in use are not animated.
        movingGems++;
        bool move = true;
        float speed = settings.m_gemSwapSpeed;

        Vector3 position1 = gem1.transform.localPosition;
        Vector3 position2 = gem2.transform.localPosition;

        eDirection dir1 = Briteto.Helper.Direction(position1, position2);
        eDirection dir2 = dir1.Opposite();

        if (!gem1.m_inUse && !gem2.m_inUse)
        {
            gem1.m_inUse = true;
            gem2.m_inUse = true;

            while (move)
            {
                int shouldStop = 0;
                gem1.transform.localPosition = Vector3.MoveTowards(gem1.transform.localPosition, position2, speed * Time.deltaTime);
                gem2.transform.localPosition = Vector3.MoveTowards(gem2.transform.localPosition, position1, speed * Time.deltaTime);

                if (gem1.transform.localPosition == position2)
                {
                    shouldStop++;
                }

                if (gem2.transform.localPosition == position1)
                {
                    shouldStop++;
                }

                if (shouldStop >= 2)
                {
                    move = false;
                }

                yield return new WaitForEndOfFrame();
            }

            dir1 = dir1.Opposite();
            dir2 = dir2.Opposite();

            move = true;
            while (move)
            {
                int shouldStop = 0;
                gem1.transform.localPosition = Vector3.MoveTowards(gem1.transform.localPosition, position1, speed * Time.deltaTime);
                gem2.transform.localPosition = Vector3.MoveTowards(gem2.transform.localPosition, position2, speed * Time.deltaTime);

                if (gem1.transform.localPosition == position1)
                {
                    shouldStop++;
                }

                if (gem2.transform.localPosition == position2)
                {
                    shouldStop++;
                }

                if (shouldStop >= 2)
                {
                    move = false;
                }

                yield return new WaitForEndOfFrame();
            }

            // Complete
            gem1.m_inUse = false;
            gem2.m_inUse = false;
            gem1.m_flag = 0;
            gem2.m_flag = 0;
        }

        movingGems--;

        IncreaseMoveCount(false);
    }

    IEnumerator SwapGems(BattleGem gem1, BattleGem gem2)
    {
        // Performs a swap: the gems slide, their cells and grid entries are exchanged, combos are
        // registered from both, and the flags for Update's combo, bomb and goo pass are raised.
        // Goo may spread afterwards only if goo exists now. In move mode the swap costs a move,
        // and direction-changing boards queue a turn.
        if(gemLists["goo"].Count > 0){
            spreadGoo = true;
        }

        movingGems++;
        bool move = true;
        float speed = settings.m_gemSwapSpeed;

        Vector3 position1 = gem1.transform.localPosition;
        Vector3 position2 = gem2.transform.localPosition;

        int cacheRow = gem1.m_row;
        int cacheColumn = gem1.m_column;

        if (!gem1.m_inUse && !gem2.m_inUse)
        {
            gem1.m_inUse = true;
            gem2.m_inUse = true;

            while (move)
            {
                int shouldStop = 0;
                gem1.transform.localPosition = Vector3.MoveTowards(gem1.transform.localPosition, position2, speed * Time.deltaTime);
                gem2.transform.localPosition = Vector3.MoveTowards(gem2.transform.localPosition, position1, speed * Time.deltaTime);

                if (gem1.transform.localPosition == position2)
                {
                    shouldStop++;
                }

                if (gem2.transform.localPosition == position1)
                {
                    shouldStop++;
                }

                if (shouldStop >= 2)
                {
                    move = false;
                }

                yield return new WaitForEndOfFrame();
            }


            // do the data setters
            gem1.m_row = gem2.m_row;
            gem1.m_column = gem2.m_column;

            gem2.m_row = cacheRow;
            gem2.m_column = cacheColumn;

            // Each gem is written to its new cell; since the other gem now has different
            // coordinates, SetGemArray does not push it to fall.
            SetGemArray(gem1.m_row, gem1.m_column, gem1);
            SetGemArray(gem2.m_row, gem2.m_column, gem2);

            // Complete
            gem1.m_inUse = false;
            gem2.m_inUse = false;
            gem1.m_flag = 0;
            gem2.m_flag = 0;
        }

        // Both gems are checked as swap combos, without the extension across the line; Update
        // processes the queue.
        RegisterGemCombos(gem1, false);
        RegisterGemCombos(gem2, false);

        movingGems--;
        checkForCombos = true;
        shouldCheckCombos = true;
        m_checkBombs = true;
        m_checkGoo = true;

        IncreaseMoveCount(true);

        if (directionOnMatch)
        {
            pendingDirChange = true;
        }

        // Without inputLimit, the swap itself checks for a dead board, and it scrambles only in
        // timed mode with more than 0.2 s left.
        if (!inputLimit && movingGems <= 0)
        {
            if (!BoardHasPotentialCombinations())
            {
                if (useTime && timer - Time.time > 0.2f)
                {
                    if (!isBoardScrambling)
                    {
                        StartCoroutine(ScrambleBoard());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Squashes a landed gem by a random amount, wider and shorter after a vertical fall or
    /// narrower and taller after a sideways one, then brings it back and finishes on the exact
    /// original scale.
    /// </summary>
    IEnumerator Squish(BattleGem gem)
    {
        bool rotated = (fallDirection == FallDirection.East || fallDirection == FallDirection.West) ? true : false;
        float t = 0;
        float variation = Random.Range(settings.m_gemSquishMin, settings.m_gemSquishMax);
        float speed = settings.m_gemSquishSpeed;
        bool loop = true;

        GameObject gemObj = gem.gameObject;

        Vector3 cacheScale = gem.transform.localScale;
        Vector3 squishScale = new Vector3(cacheScale.x + variation, cacheScale.y - variation, cacheScale.z);

        if (rotated)
        {
            squishScale = new Vector3(cacheScale.x - variation, cacheScale.y + variation, cacheScale.z);
        }

        while (loop)
        {
            t = (speed * Time.deltaTime);
            Vector3 scale = gemObj.transform.localScale;
            float normal = Mathf.Abs(scale.x / squishScale.x);

            if (rotated)
            {
                normal = Mathf.Abs(scale.y / squishScale.y);
            }

            if (normal >= 1)
            {
                loop = false;
            }
            else
            {
                float newX = Mathf.Clamp(scale.x + t, 0, squishScale.x);
                float newY = Mathf.Clamp(scale.y - t, squishScale.y, scale.y);
                if (rotated)
                {
                    newX = Mathf.Clamp(scale.x - t, squishScale.x, scale.x);
                    newY = Mathf.Clamp(scale.y + t, 0, squishScale.y);
                }
                gemObj.transform.localScale = new Vector3(newX, newY, scale.z);

                yield return new WaitForEndOfFrame();
            }
        }

        loop = true;
        while (loop)
        {
            t = (speed * Time.deltaTime);
            Vector3 scale = gemObj.transform.localScale;
            float normal = Mathf.Abs(cacheScale.x / scale.x);

            if (rotated)
            {
                normal = Mathf.Abs(scale.y / squishScale.y);
            }

            if (normal >= 1)
            {
                loop = false;
            }
            else
            {
                float newX = Mathf.Clamp(scale.x - t, cacheScale.x, scale.x);
                float newY = Mathf.Clamp(scale.y + t, 0, cacheScale.y);
                if (rotated)
                {
                    newX = Mathf.Clamp(scale.x + t, 0, cacheScale.x);
                    newY = Mathf.Clamp(scale.y - t, cacheScale.y, scale.y);
                }
                gemObj.transform.localScale = new Vector3(newX, newY, scale.z);

                yield return new WaitForEndOfFrame();
            }
        }

        gemObj.transform.localScale = cacheScale;
    }

    /// <summary>
    /// Drops a gem one cell at a time until its fall spaces are used up. It claims the gem so scans
    /// skip it, counts it as moving unless this is a restart, and waits a stagger delay first. Each
    /// time the gem reaches or passes its target it advances its row or column, and cells that are
    /// not holes use up a fall space. At the end it may bounce back to the cell centre; if more
    /// spaces arrived meanwhile it starts again, otherwise it is written into the grid and queued
    /// for the combo check.
    /// </summary>
    IEnumerator MoveGem(BattleGem gem, bool isReset = false)
    {
        if (!gem.m_inUse)
        {
            if (!isReset)
            {
                movingGems++;
            }

            // Check everything as if it moved
            checkForCombos = true;

            gem.m_inUse = true;
            gem.m_flag = 1;

            float acc = settings.m_gemAccelerate;
            float rawSpeed = settings.m_gemFallSpeed;
            float speed = rawSpeed;
            float speed2 = settings.m_gemBounceBackSpeed;
            float t = 0;
            float dt = 0;
            bool restart = false;
            bool looping = true;
            bool squished = false;
            // A gem starting off the board leaves the refill queue on its first step, which lowers
            // the queue count.
            bool removeFromArray = 
                (gem.m_row < 0
                || gem.m_row >= rows
                || gem.m_column < 0
                || gem.m_column >= columns) ? true : false;

            Vector3 cachePos = gem.transform.position;
            Vector3 destination = NextGemPosition(gem);
            Vector3 dir = (destination - cachePos).normalized;

            float fallSpeedLimit = settings.m_gemFallSpeedLimit;

            int gemPos = 0;
            int closestPos = 0;

            switch (fallDirection)
            {
                case FallDirection.North:
                    closestPos = gemsInColumn[gem.m_column, 2];
                    gemPos = gem.m_row >= rows ? gem.m_row + (gemsInColumn[gem.m_column, 0] - gem.m_fallSpaces) : gem.m_row;
                    break;
                case FallDirection.South:
                    closestPos = gemsInColumn[gem.m_column, 1];
                    gemPos = gem.m_row < 0 ? ((gem.m_row + (gemsInColumn[gem.m_column, 0] - gem.m_fallSpaces+1 )) * -1) - 1 : gem.m_row;
                    break;
                case FallDirection.East:
                    closestPos = gemsInRow[gem.m_row, 1];
                    gemPos = gem.m_column < 0 ? ((gem.m_column + (gemsInRow[gem.m_row, 0] - gem.m_fallSpaces + 1)) * -1) - 1 : gem.m_column;
                    break;
                case FallDirection.West:
                    closestPos = gemsInRow[gem.m_row, 2];
                    gemPos = gem.m_column >= columns ? gem.m_column + (gemsInRow[gem.m_row, 0] - gem.m_fallSpaces) : gem.m_column;
                    break;
            }

            // Stagger: gems further from the line bound start later. For South, with the column's
            // low bound at 4, a gem at row 2 waits 2 times m_gemOffsetTimed.
            float fallOffset = Mathf.Abs((closestPos - gemPos) * settings.m_gemOffsetTimed);
            yield return new WaitForSeconds(fallOffset);

            /* Process Falling */
            while (looping)
            {
                dt = Time.deltaTime;
                cachePos = gem.transform.position;
                // Speed grows by the acceleration each frame, up to the fall limit.
                speed = Mathf.Clamp(speed + (acc * dt), 0, fallSpeedLimit);
                t += rawSpeed * dt;

                // Reaching the target, or passing it so the direction to it flips, moves the gem's
                // cell on by one.
                if ((destination - cachePos).normalized != dir || cachePos == destination)
                {
                    switch (fallDirection)
                    {
                        // North
                        case FallDirection.North:
                            gem.m_row--;

                            if (removeFromArray)
                            {
                                removeFromArray = false;
                                gemsInColumn[gem.m_column, 0]--;
                            }

                            break;
                        // South
                        case FallDirection.South:
                            gem.m_row++;

                            if (removeFromArray)
                            {
                                removeFromArray = false;
                                gemsInColumn[gem.m_column, 0]--;
                            }
                            break;
                        // East
                        case FallDirection.East:
                            gem.m_column++;

                            if (removeFromArray)
                            {
                                removeFromArray = false;
                                gemsInRow[gem.m_row, 0]--;
                            }
                            break;
                        // West
                        case FallDirection.West:
                            gem.m_column--;

                            if (removeFromArray)
                            {
                                removeFromArray = false;
                                gemsInRow[gem.m_row, 0]--;
                            }
                            break;
                    }

                    // When a line's queue is empty, its bounds go back to their starting values.
                    if (gemsInRow[gem.m_row, 0] == 0)
                    {
                        gemsInRow[gem.m_row, 1] = rows;
                        gemsInRow[gem.m_row, 2] = 0;
                    }

                    if (gemsInColumn[gem.m_column, 0] == 0)
                    {
                        gemsInColumn[gem.m_column, 1] = columns;
                        gemsInColumn[gem.m_column, 2] = 0;
                    }

                    // Passing through a hole does not use up a fall space, so gems fall past
                    // holes.
                    if (!zones[KeyFromCoords(gem.m_row, gem.m_column)].isHole)
                    {
                        gem.m_fallSpaces--;
                    }

                    /* Check Direction */
                    if (gem.m_fallSpaces >= 1)
                    {
                        destination = NextGemPosition(gem);
                    }
                    else
                    {
                        // Out of spaces: stop falling and squash the gem.
                        if (!squished && settings.m_gemSquish)
                        {
                            squished = true;
                            looping = false;
                            StartCoroutine(Squish(gem));
                        }
                    }
                }
                else
                {
                    // Move along the fall direction, then clamp so the gem never passes its target
                    // on the fall axis.
                    Vector3 newPos = cachePos + (dir * (speed * dt));

                    // Clamp
                    float x = (fallDirection == FallDirection.West) ? Mathf.Max(destination.x, newPos.x) : Mathf.Min(destination.x, newPos.x);
                    float y = (fallDirection == FallDirection.South) ? Mathf.Max(destination.y, newPos.y) : Mathf.Min(destination.y, newPos.y);
                    float z = newPos.z;
                    newPos = new Vector3(x, y, z);

                    gem.transform.position = newPos;

                    yield return new WaitForEndOfFrame();
                }
            }

            /* Bounce Back */

            // Calculate Position
            if (settings.m_gemBounce)
            {
                // The last target overshoots the cell by the bounce distance; this moves the gem
                // back to the exact cell centre with a growing step.
                destination = new Vector3(columnPositions[gem.m_column], rowPositions[gem.m_row], cachePos.z);

                looping = true;
                t = 0;

                while (looping)
                {
                    cachePos = gem.transform.position;

                    // A cell below was cleared during the bounce, so the gem starts falling again.
                    if (gem.m_fallSpaces > 0)
                    {
                        restart = true;
                        looping = false;
                    }

                    t += speed2 * Time.deltaTime;

                    if (cachePos == destination)
                    {
                        looping = false;
                    }
                    else
                    {
                        gem.transform.position = Vector3.MoveTowards(cachePos, destination, t);
                        yield return new WaitForEndOfFrame();
                    }
                }
            }

            
            gem.transform.position = new Vector3(destination.x, destination.y, cachePos.z);
            gem.m_inUse = false;
            gem.m_flag = 0;

            // Checks
            if (restart)
            {
                // A restart keeps the moving count, since this gem was never counted as stopped.
                StartCoroutine(MoveGem(gem, true));
            }
            else
            {
                // Settled: the gem claims its cell, is renamed by key, stops counting as moving
                // and is queued for the combo check.
                SetGemArray(gem.m_row, gem.m_column, gem);
                gem.name = "BattleGem" + KeyFromCoords(gem.m_row, gem.m_column);
                movingGems--;
                gemLists["check"].AddUnique(gem);
                shouldCheckCombos = true;
            }
        }
    }

    /// <summary>
    /// Target for the next one-cell step in the fall direction, read from the stored row and column
    /// positions. On the last space it overshoots by the bounce distance, beyond the cell in the
    /// fall direction; with more spaces left it is the exact neighbouring cell. With no spaces left
    /// it returns zero.
    /// </summary>
    Vector3 NextGemPosition(BattleGem gem)
    {
        Vector3 space = Vector3.zero;
        if (gem.m_fallSpaces == 1)
        {
            switch (fallDirection)
            {
                case FallDirection.North:
                    space = new Vector3(gem.transform.position.x, rowPositions[gem.m_row - 1] + settings.m_gemBounceDistance, gem.transform.position.z);
                    break;
                case FallDirection.South:
                    space = new Vector3(gem.transform.position.x, rowPositions[gem.m_row + 1] - settings.m_gemBounceDistance, gem.transform.position.z);
                    break;
                case FallDirection.East:
                    space = new Vector3(columnPositions[gem.m_column + 1] + settings.m_gemBounceDistance, gem.transform.position.y, gem.transform.position.z);
                    break;
                case FallDirection.West:
                    space = new Vector3(columnPositions[gem.m_column - 1] - settings.m_gemBounceDistance, gem.transform.position.y, gem.transform.position.z);
                    break;
            }
        }
        else if (gem.m_fallSpaces > 1)
        {
            switch (fallDirection)
            {
                case FallDirection.North:
                    space = new Vector3(gem.transform.position.x, rowPositions[gem.m_row - 1], gem.transform.position.z);
                    break;
                case FallDirection.South:
                    space = new Vector3(gem.transform.position.x, rowPositions[gem.m_row + 1], gem.transform.position.z);
                    break;
                case FallDirection.East:
                    space = new Vector3(columnPositions[gem.m_column + 1], gem.transform.position.y, gem.transform.position.z);
                    break;
                case FallDirection.West:
                    space = new Vector3(columnPositions[gem.m_column - 1], gem.transform.position.y, gem.transform.position.z);
                    break;
            }
        }

        return space;
    }
}

/*
 * Runs the screen shown before a battle: it shows the chosen player hero and the enemy hero as
 * pooled models, the expected enemy classes, army sizes and the hero's spell and fragment slots,
 * and starts the battle. Start wires the buttons and deactivates the object. From then on each
 * OnEnable refreshes the hero buttons, hero models and enemy preview, and each OnDisable hands
 * every pooled model back. Input arrives both as direct button callbacks and as events drained
 * each frame by UpdateEvents, which handles unit select, hero switching and the results of the
 * equip popups. m_equipPopup holds the one popup taken from the pool, and m_spellSlotIndex carries
 * the clicked slot from SpellBtnClicked to the Accepted handler.
 */
using UnityEngine;

using Briteto;

/// <summary>
/// Prebattle screen.
/// </summary>
public class ScreenPrebattle : GameScreen
{
    /// <summary>
    /// Set to this screen in Awake and cleared in OnDestroy.
    /// </summary>
    public static ScreenPrebattle Instance
    {
        get;
        private set;
    }

    // serialised variables
    public GameObject[] m_enemyUI = new GameObject[ 6 ]; // Enemy UI Objects: used to display expected enemy classes

    public GameObject m_playerArmyDisplay = null; // The player units
    public GameObject m_enemyArmyDisplay = null; // The enemy units
    public GameObject m_goClassSelect = null;
    public GameObject m_heroSelectBtnPrefab = null;

    public uiButton m_bBattle = null;
    public uiButton m_bCancel = null;
    public uiButton m_bFade = null;

    public GameObject m_playerHero = null;
    public GameObject m_enemyHero = null;
    public tk2dTextMesh m_playerArmySizeText = null;
    public tk2dTextMesh m_enemyArmySizeText = null;
    public Transform m_heroSelectAnchor = null;
    public Transform m_playerAnchor = null;
    public Transform m_enemyAnchor = null;
    public uiFragmentButton[] m_playerFragments = null;
    public uiSpellButton[] m_playerSpellButtons = null;
    public uiGemButton[] m_playerUI = null;
    public uiUnitHolder[] m_selectClassUI = null;
    public DropShadowText m_playerHeroNameText = null;
    public DropShadowText m_enemyHeroNameText = null;

    // non-serialised variables
    User m_user = null;
    PoolManager m_poolManager = null;
    /// <summary>
    /// Written directly in OnEnable from the user's selected hero, which bypasses the CurrentHero
    /// setter. The setter is used only when a hero is picked through a PrebattleHeroSelect event.
    /// </summary>
    UnitClass m_currentHero = UnitClass.Golem;
    GameObject m_equipPopup = null;        // the parent that is created to pop out of
    uiPrebattleHeroSelectButton[] m_heroSelectBtns = null;

    /// <summary>
    /// Slot picked in SpellBtnClicked. When the spell popup is Accepted, this decides which slot is
    /// filled or swapped.
    /// </summary>
    int m_spellSlotIndex = 0;

    /// <summary>
    /// Each hero model's scale as it came from the pool. SetUpHero saves it before resizing the
    /// model, and it is put back before the model returns to the pool.
    /// </summary>
    Vector3 c_playerLocalScale = Vector3.zero;
    Vector3 c_enemyLocalScale = Vector3.zero;

    /// <summary>
    /// Set after a spell slot purchase; the next Battle click copies it into m_user.m_canSave and
    /// clears it.
    /// </summary>
    public bool saveData = false;

    // properties
    UnitClass CurrentHero
    {
        get
        {
            return m_currentHero;
        }
        set
        {
            // The previous hero model goes back to the pool, with the scale saved in SetUpHero,
            // before the new one is fetched, so only one player hero model is out at a time.
            if( m_playerHero != null )
            {
                m_playerHero.transform.localScale = c_playerLocalScale;
                m_poolManager.Return( m_playerHero );
            }
            m_currentHero = value;
            m_playerHero = SetUpHero( value, m_user.HeroToLevel( value ), true );
            UpdateSpellButtons();
            UpdateFragmentButtons();
        }
    }

    // awake function
    protected override void Awake()
    {
        base.Awake();
        Instance = this;

        m_user = User.Instance;
        m_poolManager = PoolManager.Instance;
        var list = m_user.AvailableHeroes();

        GameObject newObject = null;

        // One button is made per hero class at Awake (the heroes owned are loaded later);
        // UpdateHeroButtons turns on only as many as the user's Heroes list holds.
        m_heroSelectBtns = new uiPrebattleHeroSelectButton[ (int)UnitClass.HeroUnitClassCount ];
        // Buttons are parented to the anchor 2 units apart on x, e.g. the third button sits at x =
        // 4, and they start inactive.
        for( int i = 0; i < m_heroSelectBtns.Length; ++i )
        {
            // clone the default mouse input as a start
            newObject = (GameObject)Instantiate( m_heroSelectBtnPrefab );
            newObject.transform.parent = m_heroSelectAnchor;
            newObject.transform.localPosition = new Vector3( 2f * i, 0f, 0f );
            m_heroSelectBtns[ i ] = newObject.GetComponent<uiPrebattleHeroSelectButton>();
            newObject.SetActive( false );
        }
    }

    // start function
    protected override void Start()
    {
        // Main buttons
        m_bBattle.Button.OnClick += this.BattleClicked;
        // The fade button closes unit select the same way as Cancel.
        m_bCancel.Button.OnClick += this.CancelClicked;
        m_bFade.Button.OnClick += this.CancelClicked;

        // unit select
        m_goClassSelect.SetActive( false );

        // hero selecting
        int length = m_playerSpellButtons.Length;
        for( int i = 0; i < length; ++i )
        {
            m_playerSpellButtons[ i ].Button.OnClickUIItem += this.SpellBtnClicked;
        }

        length = m_playerFragments.Length;
        for( int i = 0; i < length; ++i )
        {
            // Only fragment buttons active in the hierarchy when Start runs get a click handler; a
            // button activated later stays unwired.
            if( m_playerFragments[ i ].gameObject.activeInHierarchy )
            {
                m_playerFragments[ i ].Button.OnClickUIItem += this.FragmentBtnClicked;
            }
        }

        // set up the hero select buttons
        UpdateHeroButtons();

        // After base.Start the object hides itself. Later refreshes happen in OnEnable, and only
        // once m_initialized is true.
        base.Start();
        gameObject.SetActive( false );
    }

    /// <summary>
    /// Turns on one button per hero in m_user.Heroes, in that order, and marks the first as
    /// selected. Buttons past the list's length are left as they were. The list must not be longer
    /// than the HeroUnitClassCount buttons made in Awake, or the indexing fails.
    /// </summary>
    void UpdateHeroButtons()
    {
        UnitClass[] heroes = m_user.Heroes;
        int count = heroes.Length;
        uiPrebattleHeroSelectButton heroButton = null;
        for( int i = 0; i < count; ++i )
        {
            heroButton = m_heroSelectBtns[ i ];
            heroButton.gameObject.SetActive( true );
            heroButton.SetHero( heroes[ i ] );

            if( i == 0 )
            {
                heroButton.SetSelectedHeroSprite( true );
            }
        }
    }

    void DisableHeroButtons()
    {
        for( int i = 0; i < m_heroSelectBtns.Length; ++i )
        {
            m_heroSelectBtns[ i ].gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Posts EnterPrebattle and rechecks the battle button 0.1 s later. Invoke finds the method by
    /// its name string, so renaming UpdateBattleButton would stop this call without a compile
    /// error.
    /// </summary>
    public void EnterPrebattle()
    {
        m_eventManager.AddEvent( new Briteto.Event( eEvent.EnterPrebattle ) );

        Invoke( "UpdateBattleButton", 0.1f );
    }

    // update button
    void UpdateBattleButton()
    {
        // The battle button is enabled only if every player slot's class value is below 7. Any one
        // slot at 7 or above greys it out, and an empty m_playerUI leaves it enabled.
        bool alive = true;
        for( int i = 0; i < m_playerUI.Length; ++i )
        {
            if( (int)m_playerUI[ i ].m_class >= 7 )
            {
                alive = false;
            }
        }

        if( alive )
        {
            m_bBattle.Enable();
        }
        else
        {
            m_bBattle.DisableGreyOut();
        }
    }

    // update function
    void Update()
    {
        UpdateEvents();
    }

    // we're being enabled
    protected override void OnEnable()
    {
        base.OnEnable();

        // if we've already been initialised, update some of our data
        if( m_initialized )
        {
            // The setter is skipped here; UpdateScreen then fetches the model for the selected
            // hero.
            m_currentHero = m_user.m_selectedHero;
            UpdateHeroButtons();
            UpdateScreen();
            EnterPrebattle();
        }
    }

    // We're no longer active
    protected override void OnDisable()
    {
        base.OnDisable();

        // Hero buttons are hidden and every pooled hero and unit model is handed back, so the next
        // OnEnable starts from an empty screen.
        if( m_initialized )
        {
            DisableHeroButtons();
            ReturnHeroes();
            ReturnUnits();
        }
    }

    // destroy function
    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Handles back in priority order: an open equip popup is closed first, then an open unit
    /// select. Only when neither is open is BackClicked sent to the game manager, by name, through
    /// SendMessage.
    /// </summary>
    public void Back()
    {
        if( m_equipPopup != null )
        {
            if( ScreenManager.Instance.SpellEquipMenuActive )
            {
                // The Closed handlers in UpdateEvents only return the popup, so the spell and
                // fragment ID passed here are never read.
                EventSpellEquipPopup newEvent = new EventSpellEquipPopup( Spell.Fire, uiEventAction.Closed );
                m_eventManager.AddEvent( newEvent );
            }

            if( ScreenManager.Instance.FragmentEquipMenuActive )
            {
                EventFragmentEquipPopup newEvent = new EventFragmentEquipPopup( "000", uiEventAction.Closed );
                m_eventManager.AddEvent( newEvent );
            }
        }
        else if( m_goClassSelect.activeSelf )
        {
            EventUnitSelectHide newEvent = new EventUnitSelectHide( UnitClass.None ); // None == back button
            m_eventManager.AddEvent( newEvent );
        }
        else
        {
            m_gameManager.SendMessage( "BackClicked" );
        }
    }
    void UpdateEvents()
    {
        // Opening unit select greys out the battle button until the select is hidden again.
        while( m_eventManager.HasEvent( eEvent.UnitSelectShow, GetInstanceID() ) )
        {
            m_eventManager.NextEvent( eEvent.UnitSelectShow, GetInstanceID() );
            // update the battle button state
            m_bBattle.DisableGreyOut();
            m_goClassSelect.SetActive( true );
        }

        while( m_eventManager.HasEvent( eEvent.UnitSelectHide, GetInstanceID() ) )
        {
            m_eventManager.NextEvent( eEvent.UnitSelectHide, GetInstanceID() );
            m_goClassSelect.SetActive( false );

            // A disabled collider is read as the greyed-out state, and only then is the button
            // rechecked, again after 0.1 s.
            if( m_bBattle.GetComponent<Collider>().enabled == false )
            {
                Invoke( "UpdateBattleButton", 0.1f );
            }
        }

        while( m_eventManager.HasEvent( eEvent.PrebattleHeroSelect, GetInstanceID() ) )
        {
            EventPrebattleHeroSelect psEvent = (EventPrebattleHeroSelect)m_eventManager.NextEvent( eEvent.PrebattleHeroSelect, GetInstanceID() );

            UnitClass newHeroClass = psEvent.m_heroClass;

            uiPrebattleHeroSelectButton heroButton = null;
            for( int i = 0; i < m_heroSelectBtns.Length; ++i )
            {
                heroButton = m_heroSelectBtns[ i ];
                if( heroButton.gameObject.activeSelf == false )
                {
                    continue;
                }

                // Clears the old selection and marks the new one; if old and new are the same
                // hero, its button stays selected.
                if( heroButton.HeroClass == m_currentHero && heroButton.HeroClass != newHeroClass )
                {
                    heroButton.SetSelectedHeroSprite( false );
                }
                else if( heroButton.HeroClass == newHeroClass )
                {
                    heroButton.SetSelectedHeroSprite( true );
                }
            }

            // Assigning through the setter swaps the hero model and refreshes the spell and
            // fragment buttons.
            CurrentHero = newHeroClass;
        }

        while( m_eventManager.HasEvent( eEvent.SpellPopupMenu, GetInstanceID() ) )
        {
            EventSpellEquipPopup poEvent = (EventSpellEquipPopup)m_eventManager.NextEvent( eEvent.SpellPopupMenu, GetInstanceID() );

            switch( poEvent.m_action )
            {
                // Closed only returns the popup to the pool; the loadout is untouched.
                case uiEventAction.Closed:
                    if( m_equipPopup != null )
                    {
                        m_poolManager.Return( m_equipPopup );
                        m_equipPopup = null;
                    }
                    break;

                case uiEventAction.Accepted:
                    if( m_equipPopup != null )
                    {
                        m_poolManager.Return( m_equipPopup );
                        m_equipPopup = null;
                    }
                    // A spell the hero does not yet have goes straight into the chosen slot, and
                    // only that slot's button is refreshed.
                    if( m_user.IsSpellEquippedByHero( poEvent.m_spell, m_currentHero ) == false )
                    {
                        m_user.EquipSpellToHero( m_spellSlotIndex, poEvent.m_spell, m_currentHero );
                        m_playerSpellButtons[ m_spellSlotIndex ].UpdateSpell( m_currentHero );
                    }
                    else
                    {
                        Spell spell = poEvent.m_spell;
                        // Otherwise the spell is already in the loadout, so it trades places with
                        // the spell in the chosen slot. Example: loadout [A, B, C], slot 1 chosen,
                        // C accepted: C is found at index 2, so slot 1 becomes C and slot 2
                        // becomes B, giving [A, C, B].
                        Spell[] spells = m_user.GetSpellLoadout( m_currentHero );

                        // Checking that both the spell being selected and the spell at the spell index currently being replaced are not the core spell.
                        if( spells[ 0 ] != spell && spells[ m_spellSlotIndex ] != spell )
                        {
                            int swapIndex = 0;
                            Spell swapSpell = spells[ m_spellSlotIndex ];

                            int count = m_user.GetNumSpellSlotsForHero( m_currentHero );
                            // The search starts at 1 because slot 0 was ruled out above, and it
                            // stops at the hero's unlocked slot count.
                            for( int i = 1; i < count; ++i )
                            {
                                if( spells[ i ] == spell )
                                {
                                    swapIndex = i;
                                    break;
                                }
                            }

                            m_user.EquipSpellToHero( m_spellSlotIndex, spell, m_currentHero );
                            m_user.EquipSpellToHero( swapIndex, swapSpell, m_currentHero );
                            UpdateSpellButtons();
                        }
                        else if( spells[ 0 ] == spell && Settings.Instance.m_logMessages )
                        {
                            TDebug.Log( "Trying to swap spell slot with a spell that is unable to be swapped out from its spellslot" );
                        }

                    }
                    break;

                default:
                    break;
            }
        }

        while( m_eventManager.HasEvent( eEvent.FragmentPopUpMenu, GetInstanceID() ) )
        {
            EventFragmentEquipPopup feEvent = (EventFragmentEquipPopup)m_eventManager.NextEvent( eEvent.FragmentPopUpMenu, GetInstanceID() );

            switch( feEvent.m_action )
            {
                case uiEventAction.Closed:
                    if( m_equipPopup != null )
                    {
                        // Closed by Back, the popup has not given its buttons back to the pool yet.
                        m_equipPopup.GetComponent<uiPopupFragmentEquip>().ReturnButtons();
                        m_poolManager.Return( m_equipPopup );
                        m_equipPopup = null;
                    }
                    break;

                case uiEventAction.Accepted:
                    if( m_equipPopup != null )
                    {
                        m_poolManager.Return( m_equipPopup );
                        m_equipPopup = null;
                    }

                    // A null or empty ID skips equipping, but the fragment buttons are still
                    // refreshed below.
                    if( feEvent.m_fragLongId != string.Empty && feEvent.m_fragLongId != null )
                    {
                        Fragment newFrag = FragmentManager.Instance.GetFragment( feEvent.m_fragLongId );

                        // The fragment is equipped only if it is found and differs from the hero's
                        // current combat fragment, so re-picking the same one changes nothing.
                        if( newFrag != null && newFrag != m_user.HeroFragmentLoadout[ (int)m_currentHero ].combatFragment )
                            {
                                m_user.EquipFragmentToHero( newFrag, m_currentHero );
                            }
                        }
                    UpdateFragmentButtons();
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Returns the old hero models first, so a refresh never leaves two out at once. Without a
    /// current battle it stops there, leaving the army text and enemy preview from before.
    /// </summary>
    void UpdateScreen()
    {
        ReturnHeroes();

        if( m_user == null )
        {
            m_user = User.Instance;
        }

        if( m_user.m_currentBattle == null )
        {
            return;
        }

        // Grab the battle for use
        Battle battle = m_user.m_currentBattle;

        // Skin the hero
        m_playerHero = SetUpHero( m_currentHero, m_user.HeroToLevel( m_currentHero ), true );

        // Setup enemy hero
        if( battle.m_hero.m_class != UnitClass.None )
        {
            m_enemyHero = SetUpHero( battle.m_hero.m_class, battle.m_hero.m_level, false );
            // Enemy hero classes with a value of 7 or above are tinted black after SetUpHero has
            // set them to white.
            if( (int)battle.m_hero.m_class >= 7 )
            {
                m_enemyHero.GetComponent<Skeleton>().SetColour( Color.black );
            }
        }

        // Size the player army
        if( m_playerArmySizeText != null )
        {
            // The player figure is the army cap from UnitManager.
            int capacity = UnitManager.Instance.ArmyCap();
            m_playerArmySizeText.text = capacity.ToString();
        }

        // Size the enemy army
        if( m_enemyArmySizeText != null )
        {
            // Only the first round's enemy count is shown, and it is replaced by ??? when the
            // battle's m_isGate is set.
            int capacity = battle.m_rounds[ 0 ].m_enemyUnits;
            m_enemyArmySizeText.text = battle.m_isGate ? "???" : capacity.ToString();
        }

        // We're interested in the favourites
        DisplayFavourites();
    }

    void UpdateSpellButtons()
    {
        int count = m_playerSpellButtons.Length;
        for( int i = 0; i < count; ++i )
        {
            m_playerSpellButtons[ i ].UpdateSpell( m_currentHero );
        }
    }

    void UpdateFragmentButtons()
    {
        int count = m_playerFragments.Length;
        for( int i = 0; i < count; ++i )
        {
            m_playerFragments[ i ].UpdateFragment( m_currentHero );
        }
    }

    /// <summary>
    /// Builds the list fClasses of classes expected in the battle and shows it in the six enemy
    /// slots. Each class's positive probabilities are summed over all rounds. At the last round, a
    /// class with a non-zero sum joins the list; if the sum reaches that last round's
    /// m_favouriteUnitPercentageNeeded and beats the current favourite, the class takes index 0 and
    /// the old occupant moves to the end. Classes whose sum is zero are never listed.
    /// </summary>
    void DisplayFavourites()
    {
        Battle battle = m_user.m_currentBattle;

        // Find the most expected class
        int mostExpectedClass = -1;
        int numClasses = 0;
        float[] favourites = new float[ (int)UnitClass.HeroUnitClassCount ];
        UnitClass[] fClasses = new UnitClass[ (int)UnitClass.HeroUnitClassCount ];
        for( int i = 0; i < (int)UnitClass.HeroUnitClassCount; ++i )
        {
            fClasses[ i ] = UnitClass.None;
            favourites[ i ] = 0f;
        }

        for( int i = 0; i < (int)UnitClass.HeroUnitClassCount; ++i )
        {
            // Find the favourites of each class, from each round
            for( int j = 0; j < battle.m_rounds.Length; ++j )
            {
                Round round = battle.m_rounds[ j ];
                float probability = round.GetClass( (UnitClass)i ).m_probability;
                if( probability > 0f )
                {
                    favourites[ i ] += probability;
                }

                // Only perform these calcs once we're at the end round, having computed all chance possibilities
                if( favourites[ i ] > 0f && j == battle.m_rounds.Length - 1 )
                {
                    float totalProbability = favourites[ i ];
                    if( totalProbability >= round.m_favouriteUnitPercentageNeeded ) // Favourite unit should have a higher chance than the nearest one
                    {
                        // Example: class 1 sums to 0.3 and class 3 to 0.6, with 0.5 needed. Class
                        // 1 is appended at index 0. Class 3 qualifies as the first favourite,
                        // takes index 0 and pushes class 1 to index 1, so numClasses = 2.
                        if( mostExpectedClass == -1 )
                        {
                            mostExpectedClass = i;
                            if( numClasses > 0 )
                            {
                                UnitClass temp = fClasses[ 0 ];
                                fClasses[ 0 ] = (UnitClass)i;
                                fClasses[ numClasses++ ] = temp;
                            }
                            else
                            {
                                fClasses[ numClasses++ ] = (UnitClass)i;
                            }
                        }
                        else
                        {
                            float otherProb = favourites[ mostExpectedClass ];
                            // A tie keeps the earlier favourite, since the sum must be strictly
                            // greater to take index 0.
                            if( totalProbability > otherProb )
                            {
                                mostExpectedClass = i;
                                UnitClass temp = fClasses[ 0 ];
                                fClasses[ 0 ] = (UnitClass)i;
                                fClasses[ numClasses++ ] = temp;
                            }
                            else
                            {
                                fClasses[ numClasses++ ] = (UnitClass)i;
                            }
                        }
                    }
                    else
                    {
                        fClasses[ numClasses++ ] = (UnitClass)i;
                    }
                }
            }
        }

        // Update the displayed troll army!
        uiUnitHolder unitHolder = null;
        uiButtonTooltip tooltip = null;
        int currIndex = 0;
        // With a favourite, currIndex only advances from slot 2 on, so slots 0 to 2 all show
        // fClasses[0] and slots 3 to 5 show indices 1 to 3. Without one, each slot shows the next
        // class. In the example above, slots 0 to 2 show class 3, slot 3 shows class 1, and slots
        // 4 and 5 are hidden.
        for( int i = 0; i < 6; ++i )
        {
            // A hidden slot does not advance currIndex, so every slot after it is hidden as well.
            if( currIndex >= numClasses || fClasses[ currIndex ] == UnitClass.None )
            {
                m_enemyUI[ i ].SetActive( false );
            }
            else
            {
                m_enemyUI[ i ].SetActive( true );

                unitHolder = m_enemyUI[ i ].GetComponent<uiUnitHolder>();
                if( unitHolder != null )
                {
                    unitHolder.SetClass( fClasses[ currIndex ], false, false );
                }
                else
                {
                    TDebug.LogWarning( "Unable to get uiUnitHolder component for the EnemyUI. Won't display enemy units in battle correctly" );
                }

                tooltip = m_enemyUI[ i ].GetComponent<uiButtonTooltip>();
                if( tooltip != null )
                {
                    // The tooltip key is built from the class's enum name, so renaming a UnitClass
                    // member changes which localisation string is looked up.
                    tooltip.m_tooltipLocalisationCode = "tooltip_troll" + fClasses[ currIndex ].ToString();
                }
                else
                {
                    TDebug.LogWarning( "Unable to get uiButtonTooltip component for enemy UI. Tooltips won't work correctly on them!" );
                }

                // Progress onwards to other units if we can
                if( ( i >= 2 ) || ( mostExpectedClass == -1 ) )
                {
                    ++currIndex;
                }
            }
        }
    }

    /// <summary>
    /// Tints every SpriteRenderer returned by AllRenderers black.
    /// </summary>
    void BlackOutUnit( GameObject in_unit )
    {
        SpriteRenderer[] renderers = in_unit.transform.AllRenderers();
        int length = renderers.Length;
        for( int i = 0; i < length; ++i )
        {
            renderers[ i ].color = Color.black;
        }
    }

    /// <summary>
    /// The player and enemy UI arrays must be the same length, or an error is logged and nothing is
    /// returned. m_selectClassUI is indexed with the same i, so it needs at least that many
    /// entries.
    /// </summary>
    void ReturnUnits()
    {
        // copy both UI lists, they should both be the same size
        int length = m_playerUI.Length;
        int length2 = m_enemyUI.Length;

        uiUnitHolder unitHolder = null;

        if( length != length2 )
        {
            TDebug.LogError( "Number of enemy UI (" + length2 + ") does not match number of player UI (" + length + ") in prebattle" );
            return;
        }

        for( int i = 0; i < length; ++i )
        {
            unitHolder = m_playerUI[ i ].GetComponent<uiUnitHolder>();
            // Slots without a uiUnitHolder are skipped; the select-class holders are called
            // without that check.
            if( unitHolder )
            {
                unitHolder.ReturnUnit();
            }

            unitHolder = m_enemyUI[ i ].GetComponent<uiUnitHolder>();
            if( unitHolder )
            {
                unitHolder.ReturnUnit();
            }

            m_selectClassUI[ i ].ReturnUnit();
        }
    }

    /// <summary>
    /// Each model gets its saved scale back before going to the pool, and its field is cleared. The
    /// enemy model also has FlipUnit called again, pairing with the call made in SetUpHero.
    /// </summary>
    void ReturnHeroes()
    {
        if( m_playerHero != null )
        {
            m_playerHero.transform.localScale = c_playerLocalScale;
            m_poolManager.Return( m_playerHero );
            m_playerHero = null;
        }

        if( m_enemyHero != null )
        {
            m_enemyHero.transform.FlipUnit();
            m_enemyHero.transform.localScale = c_enemyLocalScale;
            m_poolManager.Return( m_enemyHero );
            m_enemyHero = null;
        }
    }

    /// <summary>
    /// Takes a model from the pool, saves its pool scale in the matching c_ field, parents it to
    /// the player or enemy anchor and sets the name text. If the pool gives no model, null is
    /// returned and nothing else is done.
    /// </summary>
    GameObject SetUpHero( UnitClass heroClass, int heroLevel, bool playerHero )
    {
        GameObject go = m_poolManager.GetModel( heroClass, true, true );

        if( go != null )
        {
            if( playerHero )
            {
                c_playerLocalScale = go.transform.localScale;
                go.transform.parent = m_playerAnchor;
                m_playerHeroNameText.text = heroClass.AsHeroNameString();
            }
            else
            {
                c_enemyLocalScale = go.transform.localScale;
                go.transform.parent = m_enemyAnchor;
                m_enemyHeroNameText.text = heroClass.AsTrollHeroNameString();
            }
            // Classes below HeroUnitClassCount are drawn at 3x, except Heavy at 2.4x; every class
            // at or past it is drawn at 0.8x.
            if( heroClass < UnitClass.HeroUnitClassCount )
            {
                go.transform.localScale = heroClass == UnitClass.Heavy ? new Vector3( 2.4f, 2.4f, 2.4f ) : new Vector3( 3f, 3f, 3f );
            }
            else
            {
                go.transform.localScale = new Vector3( 0.8f, 0.8f, 0.8f );
            }
            // BossSpikyBeast is offset 1.5 units on x; every other model is brought 1 unit forward
            // on z.
            go.transform.localPosition = heroClass == UnitClass.BossSpikyBeast ? new Vector3( 1.5f, 0f, 0f ) : new Vector3( 0f, 0f, -1f );

            // A new Stats with only control, level and class set is passed to SetupVisuals. The
            // colour is then reset to white, which clears the black tint UpdateScreen can give an
            // enemy model before it returns to the pool.
            Stats stats = new Stats();
            stats.m_control = (playerHero ? UnitControl.Player : UnitControl.Enemy);
            stats.m_level = heroLevel;
            stats.m_class = heroClass;

            go.GetComponent<Skeleton>().SetupVisuals( stats, go.transform, GameManager.SORTING_LAYER_ID_DEFAULT, true, false );
            go.GetComponent<Skeleton>().SetColour(Color.white);
            
            if( playerHero == false )
            {
                go.transform.FlipUnit();
            }
        }

        return go;
    }

    void BattleClicked()
    {
        // The save flag from a spell slot purchase is handed to the user on every Battle click,
        // whichever branch follows.
        if( saveData )
        {
            m_user.m_canSave = true;
            saveData = false;
        }
        
        // Do we need to equip a fragment tutorial?
        if( TutorialManager.Instance && TutorialManager.Instance.equipFrag != TutorialManager.FragEquiped.none )
        {
            TutorialManager.Instance.QueueInteraction( TutorialManager.Tutorial.Tutorial_07 );
        }
        // Do we need to equip a spell tutorial?
        else if( TutorialManager.Instance && TutorialManager.Instance.spellUnlock )
        {
            TutorialManager.Instance.QueueInteraction( TutorialManager.Tutorial.Tutorial_10 );
        }
        // Do we need to show the warcry tutorial?
        else if( TutorialManager.Instance && m_user.m_greenUnitLevel > 0 && TutorialManager.GetTutorialFlag( TutorialManager.Tutorial.Tutorial_02 ) == 0 )
        {
            TutorialManager.Instance.QueueInteraction( TutorialManager.Tutorial.Tutorial_02 );
        }
        // No we just need to go to battle
        else
        {
            EventGameState newEvent = new EventGameState( EventGameState.eGameState.GameBattle, 0, 0 );
            m_eventManager.AddEvent( newEvent.AsEvent );
        }
    }

    void CancelClicked()
    {
        // Posts the same UnitSelectHide(None) that Back sends when unit select is open.
        EventUnitSelectHide usEvent = new EventUnitSelectHide( UnitClass.None ); // None == back button
        m_eventManager.AddEvent( usEvent.AsEvent );
    }

    void SpellBtnClicked( tk2dUIItem btn )
    {
        uiSpellButton spellBtn = btn.GetComponent<uiSpellButton>();
        // A slot index at or past the hero's unlocked count is a locked slot. With enough
        // medallions it is bought, after a confirmation popup when confirmations are enabled;
        // otherwise the medallion shop is opened. An unlocked slot opens the spell equip popup for
        // that slot.
        if( spellBtn.m_spellIndex >= m_user.GetNumSpellSlotsForHero( m_currentHero ) )
        {
            // purchase the medallion slot if we can afford it, otherwise show medallion shop
            int cost = m_user.GetUnlockSpellSlotCost( m_currentHero );
            if( m_user.Medallions >= cost )
            {
                if( m_user.PlayerPrefsPurchaseConfirmationsEnabled )
                {
                    Vector3 offset = new Vector3( 0f, 0f, -10f );
                    LocalisationManager locM = LocalisationManager.Instance;
                    string localisedText = string.Format( locM.GetString( "ui_confirm_spell_slot" ), m_currentHero.AsHeroNameString() );
                    m_gameManager.PurchasePopup( cost, localisedText, PurchaseSpellSlot, offset );
                }
                else
                {
                    PurchaseSpellSlot();
                }
            }
            else
            {
                EventCashShop newEvent = new EventCashShop( ScreenShop.ShopType.Medallions, uiEventAction.Opened );
                m_eventManager.AddEvent( newEvent.AsEvent );
            }
        }
        else
        {
            // An already open popup is reused rather than taking a second one from the pool.
            if( m_equipPopup == null )
            {
                m_equipPopup = m_poolManager.Get( "Popup_SpellEquipMenu" );
            }

            if( m_equipPopup != null )
            {
                // The slot is recorded only when a popup exists; the Accepted handler in
                // UpdateEvents then fills or swaps that slot.
                m_spellSlotIndex = spellBtn.m_spellIndex;

                m_equipPopup.GetComponent<uiPopupSpellEquip>().enabled = true;
                m_equipPopup.GetComponent<uiPopupSpellEquip>().InitialiseContent( m_currentHero, m_spellSlotIndex, true, true, true, true );
                m_equipPopup.transform.parent = m_gameManager.Anchor( tk2dBaseSprite.Anchor.MiddleCenter );
                m_equipPopup.transform.localPosition = new Vector3( 0f, -1f, -5f );
            }

            // The Opened event is posted even if the pool returned no popup.
            EventSpellEquipPopup openEvent = new EventSpellEquipPopup( uiEventAction.Opened, m_spellSlotIndex );
            m_eventManager.AddEvent( openEvent.AsEvent );
        }
    }

    /// <summary>
    /// Follows SpellBtnClicked for fragments, passing the button's fragment type to the popup;
    /// there is no locked-slot case.
    /// </summary>
    void FragmentBtnClicked( tk2dUIItem btn )
    {
        uiFragmentButton fragBtn = btn.GetComponent<uiFragmentButton>();

        if( m_equipPopup == null )
        {
            m_equipPopup = m_poolManager.Get( "Popup_FragmentEquipMenu" );
        }

        if( m_equipPopup != null )
        {
            m_equipPopup.GetComponent<uiPopupFragmentEquip>().enabled = true;
            m_equipPopup.GetComponent<uiPopupFragmentEquip>().InitialiseContent( m_currentHero, fragBtn.m_fragmentType, true, false, true, true );
            m_equipPopup.transform.parent = m_gameManager.Anchor( tk2dBaseSprite.Anchor.MiddleCenter );
            m_equipPopup.transform.localPosition = new Vector3( 0f, -1f, -5f );
        }

        EventFragmentEquipPopup newEvent = new EventFragmentEquipPopup( string.Empty, uiEventAction.Opened );
        m_eventManager.AddEvent( newEvent.AsEvent );
    }

    /// <summary>
    /// Called directly from SpellBtnClicked or as the confirmation popup's callback.
    /// </summary>
    void PurchaseSpellSlot()
    {
        int cost = m_user.GetUnlockSpellSlotCost( m_currentHero );
        if( m_user.Medallions < cost )
        {
            TDebug.LogError( "How are we trying to purchase something we don't have enough medallions for?!" );
        }

        // The locator uses the slot count from before the unlock: e.g. a Golem hero with 1 slot
        // gives GolemHero:SpellSlot:2, and any other count gives slot 3.
        string purchaseLocator = m_currentHero.ToString() + "Hero:";
        purchaseLocator += "SpellSlot:";
        purchaseLocator += ( ( m_user.GetNumSpellSlotsForHero( m_currentHero ) == 1 ) ? "2" : "3" );
        // Medallions are spent by posting EventMedallionSpend; this method does not change
        // m_user.Medallions itself.
        EventMedallionSpend newEvent = new EventMedallionSpend( cost, purchaseLocator );
        m_eventManager.AddEvent( newEvent.AsEvent );

        AudioManager.PlayArmyCheers( 0.4f );
        m_user.UnlockHeroSpellSlot( m_currentHero );

        UpdateSpellButtons();
        // Marks the purchase for saving on the next Battle click.
        saveData = true;
    }
}

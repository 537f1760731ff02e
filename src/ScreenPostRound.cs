/*
 * Collects the gold, fragment gold and medallions earned in a battle from queued events, then
 * shows either an animated progression bar or a results panel when the war phase ends. Each frame
 * UpdateEvents drains this screen's event queues. It adds up the totals, tracks m_ToWEnabled (set
 * by RoundAssert, cleared by RoundDisable) and turns GameState events into ChangeState calls.
 * ChangeState runs the exit step of the current State and then the entry step of the new one;
 * entering None or Disabled calls ResetScreen, which clears the totals for the next battle. The
 * Next button skips the bar and, once SkipAll reports it is done, posts WarEnd.
 */
using UnityEngine;

/// <summary>
/// Runs the wrapping up of the battle that has accumulated over the combat of the previous rounds.
/// It controls the battle progression bar as well as any report given about the battle.
/// </summary>
public class ScreenPostRound : GameScreen
{

    /// <summary>
    /// Screen states driven by ChangeState. Entering Enable passes straight on into
    /// BattleProgression, so m_curState never stays at Enable.
    /// </summary>
    enum State
    {
        None = 0,

        /// <summary>
        /// Entered when the Next button's SkipAll succeeds; entering it posts WarEnd and resets the
        /// screen.
        /// </summary>
        Disabled,

        // The black overlay has been placed that declares the Player's castle
        Enable,

        // The battle progression bar is animating
        BattleProgression,

        // The battle results have been put up
        BattleResults
    }

    // Serialised variables
    public GameObject m_goBattleProgression = null;
    public GameObject m_goBattleResults = null;
    public uiButton m_nextButton = null;

    // Non-serialised variables
    bool m_ToWEnabled = false;
    /// <summary>
    /// Set when a BattleResult arrives while m_ToWEnabled is on; the next BattleProgressionHide
    /// then moves to BattleResults, whose entry step clears it.
    /// </summary>
    bool m_displayResults = false;
    int m_accumulatedMedallion = 0;
    int m_accumulatedGold = 0;
    /// <summary>
    /// Gold from fragments, kept apart from m_accumulatedGold and passed separately to the results.
    /// </summary>
    int m_accumulatedFragmentGold = 0;
    /// <summary>
    /// Flat amount added to the gold shown in the results. It is zeroed when a player-controlled
    /// hero dies and set back to 5 by ResetScreen.
    /// </summary>
    int m_heroGold = 5;
    eResult m_battleResult = eResult.None;
    BattleProgressionManager m_battleProgressManager = null;
    BattleResultManager m_battleResultManager = null;
    State m_curState = State.None;

    // awake function
    protected override void Awake()
    {
        base.Awake();

        // Both managers are read from their serialised objects here, so those fields must be
        // assigned before Awake runs.
        m_battleProgressManager = m_goBattleProgression.GetComponent<BattleProgressionManager>( );
        m_battleResultManager = m_goBattleResults.GetComponent<BattleResultManager>();
        m_nextButton.GetComponent<tk2dUIItem>().OnClick += this.NextClicked;

        // The bar and the Next button stay hidden until a WarPost with m_ToWEnabled on takes the
        // screen through Enable.
        m_goBattleProgression.SetActive( false );
        m_nextButton.Hide();
    }

    // start function
    protected override void Start()
    {
        // This intentionally left blank
    }

    // update function
    void Update()
    {
        UpdateEvents();
    }

    // ondestroy function
    void OnDestroy()
    {
        // The results object is destroyed along with this screen; the null check skips it when it
        // is unassigned or already destroyed.
        if( m_goBattleResults != null )
        {
            Destroy( m_goBattleResults );
        }
    }


    /// <summary>
    /// Drains each event type this screen listens to, keyed by GetInstanceID, in a fixed order:
    /// deaths and earnings first, then results, then GameState, and RoundAssert/RoundDisable last.
    /// m_ToWEnabled is read before RoundAssert and RoundDisable are drained, so a mode change only
    /// affects result and GameState events handled on a later call.
    /// </summary>
    void UpdateEvents()
    {
        while( m_eventManager.HasEvent( Briteto.eEvent.HeroDied, GetInstanceID() ) )
        {
            Briteto.EventHeroDied hEvent = (Briteto.EventHeroDied)m_eventManager.NextEvent( Briteto.eEvent.HeroDied, GetInstanceID() );
            // Only the player's own hero forfeits the flat hero gold; enemy hero deaths leave it
            // unchanged.
            if( hEvent.m_controller == UnitControl.Player )
            {
                m_heroGold = 0;
            }
        }

        while( m_eventManager.HasEvent( Briteto.eEvent.GoldAccum, GetInstanceID() ) )
        {
            Briteto.EventGoldAccum gEvent = (Briteto.EventGoldAccum)m_eventManager.NextEvent( Briteto.eEvent.GoldAccum, GetInstanceID() );
            if( gEvent.m_fromFragment )
            {
                m_accumulatedFragmentGold += gEvent.m_gold;
            }
            else
            {
                m_accumulatedGold += gEvent.m_gold;
            }
        }

        while( m_eventManager.HasEvent( Briteto.eEvent.MedallionAccum, GetInstanceID() ) )
        {
            Briteto.EventMedallionAccum mEvent = (Briteto.EventMedallionAccum)m_eventManager.NextEvent( Briteto.eEvent.MedallionAccum, GetInstanceID() );
            m_accumulatedMedallion += mEvent.m_medallion;
        }

        if( !m_ToWEnabled )
        {
            // With the mode off, each RoundResult is re-posted as a BattleResult event carrying
            // the same result; this branch does not drain BattleResult itself.
            while( m_eventManager.HasEvent( Briteto.eEvent.RoundResult, GetInstanceID() ) )
            {
                Briteto.EventRoundResult brEvent = (Briteto.EventRoundResult)m_eventManager.NextEvent( Briteto.eEvent.RoundResult, GetInstanceID() );
                m_battleResult = brEvent.m_result;

                // If we're not enabled and get a roundresult, convert it to a battle result
                Briteto.EventBattleResult newResult = new Briteto.EventBattleResult( m_battleResult );
                m_eventManager.AddEvent( newResult.AsEvent );
            }
        }
        else
        {
            // With the mode on, a BattleResult only flags the results panel; the panel is shown
            // later, when the progression bar hides.
            while( m_eventManager.HasEvent( Briteto.eEvent.BattleResult, GetInstanceID() ) )
            {
                Briteto.EventBattleResult brEvent = (Briteto.EventBattleResult)m_eventManager.NextEvent( Briteto.eEvent.BattleResult, GetInstanceID() );
                m_battleResult = brEvent.m_result;

                m_displayResults = true;
            }
        }

        while( m_eventManager.HasEvent( Briteto.eEvent.GameState, GetInstanceID() ) )
        {
            Briteto.EventGameState gsEvent = (Briteto.EventGameState)m_eventManager.NextEvent( Briteto.eEvent.GameState, GetInstanceID() );
            switch( gsEvent.m_state )
            {
                // WarPost opens the progression bar when the mode is on; otherwise it goes
                // straight to the results panel.
                case Briteto.EventGameState.eGameState.WarPost:
                    if( m_ToWEnabled )
                    {
                        ChangeState( State.Enable );
                    }
                    else
                    {
                        ChangeState( State.BattleResults );
                    }
                    break;

                // Without a pending BattleResult nothing changes here, and the screen keeps its
                // current state.
                case Briteto.EventGameState.eGameState.BattleProgressionHide:
                    {
                        if( m_displayResults )
                        {
                            ChangeState( State.BattleResults );
                            m_nextButton.Hide();

                        }
                        else
                        {
                            // Standard battle end. Single battle but not a win/lose.
                        }
                    }
                    break;

                // BattleEnd resets the screen through the None entry step.
                case Briteto.EventGameState.eGameState.BattleEnd:
                    ChangeState( State.None );
                    break;
            }

        }

        while ( m_eventManager.HasEvent( Briteto.eEvent.RoundAssert, GetInstanceID() ) )
        {
            Briteto.EventRoundAssert raEvent = (Briteto.EventRoundAssert)m_eventManager.NextEvent( Briteto.eEvent.RoundAssert, GetInstanceID() );
            // SetBase receives the asserted round, and the mode stays on until a RoundDisable
            // arrives.
            m_battleProgressManager.SetBase( raEvent.m_round );
            m_ToWEnabled = true;
        }
        // RoundDisable is drained after RoundAssert, so if both arrive in the same frame the mode
        // ends up off.
        while ( m_eventManager.HasEvent( Briteto.eEvent.RoundDisable, GetInstanceID() ) )
        {
            m_eventManager.NextEvent( Briteto.eEvent.RoundDisable, GetInstanceID() );
            m_ToWEnabled = false;
        }
    }

    void NextClicked()
    {
        // The screen only finishes when SkipAll returns true; while it returns false the screen
        // keeps its current state.
        if( m_battleProgressManager.SkipAll() )
        {
            ChangeState( State.Disabled );
        }
    }

    /// <summary>
    /// Runs the exit step for m_curState, then stores newState and runs its entry step. Entering
    /// the state the screen is already in repeats both steps.
    /// </summary>
    void ChangeState( State newState )
    {
        // Exit the current state
        switch( m_curState )
        {
            case State.None:
                break;
            case State.Enable:
                break;
            case State.BattleProgression:
                {
                    // Take down the battle bar
                    m_goBattleProgression.SetActive( false );
                }
                break;
            case State.BattleResults:
                {
                    m_battleResultManager.SetContent( false );
                }
                break;
            case State.Disabled:
                break;
        }

        m_curState = newState;
        switch( m_curState )
        {
            case State.None:
                ResetScreen();
                break;
            case State.Enable:
                // Enable shows and enables Next, then recurses into BattleProgression. The
                // recursive call's exit step for Enable does nothing, so only the bar is switched
                // on.
                m_nextButton.Show();
                m_nextButton.Enable();
                ChangeState( State.BattleProgression );
                break;
            case State.BattleProgression:
                m_goBattleProgression.SetActive( true );
                break;
            case State.BattleResults:
                {
                    // Gold shown is the flat hero gold plus the non-fragment gold, e.g. 5 + 12 =
                    // 17 while the player hero lived, or 0 + 12 = 12 after it died. The totals are
                    // not cleared here but by ResetScreen.
                    m_battleResultManager.SetResults( m_heroGold + m_accumulatedGold, m_accumulatedFragmentGold, m_accumulatedMedallion );
                    m_battleResultManager.SetContent( true );
                    m_displayResults = false;
                    m_battleResult = eResult.None;
                }
                break;
            case State.Disabled:
                {
                    // WarEnd is queued before ResetScreen clears the totals and hides the screen.
                    Briteto.EventGameState warEndEvent = new Briteto.EventGameState( Briteto.EventGameState.eGameState.WarEnd, 0, 0 );
                    m_eventManager.AddEvent( warEndEvent.AsEvent );

                    ResetScreen();
                }
                break;
        }
    }

    void UpdatState()
    {
        switch( m_curState )
        {
            case State.None:
                break;
            case State.Enable:
                break;
            case State.BattleProgression:
                break;
            case State.BattleResults:
                break;
            case State.Disabled:
                break;
        }
    }

    /// <summary>
    /// Hides the button, bar and results and puts every total back to its starting value.
    /// m_ToWEnabled, m_displayResults and m_curState are left as they are.
    /// </summary>
    void ResetScreen()
    {
        m_nextButton.Hide();
        m_goBattleProgression.SetActive( false );
        m_battleResultManager.SetContent(false);
        m_accumulatedGold = 0;
        m_heroGold = 5;
        m_accumulatedFragmentGold = 0;
        m_accumulatedMedallion = 0;
    }
}

/*
 * Battle inspect panel that reacts to events polled each frame. An InspectBattle Opened event
 * fills the panel from a Battle, lists its game modes, lifts its map node forward and, for gates,
 * picks the usable allied heroes; Closed and Accepted undo this. Start, Back, fade and Revive
 * clicks only post events, so their effect on the panel happens when those events come back
 * through UpdateEvents. ReviveHero, HeroSelect, CashShop and ClosePopups events toggle buttons or
 * close the panel, and UpdateVisuals recomputes Start, Unlock and Revive from the selected hero,
 * the player's stars and the gate's unlock flag.
 */
using UnityEngine;
using Briteto;

public class uiBattleInspect : MonoBehaviour 
{
	public uiButton m_start = null; // start button
	public uiButton m_back = null; // back button
	public uiButton m_unlock = null; // unlock button
	public uiButton m_fadeBtn = null; // button to fade screen out
	public uiButton m_revive = null; // revive button, shown while the selected hero is down

	public DropShadowText m_title = null; // title
	public DropShadowText m_heroTitle = null; // text to say what the buttons represent
	public string m_heroTitleText = "Secondary Heroes "; 
	public DropShadowText m_starText = null; // text to display how many stars are required for battle

	public BattleInspectGameModeHolder m_gameModeHolder = null;
	public GameObject m_heroBtnsParent = null; // parent object to hero icons
	public GameObject m_starsParent = null; // parent object to star stuff
	public GameObject m_objectivesParent = null; // parent object to the objecitves stuff
	public uiHeroButton[] m_heroButtons = null; // the clickable hero icons
	public UIObjective[] m_objectives = null; // obvious

	public GameObject m_content = null; // content object
	public Animator m_animator = null; // animator component ;.;

	private User m_user = null; // player data

	/// <summary>
	/// Set only by an InspectBattle Opened event and cleared on Closed or Accepted; most handlers
	/// skip their work while it is null.
	/// </summary>
	[HideInInspector] public Battle m_battleInfo = null; // the battle info that's being displayed

	/// <summary>
	/// The map node lifted forward while the panel is open, and its position from before the lift,
	/// so its z can be restored.
	/// </summary>
	private GameObject m_activeMapNode = null;
	private Vector3 m_mapNodeOriginalPos = Vector3.zero;

	private EventManager m_eventManager = null; // event manager instance

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy, so other code either reaches the live panel or
	/// sees null.
	/// </summary>
	public static uiBattleInspect Instance { get; private set; }

// privates

	private void Awake()
	{
		m_eventManager = EventManager.Instance;
		m_user = User.Instance;
		
		Instance = this;
	}

	private void Start()
	{
		m_start.Button.OnClick += StartClicked;
		m_back.Button.OnClick += BackClicked;
		m_fadeBtn.Button.OnClick += BackClicked;
		m_unlock.Button.OnClick += UnlockClicked;
		m_revive.Button.OnClick += ReviveClicked;

		// The panel stays hidden until an Opened event arrives.
		m_content.SetActive(false);
	}
	
	private void Update()
	{
		UpdateEvents();
	}
	
	private void OnDestroy()
	{
		Instance = null;
	}
	
	private void UpdateEvents()
	{
		// Each loop reads every queued event of one type for this instance id before the next type
		// is read, so the order of the loops is the order in which event types are handled within
		// a frame.
		while( m_eventManager.HasEvent( eEvent.ClosePopups, GetInstanceID() ))
		{
			m_eventManager.NextEvent( eEvent.ClosePopups, GetInstanceID() );
		
			if( m_content.activeSelf )
			{
				// Closing is itself an event: BackClicked posts InspectBattle Closed, which the
				// InspectBattle loop handles.
				BackClicked();
			}
		}

		while( m_eventManager.HasEvent( eEvent.ReviveFriend, GetInstanceID() ))
		{
			EventReviveFriend _event = (EventReviveFriend) m_eventManager.NextEvent( eEvent.ReviveFriend, GetInstanceID() );
		
			// Opening a friend revive while this panel is showing closes the panel.
			if( _event.m_action == uiEventAction.Opened &&  m_content.activeSelf )
			{
				BackClicked();
			}
		}
		
		while( m_eventManager.HasEvent( eEvent.InspectBattle, GetInstanceID() ))
		{
			EventInspectBattle _event = (EventInspectBattle) m_eventManager.NextEvent( eEvent.InspectBattle, GetInstanceID() );
			
			switch( _event.m_action )
			{
			case uiEventAction.Opened:

                // The battle must be stored before UpdateVisuals and UpdateGameModeDisplay run,
                // because both return early when it is null.
                m_battleInfo = _event.m_inspected;

				UpdateVisuals();
				UpdateGameModeDisplay();

				m_content.SetActive(true );

				if( m_animator )
				{
					// Restarts the open animation on layer 0 from time 0.
					m_animator.Play("ScreenBattleInspect", 0, 0.0f );
				}

                // Allies are cleared on every open. For a gate, each hero class with an index
                // below HeroUnitClassCount is added if it has a level above 0 and no remaining
                // down time; a hero with down time 12.5, for example, is skipped.
                m_user.ResetAlliedHeroes();
                if (m_battleInfo.m_isGate)
                {
                    int length = (int)UnitClass.HeroUnitClassCount;
                    UnitClass heroClass = UnitClass.None;
                    for (int i = 0; i < length; i++)
                    {
                        heroClass = (UnitClass)i;
                        if (m_user.HeroToLevel(heroClass) > 0 && m_user.HeroDownTime(heroClass) <= 0.0f)
                        {
                            m_user.AddAlliedHero(heroClass);
                        }
                    }
                }
		
				if( _event.m_mapNode )
				{
					m_activeMapNode = _event.m_mapNode;
					m_mapNodeOriginalPos = m_activeMapNode.transform.position;
					// Brings the node forward to z -7 while keeping its x and y.
					m_activeMapNode.transform.position = new Vector3( m_mapNodeOriginalPos.x, m_mapNodeOriginalPos.y, -7.0f );
				}

				break;
				
			case uiEventAction.Closed:

				// Closing clears the battle, the listed game modes and the allied heroes. The node
				// gets back its original z but keeps its current x and y.
				m_content.SetActive(false);
				m_battleInfo = null;

				if( m_gameModeHolder != null )
				{
					m_gameModeHolder.ClearGameModes();
				}

                m_user.ResetAlliedHeroes();
		
				if( m_activeMapNode )
				{
					Vector3 _newNodePosition = m_activeMapNode.transform.position;
					
					m_activeMapNode.transform.position = new Vector3( _newNodePosition.x, _newNodePosition.y, m_mapNodeOriginalPos.z );
					m_activeMapNode = null;
					
					m_mapNodeOriginalPos = Vector3.zero;
				}
				
				break;
				
			case uiEventAction.Accepted:

				// Accepting undoes the node lift and the game modes as Closed does, but it does
				// not call ResetAlliedHeroes, so the allies chosen on open stay set.
				if( m_activeMapNode )
				{ 
					Vector3 _newNodePosition = m_activeMapNode.transform.position;
					
					m_activeMapNode.transform.position = new Vector3( _newNodePosition.x, _newNodePosition.y, m_mapNodeOriginalPos.z );
					m_activeMapNode = null;

					m_mapNodeOriginalPos = Vector3.zero;
				}
				
                if( m_gameModeHolder != null )
                {
                    m_gameModeHolder.ClearGameModes();
                }

				m_content.SetActive(false);
                m_battleInfo = null;

				break;
			}
		}

		while( m_eventManager.HasEvent( eEvent.ReviveHero, GetInstanceID() ))
		{
			EventReviveHero _event = (EventReviveHero) m_eventManager.NextEvent( eEvent.ReviveHero, GetInstanceID() );
		
			switch( _event.m_action )
			{
			case uiEventAction.Opened:
			
				// While the revive popup is open, nothing here can start or close the battle;
				// Closed, Requested and Revived give back Back, fade and a gate's usable heroes, and
				// UpdateVisuals decides Start.
				m_start.Disable();
				m_back.Disable();
				m_fadeBtn.Disable();
				m_revive.Disable();

                // Hero buttons are only touched for gate battles.
                if (m_battleInfo != null && m_battleInfo.m_isGate == true)
                {
                    for (int i = 0; i < m_heroButtons.Length; i++)
                    {
                        m_heroButtons[i].Disable();
                    }
                }

				break;

			case uiEventAction.Closed:
			case uiEventAction.Requested:
			case uiEventAction.Revived:

				m_back.Enable();
				m_fadeBtn.Enable();

                if (m_battleInfo != null && m_battleInfo.m_isGate == true)
                {
                    for (int i = 0; i < m_heroButtons.Length; i++)
                    {
                        // Only heroes that have a level and are not down are re-enabled; the rest
                        // stay disabled.
                        if (m_user.HeroToLevel(m_heroButtons[i].m_class) > 0 && m_user.HeroDownTime(m_heroButtons[i].m_class) <= 0.0f)
                        {
                            m_heroButtons[i].Enable();
                        }
                    }
                }

				UpdateVisuals();

				break;

			default:

				break;
			}
		}

        while (m_eventManager.HasEvent(eEvent.CashShop, GetInstanceID()))
        {
            EventCashShop _event = (EventCashShop)m_eventManager.NextEvent(eEvent.CashShop, GetInstanceID());

            if (_event.m_action == uiEventAction.Opened && m_battleInfo != null)
            {
                // Opening the cash shop while a battle is shown posts a Closed event for it,
                // rather than hiding the panel directly.
                m_eventManager.AddEvent(new EventInspectBattle(m_battleInfo, uiEventAction.Closed, null).AsEvent);
            }
        }

		while( m_eventManager.HasEvent( eEvent.HeroSelect, GetInstanceID() ))
		{
			EventHeroSelect _event = (EventHeroSelect) m_eventManager.NextEvent( eEvent.HeroSelect, GetInstanceID() );

			// With no battle shown, this returns from UpdateEvents, so any further HeroSelect
			// events are not read in this call.
			if( m_battleInfo == null ) return;
			
            // Only a non-ally selection updates the revive button and Start; an ally selection
            // changes nothing here.
            if (_event.m_allyHero == false)
            {
                UpdateReviveButton(_event.m_class);
            }

            if (_event.m_allyHero == true)
            {
                // ally clicked it shouldnt do shit here...
            }
			else if( _event.m_class == UnitClass.None || _event.m_class == UnitClass.None || m_user.HeroDownTime(_event.m_class) > 0.0f ) // class isn't valid
			{
				m_start.DisableGreyOut();
			}
            else if (m_battleInfo.m_isGate == false || (m_battleInfo.m_isGate == true && m_user.m_stars >= m_battleInfo.m_requiredStars && m_battleInfo.m_gateUnlocked))
			{
				m_start.Enable();
			}
		}
	}

	/// <summary>
	/// The revive button shows while the hero is knocked out, with the medallions reviving it costs.
	/// </summary>
	private void UpdateReviveButton( UnitClass in_hero )
	{
		// A hero with down time 30, for example, gives down = true, so the button shows with that
		// hero's revive cost; down time 0 hides the button.
		bool down = in_hero != UnitClass.None && m_user.HeroDownTime( in_hero ) > 0.0f;
		m_revive.gameObject.SetActive( down );
		if( down )
		{
			m_revive.Enable();
			m_revive.m_btnText.text = m_user.HeroReviveCost( in_hero ).ToString( "#,##0" );
		}
	}
	
	private void UpdateGameModeDisplay()
	{
		// Modes are only added here, while Closed and Accepted clear the holder.
		if( m_battleInfo == null ) return;
		
		if( m_gameModeHolder == null )
		{
			TDebug.LogWarning( "No game mode holder set!" );
			return;
		}

		// Time and Move exclude each other, so exactly one of the two is added.
		if( m_battleInfo.m_useTime == true )
		{
			m_gameModeHolder.AddGameMode(GameModifiers.Time);
		}
		else
		{
			m_gameModeHolder.AddGameMode(GameModifiers.Move);
		}

		if( m_battleInfo.m_directionChanger == true )
		{
			m_gameModeHolder.AddGameMode(GameModifiers.DirectionChanger);
		}

		if( m_battleInfo.m_useHoles == true )
		{
			m_gameModeHolder.AddGameMode(GameModifiers.Holes);
		}

		// Goo, Bomb, Ice and Rock are read from the first round only, so m_rounds needs at least
		// one entry; each is listed when its value is above 0.
		if( m_battleInfo.m_rounds[0].m_pGoo > 0.0f )
		{
			m_gameModeHolder.AddGameMode(GameModifiers.Goo);
		}
		
		if( m_battleInfo.m_rounds[0].m_pBomb > 0.0f )
		{
			m_gameModeHolder.AddGameMode(GameModifiers.Bomb);
		}
		
		if( m_battleInfo.m_rounds[0].m_pFreeze > 0.0f )
		{
			m_gameModeHolder.AddGameMode(GameModifiers.Ice);
		}
		
		if( m_battleInfo.m_rounds[0].m_pRock > 0.0f )
		{
			m_gameModeHolder.AddGameMode(GameModifiers.Rock);
		}
	}
	
	private void UpdateVisuals()
	{
		if( m_battleInfo == null ) return;
		
		// The revive button follows the user's currently selected hero.
		UpdateReviveButton( m_user.m_selectedHero );

		// The title key is built from the battle id, e.g. id 12 looks up node_title_12.
		m_title.text = LocalisationManager.Instance.GetString( "node_title_" + m_battleInfo.m_id.ToString() );
		
		if( m_battleInfo.m_isGate == true )
		{
			m_objectivesParent.SetActive(false);
			m_starsParent.SetActive(true);

			m_starText.text = m_battleInfo.m_requiredStars.ToString();

			// For a gate, Start needs enough stars, a selected hero that is not down and an
			// unlocked gate. Failing any of these greys Start and shows Unlock, and Unlock itself
			// is greyed only when stars fall short, e.g. 8 stars against 10 required.
			if( m_user.m_stars < m_battleInfo.m_requiredStars || m_user.m_selectedHero == UnitClass.None || m_user.m_selectedHero == UnitClass.None || m_user.HeroDownTime(m_user.m_selectedHero) > 0.0f || m_battleInfo.m_gateUnlocked == false )
			{
				m_start.DisableGreyOut();
				m_unlock.gameObject.SetActive( true );

                if (m_user.m_stars < m_battleInfo.m_requiredStars)
                {
                    m_unlock.DisableGreyOut();
                }
                else
                {
                    m_unlock.Enable();
                }
			}
			else
			{
				m_unlock.gameObject.SetActive( false );
				m_start.Enable();
			}
		}
		else
		{
            m_unlock.gameObject.SetActive(false);
			m_objectivesParent.SetActive(true);
			m_starsParent.SetActive(false);

			// A non-gate battle needs only a selected hero that is not down.
			if( m_user.m_selectedHero == UnitClass.None || m_user.m_selectedHero == UnitClass.None || m_user.HeroDownTime(m_user.m_selectedHero) > 0.0f )
			{
				m_start.DisableGreyOut();
			}
			else
			{
				m_start.Enable();
			}

			// Widgets in m_objectives are indexed by the battle's objective index, so the panel
			// needs at least as many widgets as the battle has objectives.
			for( int i = 0; i < m_battleInfo.m_objectives.Length; i++ )
			{
				Objective _objective = m_battleInfo.m_objectives[i];

				m_objectives[i].m_icon.SetSprite( _objective.GetIcon() );

				// A completed objective lights up yellow with the _Bri material value 0.75; an
				// incomplete one is half-transparent black with 0.
				if( _objective.m_complete == true )
				{
					m_objectives[i].m_star.color = Color.white;
					m_objectives[i].m_text.color = Color.yellow;
					m_objectives[i].m_icon.GetComponent<Renderer>().material.SetFloat( "_Bri", 0.75f );
					m_objectives[i].m_icon.color = Color.yellow;
				}
				else
				{
					m_objectives[i].m_star.color = new Color( 0, 0, 0, 0.5f );

					m_objectives[i].m_text.color = Color.white;
					m_objectives[i].m_icon.GetComponent<Renderer>().material.SetFloat( "_Bri", 0.0f );
					m_objectives[i].m_icon.color = new Color( 0, 0, 0, 0.5f );
				}

				if( m_user == null ) m_user = User.Instance;

				m_objectives[i].m_text.text = _objective.GetString( m_battleInfo.m_id, i );
			}
		}
	}

	private void Disable()
	{

	}
	
	private void Enable()
	{

	}
	
	private void StartClicked()
	{
        // During the hero-swap tutorial, Start queues a tutorial step instead of accepting the
        // battle.
        if ( TutorialManager.Instance != null && TutorialManager.Instance.swapHero == true)
        {
            TutorialManager.Instance.QueueInteraction(TutorialManager.Tutorial.Tutorial_09);
        }
        else
        {
            // UpdateEvents also handles Accepted, which hides the panel and drops m_battleInfo.
            EventInspectBattle _event = new EventInspectBattle(m_battleInfo, uiEventAction.Accepted, null);
            m_eventManager.AddEvent(_event.AsEvent);
        }
	}
	
	private void BackClicked()
	{
		EventInspectBattle _event = new EventInspectBattle( m_battleInfo, uiEventAction.Closed, null );
		m_eventManager.AddEvent( _event.AsEvent );
	}
	
	private void UnlockClicked()
	{
        // Unlocking needs the required stars; with fewer, the click does nothing.
        if( m_user.m_stars >= m_battleInfo.m_requiredStars )
        {
            m_unlock.gameObject.SetActive( false );
            // Start is enabled only when a hero is selected and that hero is not down.
            if( m_user.m_selectedHero != UnitClass.None && m_user.HeroDownTime(m_user.m_selectedHero) <= 0.0f )
            {
                m_start.Enable();
            }

            uiBattleButton node = ScreenMap.Instance.GetNode(m_battleInfo.m_id);
            if (node)
            {
                // Shows the star burst effect on this battle's map node when the map has that
                // node.
                node.m_mapNode.transform.FindChild("Effect_StarBurst").gameObject.SetActive(true);
            }
         
            m_battleInfo.m_gateUnlocked = true;
            // The unlock is stored in PlayerPrefs under gateUnlocked_ followed by the id, e.g.
            // gateUnlocked_7 = 1.
            PlayerPrefs.SetInt("gateUnlocked_" + m_battleInfo.m_id, 1);
        }
	}

	private void ReviveClicked()
	{
		// Asks for a revive of the selected hero; the ReviveHero Opened event that comes back
		// disables the panel's buttons.
		EventReviveHero _event = new EventReviveHero( m_user.m_selectedHero, uiEventAction.Opened );
		m_eventManager.AddEvent( _event.AsEvent );
	}
}

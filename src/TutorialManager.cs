using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Briteto;
using Event = Briteto.Event;

/// <summary>
/// The tutorials: one seen-flag per tutorial (saved as a string of '0'/'1', position = the
/// tutorial's number), and the tutorial messages. QueueInteraction queues one; queued tutorials
/// are shown one at a time: TutorialShow locks every button but the message's own, closing the
/// message marks the tutorial seen, settles what it asked for and posts TutorialHide.
/// A first fragment, spell or extra hero unlocked arms the prebattle/inspect tutorials that
/// teach equipping and swapping them (equipFrag, spellUnlock, swapHero).
/// </summary>
public class TutorialManager : MonoBehaviour
{
	public static TutorialManager Instance { get; private set; }

	public enum Tutorial
	{
		Tutorial_02 = 2,	// warcry
		Tutorial_04 = 4,	// first match on the board
		Tutorial_07 = 7,	// equip the fragment
		Tutorial_09 = 9,	// swap hero
		Tutorial_10 = 10,	// equip the spell
		Tutorial_11 = 11,	// hero revive
		Tutorial_19 = 19,	// time gems
		Tutorial_20 = 20,	// time gem limit
		Tutorial_21 = 21,	// medallion gems
		Tutorial_22 = 22,	// gold gems
		Tutorial_30 = 30,	// rainbow gems
	}

	public enum FragEquiped
	{
		none,		// nothing to teach
		combat,		// a combat fragment waits to be equipped
	}

	// Length of the saved flag string (the default save holds this many '0's)
	private const int FLAG_COUNT = 68;

	private int[] m_flags = new int[FLAG_COUNT];
	private bool m_showing = false;

	public FragEquiped equipFrag = FragEquiped.none;
	public bool spellUnlock = false;
	public bool swapHero = false;

	// Board rounds played since the game started
	public int playedRounds = 0;

	public Vector3 m_messagePosition = new Vector3( 0f, 0f, -40f );

	private Queue<Tutorial> m_queue = new Queue<Tutorial>();
	private Tutorial m_current;
	private EventManager m_eventManager = null;

	/// <summary>
	/// How many tutorials have been seen.
	/// </summary>
	public int viewedTutorials
	{
		get
		{
			int count = 0;
			for( int i = 0; i < FLAG_COUNT; i++ )
			{
				count += m_flags[i];
			}
			return count;
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		m_eventManager = EventManager.Instance;
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void Update()
	{
		UpdateEvents();

		if( m_showing == false && m_queue.Count > 0 )
		{
			Show( m_queue.Dequeue() );
		}
	}

	private void UpdateEvents()
	{
		int id = GetInstanceID();

		while( m_eventManager.HasEvent( eEvent.GameState, id ) )
		{
			EventGameState stateEvent = (EventGameState)m_eventManager.NextEvent( eEvent.GameState, id );
			if( stateEvent.m_state == EventGameState.eGameState.BoardStart )
			{
				playedRounds++;
			}
		}

		while( m_eventManager.HasEvent( eEvent.FragmentUnlocked, id ) )
		{
			m_eventManager.NextEvent( eEvent.FragmentUnlocked, id );
			if( GetTutorialFlag( Tutorial.Tutorial_07 ) == 0 )
			{
				equipFrag = FragEquiped.combat;
			}
		}

		while( m_eventManager.HasEvent( eEvent.SpellUnlock, id ) )
		{
			m_eventManager.NextEvent( eEvent.SpellUnlock, id );
			if( GetTutorialFlag( Tutorial.Tutorial_10 ) == 0 )
			{
				spellUnlock = true;
			}
		}

		while( m_eventManager.HasEvent( eEvent.HeroUnlocked, id ) )
		{
			m_eventManager.NextEvent( eEvent.HeroUnlocked, id );
			if( GetTutorialFlag( Tutorial.Tutorial_09 ) == 0 )
			{
				swapHero = true;
			}
		}
	}

	/// <summary>
	/// True while a tutorial message is up.
	/// </summary>
	public static bool IsActive()
	{
		return Instance != null && Instance.m_showing;
	}

	/// <summary>
	/// 1 once the tutorial has been seen, else 0 (also without a TutorialManager).
	/// </summary>
	public static int GetTutorialFlag( Tutorial tutorial )
	{
		if( Instance == null )
		{
			return 0;
		}
		return Instance.m_flags[(int)tutorial];
	}

	public static void ResetTutorialFlags()
	{
		if( Instance == null )
		{
			return;
		}
		for( int i = 0; i < FLAG_COUNT; i++ )
		{
			Instance.m_flags[i] = 0;
		}
	}

	public void QueueInteraction( Tutorial tutorial )
	{
		if( m_queue.Contains( tutorial ) || ( m_showing && m_current == tutorial ) )
		{
			return;
		}
		m_queue.Enqueue( tutorial );
	}

	public string SaveString()
	{
		StringBuilder save = new StringBuilder( FLAG_COUNT );
		for( int i = 0; i < FLAG_COUNT; i++ )
		{
			save.Append( m_flags[i] == 0 ? '0' : '1' );
		}
		return save.ToString();
	}

	public void LoadFlags( string flags )
	{
		for( int i = 0; i < FLAG_COUNT; i++ )
		{
			m_flags[i] = 0;
		}
		if( flags == null )
		{
			return;
		}
		for( int i = 0; i < FLAG_COUNT && i < flags.Length; i++ )
		{
			m_flags[i] = flags[i] == '0' ? 0 : 1;
		}
	}

	private void Show( Tutorial tutorial )
	{
		m_current = tutorial;
		m_showing = true;

		LocalisationManager localisation = LocalisationManager.Instance;
		string key = tutorial.ToString();
		GameObject message = uiPopupMessage.CreatePopupMessage( localisation.GetString( key + "_title" ), localisation.GetString( key ), m_messagePosition, Close );
		if( message != null )
		{
			// The message's own button stays usable through the lock.
			message.GetComponent<uiPopupMessage>().m_acceptButton.IgnoreNextDisable();
		}

		m_eventManager.AddEvent( new Event( eEvent.TutorialShow ) );

		if( Settings.Instance.m_logMessages )
		{
			TDebug.Log( "Tutorial shown: " + key );
		}
	}

	private void Close()
	{
		m_flags[(int)m_current] = 1;

		switch( m_current )
		{
		case Tutorial.Tutorial_07:
			equipFrag = FragEquiped.none;
			break;
		case Tutorial.Tutorial_09:
			swapHero = false;
			break;
		case Tutorial.Tutorial_10:
			spellUnlock = false;
			break;
		}

		m_showing = false;
		m_eventManager.AddEvent( new Event( eEvent.TutorialHide ) );
	}
}

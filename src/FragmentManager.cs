using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Briteto;

/// <summary>
/// Keeps every fragment the game knows, read from the fragment sheet (one row per fragment, see
/// CombatFragment for the columns), and the list of fragments that can still drop from battles.
/// Loading posts FragmentsLoaded; only after it may User apply a player's fragment data.
/// </summary>
public class FragmentManager : MonoBehaviour
{
	public static FragmentManager Instance { get; private set; }

	/// <summary>
	/// The fragment sheet; its bundled fallback is Resources/Fragments.csv.
	/// </summary>
	public SheetFetcher m_fragmentFetcher;

	/// <summary>
	/// The fragment a player's first drop gives, for the fragment tutorial.
	/// </summary>
	public string m_tutorialFragmentID = "C001";

	/// <summary>
	/// In sheet order; the save string (SaveString, User's "combatF") has one character per entry.
	/// </summary>
	public Fragment[] combatFragments = new Fragment[0];

	List<Fragment> m_dropList = new List<Fragment>();

	/// <summary>
	/// Set by LoadCombatFragments: the next read makes fresh fragments. A read the sheet sends on
	/// its own (a newer download) keeps the player's state on the new fragments.
	/// </summary>
	bool m_freshLoad = false;

	/// <summary>
	/// The locked fragments a battle can drop, rebuilt by UpdateDropList.
	/// </summary>
	public List<Fragment> FragmentDropList
	{
		get { return m_dropList; }
	}

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// (Re)reads the fragment sheet; all fragments come back locked and unequipped, and
	/// FragmentsLoaded is posted when they are ready.
	/// </summary>
	public void LoadCombatFragments()
	{
		m_freshLoad = true;
		m_fragmentFetcher.ReadData( ReadFragments );
	}

	void ReadFragments( string[][] data )
	{
		Fragment[] oldFragments = combatFragments;
		List<Fragment> fragments = new List<Fragment>();

		// Row 0 is the sheet's header.
		for( int i = 1; i < data.Length; i++ )
		{
			if( data[i].Length == 0 || data[i][0] == string.Empty )
			{
				continue;
			}
			fragments.Add( new CombatFragment( data[i] ) );
		}
		combatFragments = fragments.ToArray();

		int playerID = User.Instance.m_playerId;
		for( int i = 0; i < combatFragments.Length; i++ )
		{
			Fragment frag = combatFragments[i];

			if( m_freshLoad == false )
			{
				for( int j = 0; j < oldFragments.Length; j++ )
				{
					if( oldFragments[j].longID == frag.longID )
					{
						frag.Locked = oldFragments[j].Locked;
						break;
					}
				}
			}
			// User marks a dropped fragment new under the player id + longID until it is seen.
			frag.isNew = PlayerPrefs.GetInt( playerID + frag.longID, 0 ) == 1;
		}
		m_freshLoad = false;

		if( Settings.Instance.m_logFragmentMessages )
		{
			TDebug.Log( "FragmentManager: loaded " + combatFragments.Length + " fragments." );
		}

		EventManager.Instance.AddEvent( new Briteto.Event( eEvent.FragmentsLoaded ) );
	}

	public Fragment[] GetFragmentsOfType( Fragment.Type in_type )
	{
		List<Fragment> fragments = new List<Fragment>();
		for( int i = 0; i < combatFragments.Length; i++ )
		{
			if( combatFragments[i].type == in_type )
			{
				fragments.Add( combatFragments[i] );
			}
		}
		return fragments.ToArray();
	}

	/// <summary>
	/// Null when no fragment has that longID (an empty slot is saved as "000").
	/// </summary>
	public Fragment GetFragment( string in_longID )
	{
		for( int i = 0; i < combatFragments.Length; i++ )
		{
			if( combatFragments[i].longID == in_longID )
			{
				return combatFragments[i];
			}
		}
		return null;
	}

	/// <summary>
	/// One character per fragment in sheet order: '1' unlocked, '0' locked (read back by
	/// User.LoadCombatFragments).
	/// </summary>
	public string SaveString()
	{
		StringBuilder save = new StringBuilder( combatFragments.Length );
		for( int i = 0; i < combatFragments.Length; i++ )
		{
			save.Append( combatFragments[i].Locked ? '0' : '1' );
		}
		return save.ToString();
	}

	/// <summary>
	/// Battles drop the locked fragments of the class colours whose required fragment, if any, is
	/// unlocked. Rainbow and black fragments (colours from Count up) are bought, not dropped.
	/// </summary>
	public void UpdateDropList()
	{
		m_dropList.Clear();
		for( int i = 0; i < combatFragments.Length; i++ )
		{
			Fragment frag = combatFragments[i];
			if( frag.Locked == false || frag.color >= GemType.Count )
			{
				continue;
			}
			if( frag.requiredID != -1 && IsUnlocked( frag.requiredID ) == false )
			{
				continue;
			}
			m_dropList.Add( frag );
		}

		if( Settings.Instance.m_logFragmentMessages )
		{
			TDebug.Log( "FragmentManager: " + m_dropList.Count + " fragments can drop." );
		}
	}

	/// <summary>
	/// Takes a fragment off the drop list: the tutorial fragment for a first drop when it can still
	/// drop, otherwise a random one. The caller unlocks it; the list must not be empty.
	/// </summary>
	public Fragment DropFragment( bool in_tutorial )
	{
		Fragment frag = null;
		if( in_tutorial )
		{
			frag = m_dropList.Find( f => f.longID == m_tutorialFragmentID );
		}
		if( frag == null )
		{
			frag = m_dropList[UnityEngine.Random.Range( 0, m_dropList.Count )];
		}
		m_dropList.Remove( frag );
		return frag;
	}

	bool IsUnlocked( int in_id )
	{
		for( int i = 0; i < combatFragments.Length; i++ )
		{
			if( combatFragments[i].id == in_id )
			{
				return combatFragments[i].Locked == false;
			}
		}
		return false;
	}
}

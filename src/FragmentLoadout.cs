using UnityEngine;

/// <summary>
/// The fragments one hero has equipped. Only combat fragments can be equipped; the fragment is
/// kept by its longID, so it can be found again after the fragment sheet is (re)loaded.
/// </summary>
public class FragmentLoadout
{
	public Fragment combatFragment = null;

	UnitClass m_heroClass;
	string m_combatLongID;

	/// <summary>
	/// in_longID is the saved combat fragment; empty (or "000") for none.
	/// </summary>
	public FragmentLoadout( UnitClass in_heroClass, string in_longID )
	{
		m_heroClass = in_heroClass;
		m_combatLongID = in_longID;
		ReloadFragment();
	}

	/// <summary>
	/// Looks the equipped fragment up again in FragmentManager, whose fragments are new objects
	/// after each load. Each fragment counts the heroes that have it equipped.
	/// </summary>
	public void ReloadFragment()
	{
		Fragment frag = null;
		if( string.IsNullOrEmpty( m_combatLongID ) == false )
		{
			frag = FragmentManager.Instance.GetFragment( m_combatLongID );
		}
		SetCombatFragment( frag );
	}

	public void UnequipFragment( Fragment.Type in_type )
	{
		if( in_type == Fragment.Type.Combat )
		{
			SetCombatFragment( null );
			m_combatLongID = string.Empty;
			SaveEquipped();
		}
	}

	public void EquipFragment( Fragment in_fragment )
	{
		if( in_fragment.type == Fragment.Type.Combat )
		{
			SetCombatFragment( in_fragment );
			m_combatLongID = in_fragment.longID;
			SaveEquipped();
		}
	}

	void SetCombatFragment( Fragment in_fragment )
	{
		if( in_fragment == combatFragment )
		{
			return;
		}
		if( combatFragment != null )
		{
			combatFragment.equips--;
		}
		combatFragment = in_fragment;
		if( combatFragment != null )
		{
			combatFragment.equips++;
		}
	}

	/// <summary>
	/// Keeps the hero's combat fragment under "&lt;playerId&gt;&lt;class&gt;cFrag", the key
	/// User.ResetData clears.
	/// </summary>
	void SaveEquipped()
	{
		PlayerPrefs.SetString( User.Instance.m_playerId.ToString() + (int)m_heroClass + "cFrag", m_combatLongID );
	}
}

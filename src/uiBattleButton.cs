using UnityEngine;
using Briteto;

/// <summary>
/// A node on the map. Clicking an unlocked node opens the battle inspect popup on its battle
/// (EventInspectBattle Opened, with the node's visual to bring forward); a locked node is greyed
/// and takes no clicks.
/// </summary>
public class uiBattleButton : uiButton
{
	[HideInInspector] public Battle m_battle = null; // given by ScreenMap

	public GameObject m_mapNode = null; // the node's visual; a gate's holds "Effect_StarBurst"
	public GameObject[] m_stars = null; // one per objective, shown once it is complete

	public bool IsUnlocked
	{
		get { return m_battle != null && m_battle.IsUnlocked(); }
	}

	protected override void ButtonClicked()
	{
		if( IsUnlocked == false )
		{
			return;
		}

		base.ButtonClicked();

		EventInspectBattle inspect = new EventInspectBattle( m_battle, uiEventAction.Opened, m_mapNode );
		EventManager.Instance.AddEvent( inspect.AsEvent );
	}

	/// <summary>
	/// Shows the battle's progress: locked or open, its stars, and an unlocked gate's star burst.
	/// </summary>
	public void Refresh()
	{
		if( IsUnlocked )
		{
			Enable();
		}
		else
		{
			DisableGreyOut();
		}

		if( m_battle == null )
		{
			return;
		}

		if( m_stars != null )
		{
			for( int i = 0; i < m_stars.Length && i < m_battle.m_objectives.Length; i++ )
			{
				m_stars[i].SetActive( m_battle.m_objectives[i] != null && m_battle.m_objectives[i].m_complete );
			}
		}

		if( m_battle.m_isGate && m_mapNode != null )
		{
			Transform starBurst = m_mapNode.transform.FindChild( "Effect_StarBurst" );
			if( starBurst != null )
			{
				starBurst.gameObject.SetActive( m_battle.m_gateUnlocked );
			}
		}
	}
}

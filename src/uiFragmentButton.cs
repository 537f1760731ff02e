using UnityEngine;
using Briteto;

/// <summary>
/// The current hero's fragment slot of one type on the prebattle screen: it shows the equipped
/// fragment's art, or an empty backdrop. The screen opens the fragment popup on its click.
/// </summary>
public class uiFragmentButton : uiButton
{
	public Fragment.Type m_fragmentType = Fragment.Type.Combat;

	public tk2dSprite m_fragmentIcon;
	public tk2dSprite m_fragmentBack;

	protected override void UpdateEvents()
	{
		base.UpdateEvents();

		// Entering the prebattle screen shows the selected hero's slot.
		while( m_eventManager.HasEvent( eEvent.EnterPrebattle, m_instanceID ) )
		{
			m_eventManager.NextEvent( eEvent.EnterPrebattle, m_instanceID );
			UpdateFragment( User.Instance.m_selectedHero );
		}
	}

	public void UpdateFragment( UnitClass in_heroClass )
	{
		Fragment frag = User.Instance.GetEquippedFragment( in_heroClass, m_fragmentType );

		if( frag == null )
		{
			m_fragmentIcon.gameObject.SetActive( false );
			m_fragmentBack.SetSprite( Fragment.FragmentBackGraphic( GemType.Count ) );
		}
		else
		{
			m_fragmentIcon.gameObject.SetActive( true );
			m_fragmentIcon.SetSprite( Fragment.FragmentGraphic( frag.color ) );
			m_fragmentBack.SetSprite( Fragment.FragmentBackGraphic( frag.color ) );
		}
	}
}

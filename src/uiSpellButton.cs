using UnityEngine;
using Briteto;

/// <summary>
/// One spell slot of the current hero on the prebattle screen. An unlocked slot shows its spell's
/// icon; a slot the hero has not unlocked shows a lock with the medallion price of the next slot.
/// The screen handles the click (open the spell popup, or buy the slot).
/// </summary>
public class uiSpellButton : uiButton
{
	/// <summary>
	/// The hero's spell slot this button shows, from 0.
	/// </summary>
	public int m_spellIndex = 0;

	public tk2dSprite m_spellIcon;
	public GameObject m_lockedGroup;
	public tk2dTextMesh m_costText;

	protected override void UpdateEvents()
	{
		base.UpdateEvents();

		// Entering the prebattle screen shows the selected hero's slot.
		while( m_eventManager.HasEvent( eEvent.EnterPrebattle, m_instanceID ) )
		{
			m_eventManager.NextEvent( eEvent.EnterPrebattle, m_instanceID );
			UpdateSpell( User.Instance.m_selectedHero );
		}
	}

	public void UpdateSpell( UnitClass in_heroClass )
	{
		User user = User.Instance;

		if( m_spellIndex < user.GetNumSpellSlotsForHero( in_heroClass ) )
		{
			m_lockedGroup.SetActive( false );
			Spell spell = user.GetSpell( m_spellIndex, in_heroClass );
			// An empty slot has no icon.
			m_spellIcon.gameObject.SetActive( spell != Spell.None );
			m_spellIcon.SetSprite( spell.AsSpriteName() );
		}
		else
		{
			m_spellIcon.gameObject.SetActive( false );
			m_lockedGroup.SetActive( true );
			m_costText.text = user.GetUnlockSpellSlotCost( in_heroClass ).AsDisplayString();
		}
	}
}

using UnityEngine;
using Briteto;

/// <summary>
/// The row of game mode icons on the battle inspect popup. Each added mode takes the next slot,
/// shows the mode's icon and gives the slot the mode's tooltip; cleared slots are hidden.
/// </summary>
public class BattleInspectGameModeHolder : MonoBehaviour
{
	/// <summary>
	/// The icon slots, laid out in the popup from left to right; each is a tooltip button.
	/// </summary>
	public uiButtonTooltip[] m_slots;

	int m_usedSlots = 0;

	public void ClearGameModes()
	{
		for( int i = 0; i < m_slots.Length; i++ )
		{
			m_slots[i].gameObject.SetActive( false );
		}
		m_usedSlots = 0;
	}

	public void AddGameMode( GameModifiers in_mode )
	{
		if( m_usedSlots >= m_slots.Length )
		{
			TDebug.LogWarning( "No free slot to show game mode: " + in_mode );
			return;
		}

		uiButtonTooltip slot = m_slots[m_usedSlots++];
		// Activated first, so the slot's Awake has found its sprite before it is set.
		slot.gameObject.SetActive( true );
		slot.m_baseSprite.SetSprite( in_mode.AsSpriteIcon() );
		slot.m_tooltipLocalisationCode = in_mode.AsTooltipLocalisationCode();
	}
}

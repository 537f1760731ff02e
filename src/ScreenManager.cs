/*
 * Tracks whether the spell and fragment equip popups are open by draining their events from
 * EventManager every frame, under this object's instance ID. Because each loop takes every queued
 * event, the last event of a kind in a frame decides its flag. Any action other than Opened counts
 * as closed. Instance points to the most recently awakened copy and is set to null when an
 * instance is destroyed.
 */
using UnityEngine;
using Briteto;

/// <summary>
/// Knows which of the prebattle's equip menus is open, from the menus' own events.
/// </summary>
public class ScreenManager : MonoBehaviour
{
	public static ScreenManager Instance { get; private set; }

	public bool SpellEquipMenuActive { get; private set; }
	public bool FragmentEquipMenuActive { get; private set; }

	private EventManager m_eventManager = null;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		// Fetched in Start rather than Awake, so EventManager.Instance only has to exist by the
		// time Start runs, and Unity runs Start before the first Update uses it.
		m_eventManager = EventManager.Instance;
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void Update()
	{
		while( m_eventManager.HasEvent( eEvent.SpellPopupMenu, GetInstanceID() ) )
		{
			EventSpellEquipPopup spellEvent = (EventSpellEquipPopup)m_eventManager.NextEvent( eEvent.SpellPopupMenu, GetInstanceID() );
			SpellEquipMenuActive = ( spellEvent.m_action == uiEventAction.Opened );
		}

		while( m_eventManager.HasEvent( eEvent.FragmentPopUpMenu, GetInstanceID() ) )
		{
			EventFragmentEquipPopup fragEvent = (EventFragmentEquipPopup)m_eventManager.NextEvent( eEvent.FragmentPopUpMenu, GetInstanceID() );
			FragmentEquipMenuActive = ( fragEvent.m_action == uiEventAction.Opened );
		}
	}
}

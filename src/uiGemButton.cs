using UnityEngine;
using Briteto;

/// <summary>
/// One slot of the player's army on the prebattle screen: the unit class that spawns from one gem
/// colour. It sits on a uiUnitHolder that shows the class's unit. Clicking it opens the class picker;
/// the class picked there is given to this gem.
/// </summary>
public class uiGemButton : uiButton
{
	public GemType m_gemType = GemType.Red;

	/// <summary>
	/// The class shown; None when the gem's class is locked, which keeps the battle button greyed.
	/// </summary>
	public UnitClass m_class = UnitClass.None;

	uiUnitHolder m_unitHolder;

	/// <summary>
	/// Set while the picker is open for this slot, so only this slot takes the picked class.
	/// </summary>
	bool m_selecting = false;

	protected override void Awake()
	{
		base.Awake();

		m_unitHolder = GetComponent<uiUnitHolder>();
	}

	protected override void UpdateEvents()
	{
		base.UpdateEvents();

		// Entering the prebattle screen shows the class each gem spawns; the screen checks m_class
		// for its battle button right after.
		while( m_eventManager.HasEvent( eEvent.EnterPrebattle, m_instanceID ) )
		{
			m_eventManager.NextEvent( eEvent.EnterPrebattle, m_instanceID );
			m_selecting = false;
			ShowClass();
		}

		while( m_eventManager.HasEvent( eEvent.UnitSelectHide, m_instanceID ) )
		{
			EventUnitSelectHide usEvent = (EventUnitSelectHide)m_eventManager.NextEvent( eEvent.UnitSelectHide, m_instanceID );

			// None is the picker's back button, which keeps the gem's class.
			if( m_selecting && usEvent.m_class != UnitClass.None )
			{
				GemManager.Instance.SetGemClass( m_gemType, usEvent.m_class );
				ShowClass();
			}
			m_selecting = false;
		}
	}

	protected override void ButtonClicked()
	{
		base.ButtonClicked();

		m_selecting = true;
		m_eventManager.AddEvent( new Briteto.Event( eEvent.UnitSelectShow ) );
	}

	void ShowClass()
	{
		m_unitHolder.SetClass( GemManager.Instance.GemToClass( m_gemType ), false, false );
		m_class = m_unitHolder.m_unitClass;
	}
}

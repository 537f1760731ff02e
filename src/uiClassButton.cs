using UnityEngine;
using Briteto;

/// <summary>
/// A class in the prebattle class picker. It sits on a uiUnitHolder that shows the class's unit;
/// clicking it picks that class and closes the picker. A class the player has not unlocked is
/// disabled by the holder.
/// </summary>
public class uiClassButton : uiButton
{
	uiUnitHolder m_unitHolder;

	protected override void Awake()
	{
		base.Awake();

		m_unitHolder = GetComponent<uiUnitHolder>();
	}

	protected override void Start()
	{
		base.Start();

		ShowClass();
	}

	void OnEnable()
	{
		// The picker is shown again each time a gem slot is clicked; the first showing is handled by
		// Start, once the managers have woken.
		if( m_intialized )
		{
			ShowClass();
		}
	}

	/// <summary>
	/// Puts the holder's class model in the slot again; SetClass also disables this button when the
	/// class is locked, so it is enabled first.
	/// </summary>
	void ShowClass()
	{
		Enable();
		m_unitHolder.SetClass( m_unitHolder.m_unitClass, false, false );
	}

	protected override void ButtonClicked()
	{
		base.ButtonClicked();

		EventUnitSelectHide newEvent = new EventUnitSelectHide( m_unitHolder.m_unitClass );
		m_eventManager.AddEvent( newEvent.AsEvent );
	}
}

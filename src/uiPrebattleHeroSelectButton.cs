using UnityEngine;
using Briteto;

/// <summary>
/// One of the prebattle screen's hero tabs, made from a prefab per hero in the party. Clicking it
/// makes that hero the one whose model, spells and fragments the screen shows (EventPrebattleHeroSelect).
/// </summary>
public class uiPrebattleHeroSelectButton : uiButton
{
	UnitClass m_heroClass = UnitClass.None;

	public UnitClass HeroClass
	{
		get { return m_heroClass; }
	}

	/// <summary>
	/// Shows the hero's button art ("btn_Hero&lt;Class&gt;_" + Idle/Down/Active) for this tab.
	/// </summary>
	public void SetHero( UnitClass in_heroClass )
	{
		m_heroClass = in_heroClass;
		m_atlasName = in_heroClass.AsHeroBtnSpriteName();
		// A tab starts deselected; the screen marks the current hero afterwards.
		SetSelectedHeroSprite( false );
	}

	public void SetSelectedHeroSprite( bool in_selected )
	{
		m_spriteUpName = in_selected ? "Active" : "Idle";
		m_baseSprite.SetSprite( m_atlasName + m_spriteUpName );
	}

	protected override void ButtonClicked()
	{
		base.ButtonClicked();

		EventPrebattleHeroSelect newEvent = new EventPrebattleHeroSelect( m_heroClass );
		m_eventManager.AddEvent( newEvent.AsEvent );
	}
}

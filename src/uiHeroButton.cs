using UnityEngine;
using Briteto;

/// <summary>
/// A hero icon on the battle inspect popup. Clicking it selects that hero for the battle through
/// EventHeroSelect, which User and uiBattleInspect wait for. It shows the hero's button art
/// ("btn_Hero&lt;Class&gt;_" + Idle/Down/Active), Active while the hero is the chosen one, and is
/// greyed out while the hero is locked or knocked out.
/// </summary>
public class uiHeroButton : uiButton
{
	public UnitClass m_class = UnitClass.Swordman;

	/// <summary>
	/// An ally icon sends its clicks as ally selections, which do not change the selected hero.
	/// </summary>
	public bool m_allyHero = false;

	User m_user;
	bool m_refresh = false;

	protected override void Awake()
	{
		// The hero's sprite prefix doubles as the press sprite atlas name.
		m_atlasName = m_class.AsHeroBtnSpriteName();

		base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		m_user = User.Instance;
		m_refresh = true;
	}

	void OnEnable()
	{
		m_refresh = true;
	}

	protected override void UpdateEvents()
	{
		base.UpdateEvents();

		while( m_eventManager.HasEvent( eEvent.InspectBattle, m_instanceID ) )
		{
			m_eventManager.NextEvent( eEvent.InspectBattle, m_instanceID );
			m_refresh = true;
		}

		while( m_eventManager.HasEvent( eEvent.HeroSelect, m_instanceID ) )
		{
			m_eventManager.NextEvent( eEvent.HeroSelect, m_instanceID );
			m_refresh = true;
		}
	}

	/// <summary>
	/// The look is refreshed after every Update of the frame, so a selection User takes from the
	/// same event is already applied.
	/// </summary>
	void LateUpdate()
	{
		if( m_refresh )
		{
			m_refresh = false;
			Refresh();
		}
	}

	void Refresh()
	{
		bool chosen = m_allyHero ? System.Array.IndexOf( m_user.Heroes, m_class ) >= 0 : m_user.m_selectedHero == m_class;
		m_baseSprite.SetSprite( m_atlasName + ( chosen ? "Active" : "Idle" ) );

		if( m_user.HeroToLevel( m_class ) <= 0 || m_user.HeroDownTime( m_class ) > 0 )
		{
			DisableGreyOut();
		}
		else
		{
			Enable();
		}
	}

	protected override void ButtonClicked()
	{
		base.ButtonClicked();

		EventHeroSelect newEvent = new EventHeroSelect( m_class, m_allyHero );
		m_eventManager.AddEvent( newEvent.AsEvent );
	}
}

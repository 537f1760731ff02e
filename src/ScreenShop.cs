using UnityEngine;
using Briteto;

/// <summary>
/// The shop, opened with EventCashShop(Opened) from wherever the player asks for medallions;
/// its close button hides it and posts EventCashShop(Closed).
/// </summary>
public class ScreenShop : GameScreen
{
	public enum ShopType
	{
		Medallions,
	}

	public GameObject m_content = null;
	public uiButton m_closeButton = null;

	protected override void Start()
	{
		base.Start();
		m_closeButton.Button.OnClick += CloseClicked;
		m_content.SetActive( false );
	}

	private void Update()
	{
		while( m_eventManager.HasEvent( eEvent.CashShop, GetInstanceID() ) )
		{
			EventCashShop shopEvent = (EventCashShop)m_eventManager.NextEvent( eEvent.CashShop, GetInstanceID() );
			switch( shopEvent.m_action )
			{
			case uiEventAction.Opened:
				m_content.SetActive( true );
				break;
			case uiEventAction.Closed:
				m_content.SetActive( false );
				break;
			}
		}
	}

	private void CloseClicked()
	{
		m_eventManager.AddEvent( new EventCashShop( ShopType.Medallions, uiEventAction.Closed ).AsEvent );
	}
}

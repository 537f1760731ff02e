using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// The paid revive of a knocked-out hero, opened by EventReviveHero(Opened) (the battle inspect's
	/// revive button). It shows the hero, its down time and the price; Revive spends the medallions
	/// and brings the hero back (Revived), or opens the medallion shop when they are too few.
	/// Close, the fade and ClosePopups post Closed; asking friends (Facebook only) posts Requested.
	/// </summary>
	public class uiPopupReviveHero : MonoBehaviour
	{
		public GameObject m_content = null; // hidden until Opened
		public uiButton m_reviveBtn = null; // pays the price
		public uiButton m_askFriendsBtn = null; // shown only when logged in to Facebook
		public uiButton m_closeBtn = null; // close button
		public uiButton m_screenFadeBtn = null; // fade button

		public DropShadowText m_heroNameText = null; // the hero's name
		public tk2dSprite m_heroIcon = null; // the hero's icon
		public tk2dTextMesh m_downTimeText = null; // time left until the hero is back on its own
		public tk2dTextMesh m_costText = null; // the price of the revive in medallions

		private UnitClass m_hero = UnitClass.None;
		private int m_cost = 0; // the price shown, charged on Revive

		private User m_user = null;
		private EventManager m_eventManager = null;

		private void Start()
		{
			m_user = User.Instance;
			m_eventManager = EventManager.Instance;

			m_reviveBtn.Button.OnClick += ReviveClicked;
			m_askFriendsBtn.Button.OnClick += AskFriendsClicked;
			m_closeBtn.Button.OnClick += CloseClicked;
			m_screenFadeBtn.Button.OnClick += CloseClicked;

			m_content.SetActive( false );
		}

		private void Update()
		{
			while( m_eventManager.HasEvent( eEvent.ReviveHero, GetInstanceID() ) )
			{
				EventReviveHero _event = (EventReviveHero)m_eventManager.NextEvent( eEvent.ReviveHero, GetInstanceID() );
				if( _event.m_action == uiEventAction.Opened )
				{
					Open( _event.m_class );
				}
			}

			while( m_eventManager.HasEvent( eEvent.ClosePopups, GetInstanceID() ) )
			{
				m_eventManager.NextEvent( eEvent.ClosePopups, GetInstanceID() );
				if( m_content.activeSelf )
				{
					CloseClicked();
				}
			}
		}

		private void Open( UnitClass in_hero )
		{
			m_hero = in_hero;
			m_cost = m_user.HeroReviveCost( in_hero );

			m_heroNameText.text = in_hero.AsHeroNameString();
			m_heroIcon.SetSprite( in_hero.AsHeroBtnSpriteName() + "Idle" );
			m_downTimeText.text = ( (float)m_user.HeroDownTime( in_hero ) ).AsMinutesSeconds();
			m_costText.text = m_cost.ToString( "#,##0" );

			m_askFriendsBtn.gameObject.SetActive( FB.IsLoggedIn );
			m_content.SetActive( true );
		}

		private void ReviveClicked()
		{
			if( m_user.Medallions < m_cost )
			{
				m_eventManager.AddEvent( new EventCashShop( ScreenShop.ShopType.Medallions, uiEventAction.Opened ).AsEvent );
				CloseClicked();
			}
			else if( m_user.PlayerPrefsPurchaseConfirmationsEnabled )
			{
				string description = string.Format( LocalisationManager.Instance.GetString( "ui_confirm_revive" ), m_heroNameText.text );
				GameManager.Instance.PurchasePopup( m_cost, description, PurchaseRevive, new Vector3( 0f, 0f, -10f ) );
			}
			else
			{
				PurchaseRevive();
			}
		}

		private void PurchaseRevive()
		{
			m_eventManager.AddEvent( new EventMedallionSpend( m_cost, m_hero.ToString() + "Hero:Revive" ).AsEvent );
			m_user.ReviveHero( m_hero );
			// Saved at once, as the equip popups' purchases are.
			m_eventManager.AddEvent( new Event( eEvent.GameCanSave ) );

			Close( uiEventAction.Revived );
		}

		private void AskFriendsClicked()
		{
			PlayerPrefs.SetInt( m_user.m_playerId + "fbhero", (int)m_hero );
			NetworkManager.Instance.UserSendReviveRequest( (int)m_hero );

			Close( uiEventAction.Requested );
		}

		private void CloseClicked()
		{
			Close( uiEventAction.Closed );
		}

		private void Close( uiEventAction in_action )
		{
			m_content.SetActive( false );
			m_eventManager.AddEvent( new EventReviveHero( m_hero, in_action ).AsEvent );
		}
	}
}

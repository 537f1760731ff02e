using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Popup listing the spells as a four-column grid of pooled library buttons, opened by the prebattle
	/// screen for one spell slot of a hero. An unlocked spell can be equipped to the slot (Accepted);
	/// a locked one can be bought with medallions. The screen waits for EventSpellEquipPopup.
	/// </summary>
	public class uiPopupSpellEquip : uiPopupMenu
	{
		/// <summary>
		/// The spells are the first twelve values of Spell; None lies outside them.
		/// </summary>
		const int NUM_SPELLS = 12;

		public uiLibraryButton[] m_spells = new uiLibraryButton[0];

		/// <summary>
		/// Shown instead of the accept button for a locked spell.
		/// </summary>
		public GameObject m_purchaseGroup;
		public uiButton m_buyButton;
		public tk2dSprite m_purchaseIcon;

		uiLibraryButton m_selectedSpellButton;
		Spell m_selectedSpell = Spell.None;
		UnitClass m_heroClass = UnitClass.None;
		int m_slotIndex = 0;
		bool m_equippable = true;

		void Awake()
		{
			// The base Awake is private; a subclass Awake has to fetch these itself.
			m_user = User.Instance;
			m_eventManager = EventManager.Instance;
			m_poolManager = PoolManager.Instance;
			m_localisation = LocalisationManager.Instance;
		}

		public void InitialiseContent( UnitClass in_heroClass, int in_slotIndex, bool equippable, bool showAllSpells, bool fadeBackground = true, bool canClose = true )
		{
			gameObject.SetActive( true );
			m_heroClass = in_heroClass;
			m_slotIndex = in_slotIndex;
			m_equippable = equippable;
			m_selectedSpellButton = null;
			// The slot's current spell starts selected.
			m_selectedSpell = m_user.GetSpell( in_slotIndex, in_heroClass );
			m_buttonAccept.m_btnText.text = m_localisation.GetString( "ui_equip" );

			// A popup taken from the pool again returns what it placed before.
			ReturnButtons();

			int segments = 4;
			int placed = 0;
			m_spells = new uiLibraryButton[NUM_SPELLS];
			for( int i = 0; i < NUM_SPELLS; ++i )
			{
				Spell spell = (Spell)i;
				bool unlocked = m_user.IsSpellUnlocked( spell );
				if( showAllSpells == false && unlocked == false )
				{
					continue;
				}

				uiLibraryButton button = m_poolManager.Get( "UI_LibraryButton" ).GetComponent<uiLibraryButton>();
				button.Button.ManuallySetParent( m_scrollArea.GetComponent<tk2dUIItem>() );
				button.transform.parent = m_contentParent;
				button.transform.localPosition = new Vector3( 1.75f + ( 2.8f * ( placed % segments ) ), -1.55f - ( 2.8f * ( placed / segments ) ), -0.01f );

				button.m_libraryType = uiLibraryButton.LibraryType.Spell;
				button.m_id = (int)spell;
				button.SetNew( false );
				button.SetArtSprite( spell.AsSpriteName() );
				button.SetEquipped( m_user.IsSpellEquippedByHero( spell, in_heroClass ) );
				button.SetLocked( unlocked == false );
				button.SetSelectedGlow( false );
				button.SetLayer( GameManager.SORTING_LAYER_ID_UI );
				button.Button.OnClickUIItem += SpellClicked;

				if( spell == m_selectedSpell )
				{
					m_selectedSpellButton = button;
				}
				m_spells[i] = button;
				placed++;
			}

			m_buyButton.Button.OnClick -= BuyClicked;
			m_buyButton.Button.OnClick += BuyClicked;
			m_purchaseGroup.SetActive( false );
			m_scrollArea.ContentLength = m_scrollArea.MeasureContentLength();
			m_scrollArea.Value = 0f;
			SetUnavailableReasonEnabled( false, string.Empty );

			if( m_screenFade )
			{
				m_screenFade.SetActive( fadeBackground );
			}
			if( m_buttonClose )
			{
				m_buttonClose.gameObject.SetActive( canClose );
			}

			if( m_selectedSpellButton != null )
			{
				SpellClicked( m_selectedSpellButton.Button );
				m_selectedSpellButton.SetSelectedGlow( true );
			}
			else
			{
				m_buttonAccept.Hide();
				m_itemNameText.text = string.Empty;
				m_itemDescriptionText.text = string.Empty;
			}
		}

		/// <summary>
		/// Shows the clicked spell's name and description, and offers to equip it, or to buy it when
		/// it is locked.
		/// </summary>
		void SpellClicked( tk2dUIItem btn )
		{
			m_selectedSpellButton = btn.GetComponent<uiLibraryButton>();
			m_selectedSpell = (Spell)m_selectedSpellButton.m_id;

			string key = "ui_" + m_selectedSpell.AsLocalisationString();
			m_itemNameText.text = m_localisation.GetString( key + "_name" );
			m_itemDescriptionText.text = m_localisation.GetString( key + "_desc" );

			m_purchaseGroup.SetActive( false );
			SetUnavailableReasonEnabled( false, string.Empty );
			m_buttonAccept.Show();

			if( m_selectedSpellButton.IsLocked )
			{
				m_buttonAccept.Hide();
				m_purchaseGroup.SetActive( true );
				m_purchaseIcon.SetSprite( "Icon_Medallion" );
				m_buyButton.Enable();
				m_buyButton.m_btnText.text = m_selectedSpell.MedallionCost().ToString( "#,##0" );
			}
			else if( m_user.GetSpell( m_slotIndex, m_heroClass ) == m_selectedSpell )
			{
				// Already in this slot.
				m_buttonAccept.DisableGreyOut();
			}
			else
			{
				m_buttonAccept.Enable();
			}

			if( m_equippable == false )
			{
				m_buttonAccept.Hide();
			}
		}

		void BuyClicked()
		{
			int cost = m_selectedSpell.MedallionCost();
			if( m_user.Medallions < cost )
			{
				m_eventManager.AddEvent( new EventCashShop( ScreenShop.ShopType.Medallions, uiEventAction.Opened ).AsEvent );
			}
			else if( m_user.PlayerPrefsPurchaseConfirmationsEnabled )
			{
				string description = string.Format( m_localisation.GetString( "ui_confirm_spell" ), m_itemNameText.text );
				GameManager.Instance.PurchasePopup( cost, description, PurchaseSpell, new Vector3( 0f, 0f, -10f ) );
			}
			else
			{
				PurchaseSpell();
			}
		}

		void PurchaseSpell()
		{
			AudioManager.PlayArmyCheers( 0.4f );
			m_eventManager.AddEvent( new EventMedallionSpend( m_selectedSpell.MedallionCost(), "Spell: " + m_selectedSpell.ToString() ).AsEvent );
			m_user.UnlockSpell( m_selectedSpell );
			m_user.QueueSave();

			m_selectedSpellButton.SetLocked( false );
			SpellClicked( m_selectedSpellButton.Button );
		}

		/// <summary>
		/// Gives the grid's buttons back to the pool, with their click handler removed.
		/// </summary>
		void ReturnButtons()
		{
			for( int i = 0; i < m_spells.Length; ++i )
			{
				if( m_spells[i] != null )
				{
					m_spells[i].Button.OnClickUIItem -= SpellClicked;
					m_poolManager.Return( m_spells[i].gameObject );
					m_spells[i] = null;
				}
			}
		}

		void ClosePopUp()
		{
			ReturnButtons();
			m_eventManager.AddEvent( new Briteto.Event( eEvent.GameCanSave ) );
			gameObject.SetActive( false );
			m_equippable = true;
		}

		protected override void OnCloseBtnClick()
		{
			m_eventManager.AddEvent( new EventSpellEquipPopup( m_selectedSpell, uiEventAction.Closed ).AsEvent );
			ClosePopUp();
		}

		protected override void OnAcceptBtnClick()
		{
			m_eventManager.AddEvent( new EventSpellEquipPopup( m_selectedSpell, uiEventAction.Accepted ).AsEvent );
			ClosePopUp();
		}
	}
}

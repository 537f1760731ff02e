using UnityEngine;
using System.Collections;

namespace Briteto
{
	/// <summary>
	/// Popup listing fragments of one type as a four-column grid of pooled buttons; locked ones can
	/// be bought, unlocked ones equipped to the selected hero class.
	/// </summary>
	public class uiPopupFragmentEquip : uiPopupMenu
	{
		/// <summary>
		/// The currently selected fragment.
		/// </summary>
		uiLibraryButton m_selectedFragButton;
		
		/// <summary>
		/// A reference to the currently selected fragment.
		/// </summary>
		Fragment m_selectedFragment;

		/// <summary>
		/// The fragment buttons to populate the list with.
		/// </summary>
		public uiLibraryButton[] m_fragments;


		/// <summary>
		/// A reference to the fragment manager.
		/// </summary>
		FragmentManager m_fragmentManager;

		/// <summary>
		/// The purchasing group so we can toggle the state.
		/// </summary>
		public GameObject m_purchaseGroup;

		/// <summary>
		/// The purchasing button.
		/// </summary>
		public uiButton m_buyButton;

		/// <summary>
		/// The sprite for the purchase button, may be one of black pearls, medallions, or gold.
		/// </summary>
		public tk2dSprite m_purchaseIcon;

		/// <summary>
		///  Whether or not the hero is equippable.
		/// </summary>
		bool m_equippable = true;

		/// <summary>
		/// The scroll area above the attributes
		/// </summary>
		public tk2dUIScrollableArea fragmentScroll;

		/// <summary>
		/// The user selected hero class.
		/// </summary>
		UnitClass m_selectedClass = UnitClass.None;

		/// <summary>
		/// Static instance so we can access it from static funcs.
		/// </summary>
		public static uiPopupFragmentEquip Instance { get; private set; }
		
		/// <summary>
		/// Awake this instance.
		/// </summary>
		void Awake()
		{
			// These duplicate the base Awake, which Unity does not call when this private Awake
			// hides it.
			m_user = User.Instance;
			m_eventManager = EventManager.Instance;
			m_poolManager = PoolManager.Instance;
			m_localisation = LocalisationManager.Instance;
			
			// Only one instance is tracked; a second popup awakening replaces the first.
			Instance = this;
		}
		
		/// <summary>
		/// Called when [destroy].
		/// </summary>
		void OnDestroy()
		{
			Instance = null;
		}

		/// <summary>
		/// Called when [enable].
		/// </summary>
		void OnEnable()
		{
			// Scrolls back to the top each time the popup is shown again.
			ScrollToPos(0);
		}

		/// <summary>
		/// Initialises content.
		/// </summary>
		/// <param name="in_heroClass">In hero class.</param>
		public void InitialiseContent(UnitClass in_heroClass, Fragment.Type in_type, bool equippable, bool showAllFragments, bool fadeBackground = true, bool canClose = true)
		{
			gameObject.SetActive(true);
			m_fragmentManager = FragmentManager.Instance;
			m_equippable = equippable;
			m_selectedFragButton = null;
			m_selectedClass = in_heroClass;
			m_buttonAccept.Show();
			
			// Receive the previously equipped fragment.
			if (in_heroClass < UnitClass.None) {
				m_selectedFragment = m_user.HeroFragmentLoadout[(int)in_heroClass].combatFragment;
			} else {
				m_selectedFragment = null;
			}

			if(m_selectedFragment != null)
			{
				m_itemNameText.text = m_selectedFragment.name;
				m_itemDescriptionText.text = m_selectedFragment.description;			
				m_buttonAccept.m_btnText.text = m_localisation.GetString("ui_equip");

				// Check if equipped.
				if(m_selectedFragment == m_user.HeroFragmentLoadout[(int)m_selectedClass].combatFragment)
				{
					m_buttonAccept.DisableGreyOut();
				}
				else
				{
					m_buttonAccept.Enable();
				}
			}
			else
			{
				m_buttonAccept.Hide();
				m_itemNameText.text = string.Empty;
				m_itemDescriptionText.text = string.Empty;
				m_buttonAccept.m_btnText.text = m_localisation.GetString("ui_equip");
			}

			// With four columns, the sixth fragment (i = 5) sits in row 1, column 1, at local x
			// 1.75 + 2.8 = 4.55 and y -1.55 - 2.8 = -4.35.
			int segments = 4;
			int row = 0;
			int column = 0;
			Fragment[] frags = m_fragmentManager.GetFragmentsOfType(in_type);
			
			// Sized to every fragment of the type; filtered-out entries stay null, so later loops
			// over m_fragments must null-check.
			m_fragments = new uiLibraryButton[frags.Length];
			for(int i = 0; i < frags.Length; ++i)
			{
				Fragment frag = frags[i];

				if(showAllFragments == false)
				{
					// Rainbow, Destructible and Count fragments show for every class; others only
					// when their colour maps to the chosen class.
					if(frag.color != GemType.Rainbow && frag.color != GemType.Destructible && frag.color != GemType.Count && frag.color.AsClass() != in_heroClass)
					{
						continue;
					}
				}

				// The row only advances for placed buttons: skipped fragments never reach here.
				if(column != 0 && column % segments == 0 )
				{
					row++;
				}

				m_fragments[i] = m_poolManager.Get("UI_LibraryButton").GetComponent<uiLibraryButton>();
				m_fragments[i].Button.ManuallySetParent(m_scrollArea.GetComponent<tk2dUIItem>());
				
				m_fragments[i].transform.parent = m_contentParent;
				m_fragments[i].transform.localPosition = new Vector3(1.75f + (2.8f * (column % segments)), -1.55f - (2.8f * row), -0.01f);

				m_fragments[i].m_libraryType = uiLibraryButton.LibraryType.Fragment;	// the pool's buttons are shared with the spell popup
				m_fragments[i].SetColor(frag.color.AsFragColor());
				m_fragments[i].longID = frags[i].longID;
				m_fragments[i].SetNew(frags[i].isNew);

				bool isEquipped = frags[i].equips > 0 ? true : false;
				m_fragments[i].SetEquipped(isEquipped);

				// ReturnButtons removes this handler again, so a pooled button never carries two.
				m_fragments[i].Button.OnClickUIItem += FragmentClicked;
				m_fragments[i].SetLocked(frag.Locked);
				m_fragments[i].SetupAttributes();
				m_fragments[i].SetupSprite();

				if(m_selectedFragment != null && m_fragments[i].longID == m_selectedFragment.longID)
				{
					m_selectedFragButton = m_fragments[i];
				}
				m_fragments[i].SetLayer(GameManager.SORTING_LAYER_ID_UI);
				
				column ++;
			}

			// Removing before adding keeps one BuyClicked handler when the popup is opened more
			// than once.
			m_buyButton.Button.OnClick -= BuyClicked;
			m_buyButton.Button.OnClick += BuyClicked;
			m_purchaseGroup.SetActive(false);
			// Measured after all buttons are parented, so the scroll length covers the full grid.
			m_scrollArea.ContentLength = m_scrollArea.MeasureContentLength();
			SetUnavailableReasonEnabled(false, string.Empty);

			if (m_screenFade)
			{
				m_screenFade.SetActive(fadeBackground);
			}
			if (m_buttonClose)
			{
				m_buttonClose.gameObject.SetActive(canClose);
			}
			if(m_selectedFragButton != null)
			{
				// Runs the click path so the detail text, buy group and accept button match the
				// equipped fragment, and scrolls to it.
				FragmentClicked(m_selectedFragButton.GetComponent<tk2dUIItem>());
				m_selectedFragButton.SetSelectedGlow(true);
			}
			else
			{
				fragmentScroll.Value = 0f;
			}
		}

		/// <summary>
		/// Resets the state so the clicked icon is equipped and all others are unequipped.
		/// </summary>
		void ResetEquipState()
		{
			if(m_fragmentManager == null)
			{
				return;
			}

			// Indexes the Combat list by the same position as m_fragments, so it assumes the popup
			// was filled with Combat fragments.
			Fragment[] frags = m_fragmentManager.GetFragmentsOfType(Fragment.Type.Combat);
			int count = m_fragments.Length;
			for(int i = 0; i < count; ++i)
			{
				bool equipped = frags[i].equips > 0 ? true : false;
				if(m_fragments[i] != null)
				{
					m_fragments[i].SetEquipped(equipped);
				}
			}
		}

		/// <summary>
		/// Returns the buttons.
		/// </summary>
		public void ReturnButtons()
		{
			// Returns every placed button to the pool without its click handler and clears the
			// slot, so a second call does nothing.
			int count = m_fragments.Length;
			for(int i = 0; i < count; ++i)
			{
				if(m_fragments[i] != null)
				{
					m_fragments[i].Button.OnClickUIItem -= FragmentClicked;
					m_poolManager.Return(m_fragments[i].gameObject);
					m_fragments[i] = null;
				}
			}
		}

		/// <summary>
		/// Purchases a fragment.
		/// </summary>
		void PurchaseFragment()
		{
			m_purchaseGroup.SetActive(false);
			// Rainbow fragments cost medallions via an event; Destructible and Count cost gold
			// taken straight from the user.
			switch(m_selectedFragment.color)
			{
				case GemType.Rainbow:
					{
						AudioManager.PlayArmyCheers(0.4f);
						m_eventManager.AddEvent(new EventMedallionSpend(m_selectedFragment.cost, "Rainbow Fragment: " + m_localisation.GetString(m_selectedFragment.name)).AsEvent);
					}
					break;
				case GemType.Destructible:
				case GemType.Count:
					{
						GameLogger.LogPurchaseEvent("Black fragment: " + m_localisation.GetString(m_selectedFragment.name), "Gold spent", m_selectedFragment.cost, string.Empty);
						m_user.m_gold -= m_selectedFragment.cost;
					}
					break;
				default:
					{
						TDebug.LogWarning("A fragment of colour: " + m_selectedFragment.color + " somehow made a purchase button.");
						// Returns before unlocking, so an unexpected colour never unlocks the
						// fragment.
						return;
					}
			}

			m_purchaseGroup.SetActive(false);
			m_selectedFragButton.SetLocked(false);
			m_selectedFragment.Locked = false;
			// The save is queued only after the fragment is marked unlocked.
			m_user.QueueSave();

			// Refreshes the panel so the now unlocked fragment shows its equip state.
			FragmentClicked(m_selectedFragButton.Button);
		}

		/// <summary>
		/// When the buy button is clicked.
		/// </summary>
		void BuyClicked()
		{
			int cost = m_selectedFragment.cost;
			// Too few medallions opens the medallion shop instead of buying.
			if(m_selectedFragment.color == GemType.Rainbow && m_user.Medallions < cost)
			{
				EventManager.Instance.AddEvent(new EventCashShop(ScreenShop.ShopType.Medallions, uiEventAction.Opened).AsEvent);
			}
			else if(m_selectedFragment.color == GemType.Rainbow && m_user.PlayerPrefsPurchaseConfirmationsEnabled)
			{
				string description = string.Format(LocalisationManager.Instance.GetString("ui_confirm_fragment"), m_selectedFragment.name);
				// With confirmations on, PurchaseFragment runs only if the player confirms.
				GameManager.Instance.PurchasePopup(cost, description, PurchaseFragment, new Vector3(0f, 0f, -10f));
			}
			else
			{
				// Gold purchases are not checked here; FragmentClicked greys the buy button when
				// gold falls short.
				PurchaseFragment();
			}
		}

		/// <summary>
		/// Scrolls to position around.
		/// </summary>
		/// <param name="yPos">Y position.</param>
		void ScrollToPos(float yPos)
		{
			// Retrieve the scroll size, as well as the amount of offset we need to perform.
			float scrollSize = fragmentScroll.ContentLength;
			// Nudges the target up or down by a fixed offset depending on which half it lies in,
			// so the clicked row is not flush with an edge.
			yPos += yPos > scrollSize / 2f ? 1.25f : -1.5f;
			// With content length 20 and a click at y 12, the target becomes 13.25 and the scroll
			// value 0.6625.
			float percentage = yPos / scrollSize;

			// Stop the scroll, and scroll the area.
			StopAllCoroutines();
			// Stops any earlier scroll so two lerps do not fight over the value.
			StartCoroutine(ScrollTo(percentage, fragmentScroll));
		}

		/// <summary>
		/// Function called when any fragment object is clicked.
		/// </summary>
		void FragmentClicked(tk2dUIItem btn)
		{
			// Hold local references of the selected fragment button.
			m_selectedFragButton = btn.GetComponent<uiLibraryButton>();
			// Reads the fragment again from the manager by ID, so the detail panel reflects its
			// current state.
			m_selectedFragment = m_fragmentManager.GetFragment(m_selectedFragButton.longID);
			
			// Get the position of clicked fragment item, and scroll to that position.
			float yPos = Mathf.Abs(btn.transform.localPosition.y);
			ScrollToPos(yPos);
			
			// Always hide the purchase group.
			m_purchaseGroup.SetActive(false);
			
			// Change text.
			m_itemNameText.text = m_selectedFragment.name;
			m_itemDescriptionText.text = m_selectedFragment.description;
			m_buttonAccept.Show();
			// The accept button starts visible but greyed; only the branches below enable or hide
			// it.
			m_buttonAccept.DisableGreyOut();
			
			// Decide what to do with the button.
			if(m_selectedFragButton.IsLocked)
			{
				// Hide all extra restrictions.
				SetUnavailableReasonEnabled(false, string.Empty);
				
				// Hide equip button.
				if(m_selectedFragment.color >= GemType.Count)
				{
					// Badges can be unlocked by simply spending a resource.
					m_buttonAccept.Hide();
					// Colours at or above Count can be bought; lower colours must be unlocked
					// another way.
					m_purchaseGroup.SetActive(true);
					m_buyButton.Enable();
					
					// what can we spend it on?
					switch(m_selectedFragment.color)
					{
						case GemType.Rainbow:
						{
							m_purchaseIcon.SetSprite("Icon_Medallion");
						}
						break;
						case GemType.Destructible:
						case GemType.Count:
						{
							m_purchaseIcon.SetSprite("Icon_Coin");
							// Do we not have enough gold? GREY IT OUT!
							if(m_user.m_gold < m_selectedFragment.cost)
							{
								m_buyButton.DisableGreyOut();
							}
						}
						break;
					}
					// Formats with thousand separators, so 12500 shows as 12,500.
					m_buyButton.m_btnText.text = m_selectedFragment.cost.ToString("#,##0");
				}
				else
				{
					SetUnavailableReasonEnabled(true, "ui_fragment_unlock_exp");
				}
			}
			else
			{
				// We do not need a purchase group in this case.
				m_purchaseGroup.SetActive(false);
				
				// Turn off all disabled restrictions.
				SetUnavailableReasonEnabled(false, string.Empty);
				
				// Check if this class is not equipped, and then we show the equip button.
				if(m_equippable)
				{

					// The null check avoids dereferencing an empty loadout slot; the equipped
					// fragment keeps the accept button greyed.
					if(m_user.HeroFragmentLoadout[(int)m_selectedClass].combatFragment != null && m_selectedFragment.longID == m_user.HeroFragmentLoadout[(int)m_selectedClass].combatFragment.longID)
					{
						m_purchaseGroup.SetActive(false);
						SetUnavailableReasonEnabled(false, string.Empty);
					}
					// Enable the accept button, this is not the currently equipped fragment.
					else
					{
						m_buttonAccept.Enable();
					}
				}
			}
			
			// When equipping is not allowed, the accept button is hidden whatever the fragment
			// state.
			if(!m_equippable)
			{
				m_buttonAccept.Hide();
			}
		}

		/// <summary>
		/// Closes the pop up.
		/// </summary>
		void ClosePopUp()
		{
			ReturnButtons();
			// Lets the game save again once the popup is gone.
			m_eventManager.AddEvent(new Event(eEvent.GameCanSave));
			gameObject.SetActive(false);
			// Restores the default so the next open starts equippable unless told otherwise.
			m_equippable = true;
		}

		/// <summary>
		/// When the close button is clicked.
		/// </summary>
		protected override void OnCloseBtnClick()
		{
			EventFragmentEquipPopup uiCloseEvent = new EventFragmentEquipPopup(string.Empty, uiEventAction.Closed);
			EventManager.Instance.AddEvent(uiCloseEvent.AsEvent);

			ClosePopUp();
		}

		/// <summary>
		/// When the accept button is clicked.
		/// </summary>
		protected override void OnAcceptBtnClick()
		{
			// With nothing selected, the accept event carries an empty ID.
			string ID = m_selectedFragment != null ? m_selectedFragment.longID : string.Empty;
			EventFragmentEquipPopup uiAcceptEvent = new EventFragmentEquipPopup(ID, uiEventAction.Accepted);
			EventManager.Instance.AddEvent(uiAcceptEvent.AsEvent);

			ClosePopUp();
		}

		/// <summary>
		/// Scroll the scroll area to a position.
		/// </summary>
		/// <returns>A yield return Wait for end of frame.</returns>
		/// <param name="percent">The position to scroll to, from 0 to 1.</param>
		/// <param name="scrollArea">The area being scrolled.</param>
		IEnumerator ScrollTo(float percent, tk2dUIScrollableArea scrollArea)
		{
			float startVal = scrollArea.Value;
			float t = 0f;
			float speed = 3f;
			// At speed 3 the lerp finishes in about a third of a second, whatever the distance.
			while(t < 1f) 
			{
				t += Time.deltaTime * speed;
				scrollArea.Value = Mathf.Lerp(startVal, percent, t);
				yield return new WaitForEndOfFrame();
			}
		}
	}
}

/*
 * Confirmation popup for a medallion purchase. SetData fills in the cost and description and
 * attaches the caller's buy callback to the buy button. Buy and Cancel each post an
 * EventPurchasePopup, Accepted or Closed, for other code to act on. The attached callback is
 * remembered so that Cancel or disabling the popup can detach it again.
 */
using UnityEngine;

namespace Briteto
{
	public class uiBuyPopup : MonoBehaviour 
	{
		public uiButton m_buyBtn = null; // buy button
		public uiButton m_cancelBtn = null; // cancel button
        public uiButton m_screenFadeBtn = null; // fade button

		public tk2dTextMesh m_costText = null; // the cost of the purchase
		public DropShadowText m_descriptionText = null; // description of the info

		public Animator m_animator = null; // animator component

		private System.Action m_onBuyClickAction = null;
		/// <summary>
		/// Holds int.MaxValue until SetData runs.
		/// </summary>
		private int m_cost = int.MaxValue;

		public int MedallionCost { get { return m_cost; } }

		private void Start()
		{
			m_buyBtn.Button.OnClick += Buy;
            m_cancelBtn.Button.OnClick += Cancel;
            m_screenFadeBtn.Button.OnClick += Cancel;
		}

		private void OnDisable()
		{
			m_buyBtn.Button.OnClick -= m_onBuyClickAction;
			m_onBuyClickAction = null;
		}

		public void SetData( int in_cost, string in_descriptionLocalised, System.Action OnBuyAction )
		{
			m_cost = in_cost;
            m_buyBtn.Button.OnClick += OnBuyAction;
            m_onBuyClickAction = OnBuyAction;
			m_descriptionText.text = in_descriptionLocalised;
            // Groups thousands, e.g. 12500 shows as 12,500.
            m_costText.text = m_cost.ToString("#,##0");

            // With fewer medallions than the cost, the buy button is greyed out and its collider
            // is switched off.
            if (User.Instance.Medallions < m_cost)
            {
                m_buyBtn.DisableGreyOut();
            }
		}

		private void Cancel()
		{
			m_buyBtn.Button.OnClick -= m_onBuyClickAction;
			m_onBuyClickAction = null;

			EventManager eventManager = EventManager.Instance;

			EventPurchasePopup _event = new EventPurchasePopup( uiEventAction.Closed, this );
			eventManager.AddEvent( _event.AsEvent );
		}

		private void Buy()
		{
			EventManager eventManager = EventManager.Instance;
		
			EventPurchasePopup _event = new EventPurchasePopup( uiEventAction.Accepted, this );
			eventManager.AddEvent( _event.AsEvent );
		}
	}
}

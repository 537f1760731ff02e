/*
 * Base for popup menus. Awake caches the user, event, pool and localisation singletons. Start
 * localises the title and routes the close and accept buttons to virtual handlers that subclasses
 * override.
 */
using UnityEngine;

namespace Briteto
{
	public class uiPopupMenu : MonoBehaviour
	{
		public uiButton m_buttonClose;
		public uiButton m_buttonAccept;
		public DropShadowText m_menuTitleText;
		public DropShadowText m_itemNameText;
		public tk2dTextMesh m_itemDescriptionText;
		public tk2dUIItem m_content2DUIParent;
		public Transform m_contentParent;
		public tk2dUIScrollableArea m_scrollArea;
		public tk2dTextMesh m_unavailableReasonText;
		public GameObject m_screenFade;

		public string m_menuTitleString = string.Empty;

		protected User m_user;
		protected EventManager m_eventManager;
		protected PoolManager m_poolManager;
		protected LocalisationManager m_localisation;

		void Awake()
		{
			m_user = User.Instance;
			m_eventManager = EventManager.Instance;
			m_poolManager = PoolManager.Instance;
			m_localisation = LocalisationManager.Instance;
		}

		/// <summary>
		/// Start reads the localisation reference cached in Awake, so it depends on Awake having
		/// run first, as Unity orders them.
		/// </summary>
		protected virtual void Start()
		{
			m_menuTitleText.text = m_localisation.GetString(m_menuTitleString);
			m_buttonClose.Button.OnClick += OnCloseBtnClick;
			m_buttonAccept.Button.OnClick += OnAcceptBtnClick;
		}

		/// <summary>
		/// Hiding only deactivates the label and keeps its old text. The string code is looked up
		/// only when showing.
		/// </summary>
		protected virtual void SetUnavailableReasonEnabled(bool enabled, string reasonStringCode = "")
		{
			m_unavailableReasonText.gameObject.SetActive(enabled);
			if(enabled)
			{
				m_unavailableReasonText.text = m_localisation.GetString(reasonStringCode);
			}
		}

		protected virtual void OnCloseBtnClick()
		{

		}

		protected virtual void OnAcceptBtnClick()
		{

		}
	}
}

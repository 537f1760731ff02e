using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Pooled message dialog with one, two or three buttons; every button also closes and returns
	/// it to the pool.
	/// </summary>
	public class uiPopupMessage : MonoBehaviour
	{
		public tk2dTextMesh m_body;
		public DropShadowText m_title;
		public uiButton m_acceptButton;
		public uiButton m_extraButton;
		public uiButton m_cancelButton;
		public uiButton m_fadeButton;

		public string m_bodyText = string.Empty;
		public string m_titleText = string.Empty;
		Vector3 m_closeBtnPos;
		Vector3 m_acceptBtnPos;
		Vector3 m_extraBtnPos;

		public Vector3 m_singleButtonLocalPosition = Vector3.zero;
		public Vector3 m_triButtonLocalPosition = Vector3.zero;

		bool m_initialised = false;


		public static string PoolObjectName = "uiPopupMessage";

		void Awake()
		{
			// Positions are stored once so Reset can restore them after layouts move the buttons.
			m_closeBtnPos = m_cancelButton.gameObject.transform.localPosition;
			m_acceptBtnPos = m_acceptButton.gameObject.transform.localPosition;
			m_extraBtnPos = m_extraButton.gameObject.transform.localPosition;
		}

		void Start()
		{
			// No need to initialise again if it has already been called.
			if(m_initialised == true)
			{
				return;
			}

			if(m_acceptButton != null)
			{
				// Reset adds these same Close handlers and sets m_initialised, so once Initialise
				// has run this block is skipped.
				m_acceptButton.Button.OnClick += Close;
			}
			if(m_extraButton != null)
			{
				m_extraButton.Button.OnClick += Close;
			}
			if(m_cancelButton != null)
			{
				m_cancelButton.Button.OnClick += Close;
			}
			if(m_fadeButton != null)
			{
				m_fadeButton.Button.OnClick += Close;
			}

			m_initialised = true;
		}
		
		/*
		 * A pool friendly way to initialise the pop up windows, visible buttons when initialising using the 3 parameter initialise below are ;
		 * Accept button when using 3 parameters (text, body and accept function).
		 * Cancel button when using 4 parameters (text, body, accept function and cancel function).
		 * 
		 * If you are looking to change which buttons are available for the window, use the other initialise functions.
		 */
		public void Initialise(string titleText, string bodyText, System.Action fnAccept, System.Action fnCancel = null)
		{
			// Reset the state.
			Reset();
			
			m_body.text = bodyText;
			m_title.text = titleText;

			if(m_acceptButton != null)
			{
				if(fnAccept != null)
				{
					m_acceptButton.Button.OnClick += fnAccept;
				}
				m_acceptButton.Enable();
				m_acceptButton.Show();

				// If there is no cancel function.
				if(fnCancel == null)
				{
					// With only an accept button, it moves to the single-button spot.
					m_acceptButton.gameObject.transform.localPosition = m_singleButtonLocalPosition;
				}
			}

			if(m_cancelButton != null)
			{
				if(fnCancel != null)
				{
					m_cancelButton.Enable();
					m_cancelButton.Show();
					m_cancelButton.Button.OnClick += fnCancel;
				}
				else
				{
					m_cancelButton.Hide();
					m_cancelButton.Disable();
				}
			}

			// Always hide these, no matter what.
			m_extraButton.Hide();
			m_extraButton.Disable();

			if(m_fadeButton != null)
			{
				if(fnCancel != null)
				{
					m_fadeButton.Enable();
					// With no cancel action, tapping the fade area runs the accept action; with
					// neither, it only closes.
					m_fadeButton.Button.OnClick += fnCancel;
				}
				else if(fnAccept != null)
				{
					m_fadeButton.Button.OnClick += fnAccept;
				}
			}
		}
		
		/*
		 * A pool friendly way to initialise the pop up windows, visible buttons when initialising using the 3 parameter initialise below are ;
		 * Accept button when using 3 parameters (text, body and accept function).
		 * Cancel button when using 4 parameters (text, body, accept function and cancel function).
		 * 
		 * If you are looking to change which buttons are available for the window, use the other initialise functions.
		 */
		public void Initialise(string titleText, string bodyText, bool hideButtons, System.Action fnAccept = null, System.Action fnCancel = null)
		{
			// Reset the state.
			Reset();
			
			m_body.text = bodyText;
			m_title.text = titleText;
			
			if(m_acceptButton != null)
			{
				if(hideButtons)
				{
					m_acceptButton.Disable();
					m_acceptButton.Hide();
				}
				else
				{
					m_acceptButton.Enable();
					m_acceptButton.Show();
					if(fnAccept != null)
					{
						m_acceptButton.Button.OnClick += fnAccept;
					}
					
					// If there is no cancel function.
					if(fnCancel == null)
					{
						m_acceptButton.gameObject.transform.localPosition = m_singleButtonLocalPosition;
					}
				}
			}
			
			if(m_cancelButton != null)
			{
				if(hideButtons || fnCancel == null)
				{
					m_cancelButton.Hide();
					m_cancelButton.Disable();
				}
				else if(fnCancel != null)
				{
					m_cancelButton.Enable();
					m_cancelButton.Show();
					m_cancelButton.Button.OnClick += fnCancel;
				}
			}
			
			// Always hide these, no matter what.
			m_extraButton.Hide();
			m_extraButton.Disable();
			
			if(m_fadeButton != null)
			{				
				if(hideButtons)
				{
					// With buttons hidden, tapping outside does nothing, since Close is cleared as
					// well.
					m_fadeButton.Button.ClearOnClickEvents();
				}
				else if(fnCancel != null)
				{
					m_fadeButton.Enable();
					m_fadeButton.Button.OnClick += fnCancel;
				}
				else if(fnAccept != null)
				{
					m_fadeButton.Enable();
					m_fadeButton.Button.OnClick += fnAccept;
				}
			}
		}
		
		/*
		 * A pool friendly way to initialise the pop up windows, all buttons are visible when using this function.
		 */
		public void Initialise(string titleText, string bodyText, string btn1, string btn2, string btn3, System.Action fnAccept, System.Action fnCancel, System.Action fnExtra)
		{
			// Reset the state.
			Reset();
			
			// Initialise our outlying variables.
			m_body.text = bodyText;
			m_title.text = titleText;

			// Set the button dimensions for three buttons.
			float width = 320f;
			float height = 180f;
			// For all We Care
			m_acceptButton.Enable();
			m_acceptButton.Show();
			// Wider buttons for three labels; Reset restores 190 by 190.
			m_acceptButton.m_baseSprite.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(width, height);
			// Manually Set the Button Text
			m_acceptButton.m_btnText.text = btn1;
			m_acceptButton.m_symbol.gameObject.SetActive(false);
			// Apply the function.
			m_acceptButton.Button.OnClick += fnAccept;
			// Move this left
			m_acceptButton.gameObject.transform.localPosition = new Vector3(m_triButtonLocalPosition.x * -1f, m_triButtonLocalPosition.y, m_triButtonLocalPosition.z); 
			// For all They Are
			m_cancelButton.Enable();
			m_cancelButton.Show();
			m_cancelButton.m_baseSprite.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(width, height);
			// Manually Set the Button Text
			m_cancelButton.m_btnText.text = btn2;
			m_cancelButton.m_symbol.gameObject.SetActive(false);
			// Apply the function.
			m_cancelButton.Button.OnClick += fnCancel;
			// Move this to centre
			m_cancelButton.gameObject.transform.localPosition = m_singleButtonLocalPosition;

			// Oh there's one more
			m_extraButton.Enable();
			m_extraButton.Show();
			m_extraButton.m_baseSprite.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(width, height);
			// Manually Set the Button Text
			m_extraButton.m_btnText.text = btn3;
			m_extraButton.m_symbol.gameObject.SetActive(false);
			// Apply the function.
			m_extraButton.Button.OnClick += fnExtra;
			// Move this right
			m_extraButton.gameObject.transform.localPosition = m_triButtonLocalPosition;

			// For all We See
			m_fadeButton.Enable();
			// Tapping outside counts as cancel.
			m_fadeButton.Button.OnClick += fnCancel;
		}

		void Close()
		{
			Reset();

			// Reset runs before returning to the pool so no caller callbacks remain attached.
			PoolManager.Instance.Return(gameObject);
		}

		/// <summary>
		/// Clears every button's handlers and leaves Close as the only one, so callbacks never pile
		/// up between uses.
		/// </summary>
		void Reset()
		{
			// Accept button.
			m_acceptButton.Button.ClearOnClickEvents();
			m_acceptButton.Button.OnClick += Close;
			m_acceptButton.gameObject.transform.localPosition = m_acceptBtnPos;
			
			// Extra Button.
			m_extraButton.Button.ClearOnClickEvents();
			m_extraButton.Button.OnClick += Close;
			m_extraButton.gameObject.transform.localPosition = m_extraBtnPos;
			
			// Cancel button.
			m_cancelButton.Button.ClearOnClickEvents();
			m_cancelButton.Button.OnClick += Close;
			m_cancelButton.gameObject.transform.localPosition = m_closeBtnPos;

			// Reset dimensions.
			m_acceptButton.m_baseSprite.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(190f, 190f);
			m_cancelButton.m_baseSprite.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(190f, 190f);
			m_extraButton.m_baseSprite.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(190f, 190f);
			
			// Manually Reset the Button Text
			m_acceptButton.m_btnText.text = string.Empty;
			m_cancelButton.m_btnText.text = string.Empty;
			m_extraButton.m_btnText.text = string.Empty;
			
			// Because we needed to use 3 buttons, we removed the symbols to accomodate they usefulness, this puts them back.
			m_acceptButton.m_symbol.gameObject.SetActive(true);
			m_cancelButton.m_symbol.gameObject.SetActive(true);
			m_extraButton.m_symbol.gameObject.SetActive(true);
			
			// Fade button.
			m_fadeButton.Button.ClearOnClickEvents();
			m_fadeButton.Button.OnClick += Close;

			// Make sure we don't re-initialise, this will stomp on the values we need to initialise.
			m_initialised = true;
		}

		public static GameObject CreatePopupMessage(string title, string body, Vector3 position, System.Action fnAccept = null, System.Action fnCancel = null)
		{
			// The pool may return null; callers then get null and no dialog is set up.
			GameObject go = PoolManager.Instance.Get(PoolObjectName);
			if(go != null)
			{
				go.transform.position = position;
				go.GetComponent<uiPopupMessage>().Initialise(title, body, fnAccept, fnCancel);
			}
			return go;
		}

		public static GameObject CreatePopupMessage(string title, string body, Vector3 position, bool hideButtons, System.Action fnAccept = null, System.Action fnCancel = null)
		{
			GameObject go = PoolManager.Instance.Get(PoolObjectName);
			if(go != null)
			{
				go.transform.position = position;
				go.GetComponent<uiPopupMessage>().Initialise(title, body, hideButtons, fnAccept, fnCancel);
			}
			return go;
		}
		
		public static GameObject CreatePopupMessage(string title, string body, Vector3 position, string b1, string b2, string b3, System.Action fnAccept, System.Action fnCancel, System.Action fnExtra)
		{
			GameObject go = PoolManager.Instance.Get(PoolObjectName);
			if(go != null)
			{
				go.transform.position = position;
				go.GetComponent<uiPopupMessage>().Initialise(title, body, b1, b2, b3, fnAccept, fnCancel, fnExtra);
			}
			return go;
		}

		public static void DestroyMessage(GameObject in_popupMessage)
		{
			PoolManager.Instance.Return(in_popupMessage);
		}
	}
}

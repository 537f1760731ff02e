using UnityEngine;

/// <summary>
/// A blocking error message (title and body) over everything; with its button shown, the button
/// closes it.
/// </summary>
public class uiErrorMessage : MonoBehaviour
{
	public static uiErrorMessage Instance { get; private set; }

	public GameObject m_content = null;
	public DropShadowText m_title = null;
	public tk2dTextMesh m_body = null;
	public uiButton m_closeButton = null;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		m_closeButton.Button.OnClick += Hide;
		m_content.SetActive( false );
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	public void Show( string title, string body, bool closable )
	{
		m_title.text = title;
		m_body.text = body;
		m_content.SetActive( true );

		if( closable )
		{
			m_closeButton.Show();
			m_closeButton.Enable();
		}
		else
		{
			m_closeButton.Hide();
		}
	}

	private void Hide()
	{
		m_content.SetActive( false );
	}
}

using UnityEngine;
using Briteto;

/// <summary>
/// Shows the tooltips asked for with EventShowTooltip: the text (a localisation code or text
/// already localised) at the given place, for m_displayTime seconds; a new one replaces the shown
/// one.
/// </summary>
public class TooltipManager : MonoBehaviour
{
	public static TooltipManager Instance { get; private set; }

	public GameObject m_tooltip = null;
	public tk2dTextMesh m_text = null;
	public float m_displayTime = 2f;

	private EventManager m_eventManager = null;
	private float m_hideTime = 0f;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		m_eventManager = EventManager.Instance;
		m_tooltip.SetActive( false );
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void Update()
	{
		while( m_eventManager.HasEvent( eEvent.ShowTooltip, GetInstanceID() ) )
		{
			EventShowTooltip tooltip = (EventShowTooltip)m_eventManager.NextEvent( eEvent.ShowTooltip, GetInstanceID() );

			// A code with no entry comes back lower-cased: text already localised shows as given.
			string text = LocalisationManager.Instance.GetString( tooltip.m_text );
			m_text.text = text == tooltip.m_text.ToLower() ? tooltip.m_text : text;
			m_tooltip.transform.position = tooltip.m_position;
			m_tooltip.SetActive( true );
			m_hideTime = Time.unscaledTime + m_displayTime;
		}

		if( m_tooltip.activeSelf && Time.unscaledTime >= m_hideTime )
		{
			m_tooltip.SetActive( false );
		}
	}
}

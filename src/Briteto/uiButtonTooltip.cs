/*
 * Button that, after the base click handling, queues a tooltip event carrying its spawn position
 * and localisation code for another handler to show.
 */
using UnityEngine;

namespace Briteto
{
	public class uiButtonTooltip : uiButton 
	{
		public Vector3 m_tooltipSpawnPosition = Vector3.zero; // where to spawn
		public string m_tooltipLocalisationCode = string.Empty; // what to display
	
		public uiButtonTooltip()
		: base()
		{
		
		}
		
		protected override void ButtonClicked()
		{
			base.ButtonClicked();
		
			EventShowTooltip _event = new EventShowTooltip( m_tooltipSpawnPosition, m_tooltipLocalisationCode );
			m_eventManager.AddEvent( _event.AsEvent );
		}
	}
}

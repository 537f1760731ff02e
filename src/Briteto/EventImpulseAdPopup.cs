using System;

namespace Briteto
{
	/// <summary>
	/// Offers a rewarded ad; m_onFinished gets the ad's result, m_onDeclined runs when the offer is
	/// turned down.
	/// </summary>
	public class EventImpulseAdPopup : Event
	{
		public string m_title;
		public string m_message;
		public Action<UnityAdsHelper.AdResult> m_onFinished;
		public Action m_onDeclined;

		public EventImpulseAdPopup(string in_title, string in_message, Action<UnityAdsHelper.AdResult> in_onFinished, Action in_onDeclined) : base(eEvent.ImpulseAdPopup)
		{
			m_title = in_title;
			m_message = in_message;
			m_onFinished = in_onFinished;
			m_onDeclined = in_onDeclined;
		}
	}
}

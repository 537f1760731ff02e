using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Asks AudioManager to play, stop, pause ... the audio event named m_eventName, optionally
	/// placed at a transform and with parameters overriding the event's own.
	/// </summary>
	public class EventAudio : Event
	{
		public enum AudioAction
		{
			Play,
			SetParams,
			Stop,
			Pause,
			Resume,
			StealLowerPrioritySource,
			PrepareAudioClips,
		}

		public string m_eventName;
		public AudioAction m_action;
		public Transform m_parentTransform;
		public AudioParams m_overrideParams;

		public EventAudio(string in_eventName) : base(eEvent.Audio)
		{
			m_eventName = in_eventName;
			m_action = AudioAction.Play;
		}

		/// <summary>
		/// Also the overload `new EventAudio(name, null)` picks: it needs no default argument, while
		/// the Transform overload below does, so a bare null means "no parameters" (and no parent).
		/// </summary>
		public EventAudio(string in_eventName, AudioParams in_params) : base(eEvent.Audio)
		{
			m_eventName = in_eventName;
			m_action = AudioAction.Play;
			m_overrideParams = in_params;
		}

		public EventAudio(string in_eventName, Transform in_parentTransform, AudioParams in_params = null) : base(eEvent.Audio)
		{
			m_eventName = in_eventName;
			m_action = AudioAction.Play;
			m_parentTransform = in_parentTransform;
			m_overrideParams = in_params;
		}

		public EventAudio(string in_eventName, AudioAction in_action, AudioParams in_params = null) : base(eEvent.Audio)
		{
			m_eventName = in_eventName;
			m_action = in_action;
			m_overrideParams = in_params;
		}

		/// <summary>
		/// The same audio event with another action.
		/// </summary>
		public EventAudio(EventAudio in_copy, AudioAction in_action) : base(eEvent.Audio)
		{
			m_eventName = in_copy.m_eventName;
			m_action = in_action;
			m_parentTransform = in_copy.m_parentTransform;
			m_overrideParams = in_copy.m_overrideParams;
		}
	}
}

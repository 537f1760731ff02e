// Plain stand-in for Unity's engine: AudioSource and AudioClip as holders with the least time logic. Nothing is
// heard. A source plays its clip for the clip's length (a placeholder lasts 1 s), on real (unscaled) time as
// Unity's audio does; a looping source plays until stopped.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class AudioSource : Behaviour
	{
		internal static readonly List<AudioSource> s_live = new List<AudioSource>();

		[System.NonSerialized] bool m_playing;
		[System.NonSerialized] bool m_paused;
		[System.NonSerialized] float m_time;

		public AudioSource()
		{
			s_live.Add(this);
		}

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		public bool isPlaying { get { return m_playing && !m_paused; } }

		// Seconds into the clip.
		public float time { get { return m_time; } set { m_time = value; } }

		// Starts the clip from its beginning; a paused source goes on from where it was.
		public void Play()
		{
			if (clip == null) return;
			if (!m_paused) m_time = 0f;
			m_playing = true;
			m_paused = false;
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_time = 0f;
		}

		public void Pause()
		{
			if (m_playing) m_paused = true;
		}

		// Unity stops a source whose object or component is switched off.
		internal override void OnEngineActive(bool active)
		{
			if (!active) Stop();
		}

		internal static void StepAll(float unscaledDt)
		{
			s_live.RemoveAll(s => s.m_destroyed);
			foreach (AudioSource s in s_live)
				if (s.isPlaying && s.isActiveAndEnabled) s.Advance(unscaledDt);
		}

		void Advance(float dt)
		{
			float len = clip != null ? clip.length : 0f;
			m_time += dt * Mathf.Abs(pitch);
			if (m_time < len) return;
			if (loop && len > 0f) m_time %= len;
			else Stop();
		}
	}

	public partial class AudioClip : Object
	{
		// Seconds; a placeholder clip is one second of silence.
		public float length { get; } = 1f;
	}
}

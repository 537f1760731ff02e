using UnityEngine;
using Briteto;

/// <summary>
/// Plays one music track at a time: a new track stops the one playing. The tracks are audio
/// events ("Music/BattleWin" ...) played by the AudioManager.
/// </summary>
public class MusicManager : MonoBehaviour
{
	public static MusicManager Instance { get; private set; }

	private string m_currentTrack = string.Empty;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	/// <summary>
	/// Asking for the track already playing changes nothing.
	/// </summary>
	public void PlayMusic(string track)
	{
		if (track == m_currentTrack)
			return;

		EventManager eventManager = EventManager.Instance;

		if (m_currentTrack != string.Empty)
		{
			EventAudio stop = new EventAudio(m_currentTrack, EventAudio.AudioAction.Stop);
			eventManager.AddEvent(stop.AsEvent);
		}

		m_currentTrack = track;

		EventAudio play = new EventAudio(track);
		eventManager.AddEvent(play.AsEvent);
	}
}

using System.Collections.Generic;
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;

// Audio events through the player's scene: the AudioManager's packages play them on pooled sources.
public class AudioTests : SceneTest
{
	public AudioTests()
	{
		// The manager's dictionary is filled one holder a frame.
		Engine.RunSeconds(1f);
		Assert.True(AudioManager.Instance.Prepared);
	}

	[Fact]
	public void ASoundPausedDuringItsFadeInGoesOnWhenResumed()
	{
		AudioParams fade = new AudioParams();
		fade.m_fadeInTime = 2f;
		EventManager.Instance.AddEvent(new EventAudio("Music/BattleWin", fade));
		Engine.RunSeconds(0.5f);

		// The app loses the focus and gets it back, as the device tells the manager.
		AudioManager.Instance.gameObject.SendMessage("OnApplicationFocus", false, SendMessageOptions.DontRequireReceiver);
		Engine.RunFrames(2);
		AudioManager.Instance.gameObject.SendMessage("OnApplicationFocus", true, SendMessageOptions.DontRequireReceiver);
		Engine.RunSeconds(2.5f);

		Assert.Equal(0.8f, Playing("BattleWin").Single().volume, 3);
	}

	[Fact]
	public void AnArmyCheerIsSilentWhileSFXIsOff()
	{
		AudioManager.SFXEnabled = false;
		// The troll's cheer carries its own volume (0.4); the human's takes its package's.
		AudioManager.PlayArmyCheers(0.4f);
		Engine.RunFrames(2);

		List<AudioSource> cheers = Playing("FewShoutOneShot");
		Assert.Equal(2, cheers.Count);
		Assert.All(cheers, s => Assert.Equal(0f, s.volume));
	}

	[Fact]
	public void MusicTurnedBackOnPlaysAtTheMusicVolume()
	{
		EventManager.Instance.AddEvent(new EventAudio("Music/BattleWin"));
		Engine.RunFrames(2);
		AudioSource music = Playing("BattleWin").Single();

		AudioManager.MusicEnabled = false;
		Assert.Equal(0f, music.volume);
		AudioManager.MusicEnabled = true;
		Assert.Equal(AudioManager.Instance.m_musicVolume, music.volume, 3);
	}

	[Fact]
	public void StoppingAnEventStopsEachOfItsSounds()
	{
		// A click allowed three sounds at once, all three playing.
		AudioManager.Instance.m_audioEventDictionary["SFX/UI/Click"].m_maxInstances = 3;
		for (int i = 0; i < 3; i++)
			EventManager.Instance.AddEvent(new EventAudio("SFX/UI/Click"));
		Engine.RunFrames(2);
		Assert.Equal(3, Playing("Click").Count);

		EventManager.Instance.AddEvent(new EventAudio("SFX/UI/Click", EventAudio.AudioAction.Stop));
		Engine.RunFrames(2);
		Assert.Empty(Playing("Click"));
	}

	static List<AudioSource> Playing(string clip)
	{
		return Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null && s.clip.name == clip).ToList();
	}
}

// The scene made but no frame run yet: the AudioManager is awake and its Start still to come.
public class AudioBeforeStartTests : SceneTest
{
	public AudioBeforeStartTests() : base(false) { }

	[Fact]
	public void MusicSwitchedOffBeforeTheAudioManagerStartsIsTaken()
	{
		Scene.Build(null);
		AudioManager.MusicEnabled = false;
		Assert.False(AudioManager.MusicEnabled);
	}
}

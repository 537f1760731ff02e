/*
 * Holds one named audio event's settings and the pooled sources currently playing it.
 * PlayAudioEvent loads one randomly chosen clip on demand and takes a source from PoolManager.
 * When m_maxInstances sources are already playing, it steals one according to m_stealMode instead.
 * It then fills the event's AudioParams from these defaults, scaled by the group volume, and hands
 * everything to AudioSourcePackage.PlayAudioClips. Each source stays in m_instances until its
 * pooled callback, OnSourcePooled, removes it, and the stop, pause, resume, free and volume calls
 * act on every tracked source. Clips cached in m_audio can be preloaded by LoadAudioClipsAsync and
 * unloaded by CleanUpUnusedAudioClips once no source remains.
 */
using System.Collections.Generic;

[System.Serializable]
public class AudioEventPackage
{
    /// <summary>
    /// Chooses what PlayAudioEvent does once m_maxInstances sources are already playing: drop the
    /// new request, or reuse the first or the last source in m_instances.
    /// </summary>
    public enum  AudioSourceStealingMode
    {
        IgnoreNewEvent,
        StealOldest,
        StealNewest
    }

    public enum AudioGroup
    {
        Music = 0,
        SFX,
        Narrator,
        Count
    }

    /// <summary>
    /// Clip cache parallel to m_audioFiles: slot i holds the clip loaded from path i, or null until
    /// it is loaded.
    /// </summary>
    private UnityEngine.AudioClip[] m_audio = null;
    /// <summary>
    /// Sources started by this package, in the order they were started, so index 0 is the oldest;
    /// entries leave through OnSourcePooled or when they are stolen.
    /// </summary>
    private List<AudioSourcePackage> m_instances = new List<AudioSourcePackage>();
    /// <summary>
    /// Fetched from PoolManager.Instance on the first play.
    /// </summary>
    private PoolManager m_poolManager = null;

    //Variables that all events have regardless of type.
    public string[] m_audioFiles = new string[0];
    public string m_eventName = string.Empty;
    public int m_maxInstances = 1;

    //variables that can be used by all event types.
    public bool m_loop = false;
    public float m_volume = 1f;
    public float m_volumeVariance = 0f;
    public float m_pitch = 1f;
    public float m_pitchVariance = 0f;
    public float m_fadeInTime = 0f;
    public float m_fadeOutTime = 0f;
    public int m_priority = 128;
    public AudioEventPackage.AudioSourceStealingMode m_stealMode = AudioSourceStealingMode.IgnoreNewEvent;

    public AudioEventPackage.AudioGroup m_audioGroup = AudioEventPackage.AudioGroup.SFX;

    /// <summary>
    /// Copies names, paths, limits and default playback params, sharing the m_audioFiles array with
    /// in_copy by reference; the clip cache and instance list start fresh, and m_priority,
    /// m_stealMode and m_audioGroup keep their initial values.
    /// </summary>
    public AudioEventPackage(AudioEventPackage in_copy)
    {
        m_audioFiles = in_copy.m_audioFiles;
        m_eventName = in_copy.m_eventName;
        m_maxInstances = in_copy.m_maxInstances;
        m_loop = in_copy.m_loop;
        m_volume = in_copy.m_volume;
        m_volumeVariance = in_copy.m_volumeVariance;
        m_pitch = in_copy.m_pitch;
        m_pitchVariance = in_copy.m_pitchVariance;
        m_fadeInTime = in_copy.m_fadeInTime;
        m_fadeOutTime = in_copy.m_fadeOutTime;
    } 

    /// <summary>
    /// Returns the cache as loaded so far: slots can be null, and the array itself is null before
    /// any load.
    /// </summary>
    public UnityEngine.AudioClip[] AudioClips
    {
        get
        {
            return m_audio;
        }
    }

    /// <summary>
    /// True while at least one started source has not yet been pooled.
    /// </summary>
    public bool HasActiveSources
    {
        get
        {
            return  m_instances != null && m_instances.Count > 0;
        }
    }

    /// <summary>
    /// Picks one path at random and returns its clip as a one-element array, loading and caching it
    /// synchronously on first use. Returns null when there are no paths and an empty array when the
    /// load fails; the failed slot stays null, so the next call tries again. Example: with three
    /// paths, Random.Range(0, 3) yields 0, 1 or 2, since the integer overload excludes the upper
    /// bound.
    /// </summary>
    private UnityEngine.AudioClip[] GetAudioClips()
    {
        if (m_audioFiles.Length == 0)
        {
            return null;
        }

        List<UnityEngine.AudioClip> audioClips = new List<UnityEngine.AudioClip>();
        if (m_audio == null)
        {
            m_audio = new UnityEngine.AudioClip[m_audioFiles.Length];
        }

        int index = UnityEngine.Random.Range(0, m_audioFiles.Length);

        if (m_audio[index] == null)
        {
            m_audio[index] = UnityEngine.Resources.Load(m_audioFiles[index]) as UnityEngine.AudioClip;
        }

        UnityEngine.AudioClip clip = m_audio[index];

        if (clip != null)
        {
            audioClips.Add(clip);
        }
        else
        {
            TDebug.LogWarning("Failed to load audio clip at " + m_audioFiles[index]);
        }

        return audioClips.ToArray();
    }

    /// <summary>
    /// Plays one instance of this event for evnt, filling evnt.m_overrideParams in place. If no
    /// source can be obtained and IgnoreNewEvent has not dropped the request, it posts a
    /// StealLowerPrioritySource event carrying evnt instead.
    /// </summary>
    public void PlayAudioEvent(Briteto.EventAudio evnt)
    {
        UnityEngine.AudioClip[] clips = GetAudioClips();

        if(clips == null || clips.Length == 0)
        {
            TDebug.LogWarning("Unable to get audio clips for audio event: " + evnt.m_eventName + ". Ignoring event...");
            return;
        }       

        AudioSourcePackage audioSource = null;

        bool ignoreEvent = false;

        if(m_poolManager == null)
        {
            m_poolManager = PoolManager.Instance;
        }

        if (m_instances == null)
        {
            m_instances = new List<AudioSourcePackage>();
        }

        // Below the limit, a fresh source comes from the pool; if the pool returns nothing,
        // audioSource stays null and the steal event below is posted. With m_maxInstances of 0 and
        // no instances, neither branch runs, which also ends in that steal event.
        if (m_instances.Count < m_maxInstances)
        {
            UnityEngine.GameObject soundObject = m_poolManager.GetAudio();

            if(soundObject)
            {
                audioSource = soundObject.GetComponent<AudioSourcePackage>();
            }
        }
        else if(m_instances.Count > 0)
        {
            switch (m_stealMode)
            {
                // The stolen source is removed here and appended again below, so it becomes the
                // newest entry.
                case AudioSourceStealingMode.StealOldest:
                    {
                        audioSource = m_instances[0];
                        m_instances.RemoveAt(0);
                    }
                    break;
                case AudioSourceStealingMode.StealNewest:
                    {
                        int index = m_instances.Count - 1;
                        audioSource = m_instances[index];
                        m_instances.RemoveAt(index);
                    }
                    break;
                case AudioSourceStealingMode.IgnoreNewEvent:
                    ignoreEvent = true;
                    break;
            }
        }

        if (audioSource)
        {
            m_instances.Add(audioSource);

            float volume = m_volume;

            // Example: m_volume 1 with variance 0.2 gives 0.8 to 1.2, and an SFX group volume of
            // 0.5 then makes it 0.4 to 0.6.
            if(m_volumeVariance > 0)
            {
                float variance = UnityEngine.Random.Range(-m_volumeVariance, m_volumeVariance);

                volume += variance;
            }

            float groupVolume = 1f;
            // Count matches no case, so it keeps a factor of 1.
            switch (m_audioGroup)
            {
                case AudioGroup.Music:
                    groupVolume = AudioManager.MusicVolume;
                    break;
                case AudioGroup.SFX:
                    groupVolume = AudioManager.SFXVolume;
                    break;
                case AudioGroup.Narrator:
                    groupVolume = AudioManager.NarratorVolume;
                    break;
            }            
            volume *= groupVolume;

            // Fields the event already set win; only fields still at -1 are filled from this
            // package, with volume already scaled by the group. A volume the event set is scaled
            // by the group too, so a muted group stays silent.
            if (evnt.m_overrideParams != null)
            {
                    if (evnt.m_overrideParams.m_volume != -1)
                    {
                        evnt.m_overrideParams.m_volume *= groupVolume;
                    }
                    UpdateOverrideParams(ref evnt.m_overrideParams,
                                         new AudioParams(volume,
                                                         m_volumeVariance, 
                                                         m_pitch,
                                                         m_pitchVariance, 
                                                         m_fadeInTime, 
                                                         m_fadeOutTime));
            }
            else
            {
                // Without event overrides, the package defaults are used as they stand; the volume
                // variance passed along has already been applied to the volume here.
                evnt.m_overrideParams = new AudioParams(volume,
                                                        m_volumeVariance,
                                                        m_pitch,
                                                        m_pitchVariance,
                                                        m_fadeInTime, 
                                                        m_fadeOutTime);

            }

            // Reset to the world origin; a source with a parent transform follows that parent on
            // each update during fades and Play.
            audioSource.transform.position = UnityEngine.Vector3.zero;
            // OnSourcePooled is passed so that the source removes itself from m_instances when it
            // is pooled.
            audioSource.PlayAudioClips(clips, evnt.m_overrideParams, m_loop, OnSourcePooled, evnt.m_parentTransform);
        }
        else if (!ignoreEvent)
        {
            Briteto.EventAudio stealEvent = new Briteto.EventAudio(evnt, Briteto.EventAudio.AudioAction.StealLowerPrioritySource);
            Briteto.EventManager.Instance.AddEvent(stealEvent.AsEvent);
        }
    }

    public void StopAudioEvent()
    {
        if(m_instances == null)
        {
            return;
        }

        // Backwards, because StopPlaying can pool a source without a fade and the pooled callback
        // then removes it from m_instances during this loop.
        for(int counter = m_instances.Count - 1; counter >= 0; --counter)
        {
            m_instances[counter].StopPlaying();
        }
    }

    public void PauseAudio()
    {
        if (m_instances == null)
        {
            return;
        }

        // Forward iteration is enough here, because pausing never pools a source.
        for (int counter = 0; counter < m_instances.Count; ++counter)
        {
            m_instances[counter].Pause();
        }
    }

    public void ResumeAudio()
    {
        if (m_instances == null)
        {
            return;
        }

        for (int counter = 0; counter < m_instances.Count; ++counter)
        {
            m_instances[counter].Resume();
        }
    }

    /// <summary>
    /// Overwrites the package defaults used by later plays; any field equal to -1 is left
    /// unchanged, and sources already playing keep their params. A null argument is ignored.
    /// </summary>
    public void SetDefaultAudioParams(AudioParams in_params)
    {
        if(in_params == null)
        {
            return;
        }

        if(in_params.m_fadeInTime != -1.0f)
        {
            m_fadeInTime = in_params.m_fadeInTime;
        }

        if(in_params.m_fadeOutTime != -1.0f)
        {
            m_fadeOutTime = in_params.m_fadeOutTime;
        }

        if (in_params.m_pitch != -1.0f)
        {
            m_pitch = in_params.m_pitch;
        }

        if (in_params.m_pitchVariance != -1.0f)
        {
            m_pitchVariance = in_params.m_pitchVariance;
        }

        if (in_params.m_volume != -1.0f)
        {
            m_volume = in_params.m_volume;
        }

        if (in_params.m_volumeVariance != -1.0f)
        {
            m_volumeVariance = in_params.m_volumeVariance;
        }
    }

    /// <summary>
    /// Fills each field of out_audioParams that is still -1 from in_audioParams and leaves every
    /// other field alone. Example: an override with pitch 1.5 and everything else at -1 keeps pitch
    /// 1.5 and takes the other five values from in_audioParams. Both arguments must be non-null.
    /// </summary>
    public static void UpdateOverrideParams(ref AudioParams out_audioParams, AudioParams in_audioParams)
    {
        if(out_audioParams.m_fadeInTime == -1)
        {
            out_audioParams.m_fadeInTime = in_audioParams.m_fadeInTime;
        }

        if(out_audioParams.m_fadeOutTime == -1)
        {
            out_audioParams.m_fadeOutTime = in_audioParams.m_fadeOutTime;
        }

        if(out_audioParams.m_pitch == -1)
        {
            out_audioParams.m_pitch = in_audioParams.m_pitch;
        }

        if(out_audioParams.m_pitchVariance == -1)
        {
            out_audioParams.m_pitchVariance = in_audioParams.m_pitchVariance;
        }

        if(out_audioParams.m_volume == -1)
        {
            out_audioParams.m_volume = in_audioParams.m_volume;
        }

        if(out_audioParams.m_volumeVariance == -1)
        {
            out_audioParams.m_volumeVariance = in_audioParams.m_volumeVariance;
        }

    }

    /// <summary>
    /// Stops and pools the oldest source at once, without a fade; its pooled callback then drops it
    /// from m_instances.
    /// </summary>
    public void FreeOldestSource()
    {
        if (m_instances == null || m_instances.Count == 0)
        {
            return;
        }

        m_instances[0].FreeAudioSource();
    }

    /// <summary>
    /// Pooled callback given to each source by PlayAudioEvent; Remove does nothing when asp is not
    /// in the list.
    /// </summary>
    public void OnSourcePooled(AudioSourcePackage asp)
    {
    	m_instances.Remove(asp);
    }

    /// <summary>
    /// Unloads every cached clip, but only while no source is tracked, so no clip in use is
    /// released; cleared slots are loaded again by the next play or by LoadAudioClipsAsync.
    /// </summary>
    public void CleanUpUnusedAudioClips()
    {
        if (m_audio != null)
        {
            if (m_instances == null || m_instances.Count == 0)

            {
                for (int i = 0, Count = m_audio.Length; i < Count; i++)
                {
                    if (m_audio[i] != null)
                    {
                        UnityEngine.Resources.UnloadAsset(m_audio[i]);
                        m_audio[i] = null;
                    }
                }
            }
        } 
    }

    public void SetCurrentAudioSourcesActive(bool active)
    {
        if(m_instances != null && m_instances.Count > 0)
        {
            int counter = m_instances.Count;
            // Any group other than Music or SFX takes the narrator volume here.
            float groupVolume = m_audioGroup == AudioGroup.Music ? AudioManager.MusicVolume
                              : m_audioGroup == AudioGroup.SFX ? AudioManager.SFXVolume : AudioManager.NarratorVolume;
            for(int i = 0; i < counter; ++i)
            {
                if (m_instances[i] != null){
                    // Restores m_volume scaled by the group, as at play time, and overwrites the
                    // source's instance volume too.
                    m_instances[i].Volume = active == true ? m_volume * groupVolume : 0.0f;                
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that loads every path not yet cached, one after another, polling each request at
    /// the end of every frame. A result that is not an AudioClip is stored as null and retried on a
    /// later call; GetAudioClips then finds the loaded clips in the cache instead of loading them
    /// synchronously.
    /// </summary>
    public System.Collections.IEnumerator LoadAudioClipsAsync()
    {
        if (m_audioFiles != null
            && m_audioFiles.Length > 0)
        {
            if (m_audio == null)
            {
                m_audio = new UnityEngine.AudioClip[m_audioFiles.Length];
            }

            var numFiles = m_audioFiles.Length;
            for (var i = 0; i < numFiles; ++i)
            {
                if (m_audio[i] == null)
                {
                    var asyncLoad = UnityEngine.Resources.LoadAsync(m_audioFiles[i]);
                    while (!asyncLoad.isDone)
                    {
                        yield return new UnityEngine.WaitForEndOfFrame();
                    }

                    m_audio[i] = asyncLoad.asset as UnityEngine.AudioClip;
                }
            }
        }
    }
}

/*
 * Plays game sound in response to audio events queued on the EventManager. Each event is looked up
 * by a slash-separated path in a dictionary of AudioEventPackage objects. On Start the manager
 * asks the PoolManager to prepare pooled audio sources, then starts a coroutine that walks its
 * child objects, registers the packages found on AudioClipPackageHolder components under path
 * keys, and destroys those children. Until that coroutine finishes, Prepared is false and Update
 * keeps only the latest event name, which is re-queued once the pool is ready. Static properties
 * expose per-group volumes and the music and SFX switches through Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Briteto;

/// <summary>
/// Per-event overrides carried by an EventAudio. Every field defaults to -1, and the parameterless
/// constructor keeps those defaults.
/// </summary>
[System.Serializable]
public class AudioParams
{
    public float m_volume = -1;
    public float m_volumeVariance = -1;

    public float m_pitch = -1;
    public float m_pitchVariance = -1;

    public float m_fadeInTime = -1;
    public float m_fadeOutTime = -1;

    public AudioParams()
    {

    }

    public AudioParams(float vol, float volVar, float pitch, float pVar, float fInT, float fOutT)
    {
        m_volume = vol;
        m_volumeVariance = volVar;

        m_pitch = pitch;
        m_pitchVariance = pVar;

        m_fadeInTime = fInT;
        m_fadeOutTime = fOutT;
    }
}

public class AudioManager : MonoBehaviour
{
    
    /// <summary>
    /// Keys are the holder's path below this manager plus the package's event name, for example
    /// "Music/Battle/Theme".
    /// </summary>
    public Dictionary<string, AudioEventPackage> m_audioEventDictionary = new Dictionary<string, AudioEventPackage>();

    public int m_numPooledAudioSourcePackages = 50;

    public bool m_musicEnabled = true;
    public bool m_sfxEnabled = true;
    public bool m_narratorEnabled = true;

    public float m_musicVolume = 0.8f;
    public float m_sfxVolume = 0.8f;
    public float m_narratorVolume = 1.0f;

    private string m_musicEventToPlay;

    /// <summary>
    /// Without an Instance, each volume reads 0.8. With one, a disabled group reads 0 and an
    /// enabled group reads its stored volume; for example, music switched off reads 0 even while
    /// m_musicVolume is 0.8.
    /// </summary>
    public static float MusicVolume { get { return Instance!=null?(Instance.m_musicEnabled == true ? Instance.m_musicVolume:0):0.8f; } }
    public static float SFXVolume { get { return Instance != null ? (Instance.m_sfxEnabled == true ? Instance.m_sfxVolume : 0) : 0.8f; } }
    public static float NarratorVolume { get { return Instance != null ? (Instance.m_narratorEnabled == true ? Instance.m_narratorVolume : 0) : 0.8f; } }

    /// <summary>
    /// The setter goes through SetAudioTypeActive, so sources of that group that are already
    /// playing switch too. With no Instance the set is ignored and the getter returns false.
    /// </summary>
    public static bool MusicEnabled
    {
        get { if(Instance!=null) return Instance.m_musicEnabled; return false; }
        set 
        { 
            if(Instance != null)
            {
                Instance.m_musicEnabled = value;
                Instance.SetAudioTypeActive(AudioEventPackage.AudioGroup.Music, value);
            }
        }
    }
    public static bool SFXEnabled
    {
        get { if (Instance != null) return Instance.m_sfxEnabled; return false; }
        set 
        { 
            if(Instance != null)
            {
                Instance.m_sfxEnabled = value;
                Instance.SetAudioTypeActive(AudioEventPackage.AudioGroup.SFX, value);
            }
        }
    }

    private EventManager m_eventManager;
    private PoolManager m_poolManager;

    /// <summary>
    /// Set at the start of FillAudioClipDictionary and cleared only after the pool is ready. Before
    /// Start runs it is false, so Prepared reads true while the dictionary is still empty.
    /// </summary>
    private bool m_dictionaryLock = false;

    public bool Prepared { get { return !m_dictionaryLock; } }

    public static AudioManager Instance { get; private set; }

    void Awake()
    {
        // Set in Awake so that other scripts can reach it from their own Start.
        Instance = this;
    }

	void Start()
    {
        m_eventManager = EventManager.Instance;
        m_poolManager = PoolManager.Instance;

        // Pool preparation is skipped when no PoolManager exists.
        if (m_poolManager)
            m_poolManager.PrepareAudioPool(@"AudioSourcePackage", m_numPooledAudioSourcePackages);

        // The coroutine builds key prefixes relative to this same transform, so the walk and the
        // prefix loop must share it.
        StartCoroutine(FillAudioClipDictionary(this.transform));

        m_sfxEnabled = true;
        m_musicEnabled = true;
	}

    void Update()
    {
        UpdateEvents();
    }

    void OnDestroy()
    {
        StopAllCoroutines();
        m_poolManager.CleanUpAudioPool();
    }

    void OnApplicationFocus(bool focus)
    {
        // Focus changes are ignored while the dictionary is being filled.
        if (!Prepared || m_audioEventDictionary == null)
            return;
        if (focus)
            ResumeAllAudio();
        else PauseAllAudio();
    }

    void UpdateEvents()
    {
        // Without an EventManager no events are read this frame; the lookup is retried on the next
        // Update.
        if (m_eventManager == null)
        {
            m_eventManager = EventManager.Instance;
            return;
        }

        // Drains every audio event addressed to this instance each frame.
        while (m_eventManager.HasEvent(eEvent.Audio, GetInstanceID()))
        {
            EventAudio currentEvent = m_eventManager.NextEvent(eEvent.Audio, GetInstanceID()) as EventAudio;

            // An unnamed event ends processing for this frame, and events behind it wait for the
            // next Update.
            if (currentEvent.m_eventName == string.Empty || currentEvent.m_eventName == null)
            {
                TDebug.LogWarning("Passed in audio event with no name");
                return;
            }

            // While filling, only the event's name is kept and the loop ends. A later event
            // overwrites the name, and its action and params are not kept; FillAudioClipDictionary
            // re-queues the name as a new EventAudio with null params.
            if (m_dictionaryLock)
            {
                m_musicEventToPlay = currentEvent.m_eventName;
                return;
            }

            AudioEventPackage aep;
            m_audioEventDictionary.TryGetValue(currentEvent.m_eventName, out aep);

            if (aep != null)
            {
                switch (currentEvent.m_action)
                {
                    case EventAudio.AudioAction.Play:
                        aep.PlayAudioEvent(currentEvent); break;
                    case EventAudio.AudioAction.SetParams:
                        aep.SetDefaultAudioParams(currentEvent.m_overrideParams); break;
                    case EventAudio.AudioAction.Stop:
                        aep.StopAudioEvent(); break;
                    case EventAudio.AudioAction.Pause:
                        aep.PauseAudio(); break;
                    case EventAudio.AudioAction.Resume:
                        aep.ResumeAudio(); break;
                    case EventAudio.AudioAction.StealLowerPrioritySource:
                        StealAudioSourceFromLowerPriorityEvent(aep, currentEvent);
                        break;
                    case EventAudio.AudioAction.PrepareAudioClips:
                        StartCoroutine(aep.LoadAudioClipsAsync());
                        break;
                }
            }
            else
            {
                TDebug.LogWarning("No Audio Event Package for event " + currentEvent.m_eventName + " found");
            }
        }
    }

    public static void PlayArmyCheers(float trollCheerVolume = 0.4f)
    {
        EventManager EM = EventManager.Instance;

        if (EM == null)
        {
            TDebug.LogWarning("Unable to play ArmyCheers, could not get EventMan");
            return;
        }

        EM.AddEvent(new EventAudio("Dialog/Battle/Human/FewShoutOneShot", null));
        AudioParams armyParams = new AudioParams();
        armyParams.m_volume = trollCheerVolume;
        EM.AddEvent(new EventAudio("Dialog/Battle/Troll/FewShoutOneShot", armyParams));
    }

    //Try to take an AudioSource from a lower priority event
    void StealAudioSourceFromLowerPriorityEvent(AudioEventPackage aep, EventAudio evnt)
    {
        // Only events with a priority above 0 may steal. The search picks the active package with
        // the smallest priority strictly below this one's. For example, with priority 3 and active
        // packages at 2 and 1, the package at 1 frees its oldest source. When no lower active
        // package exists, the event is not played.
        int lowestPriority = aep.m_priority;

        if (lowestPriority > 0)
        {
            int nextPriority = int.MaxValue;
            int currPriority = 0;
            AudioEventPackage targetAep = null;

            //Search through all playing events & find one that's lower priority
            foreach (KeyValuePair<string, AudioEventPackage> kvp in m_audioEventDictionary)
            {
                if (!kvp.Value.HasActiveSources)
                {
                    continue;
                }

                currPriority = kvp.Value.m_priority;
                
                //Is current lower priority?
                if (currPriority < lowestPriority && currPriority < nextPriority)
                {
                    nextPriority = currPriority; //set next priority to lowest priority found
                    targetAep = kvp.Value;
                    
                    if(nextPriority == 0) break; //swiped the lowest priority, break
                }

            }

            if (targetAep != null)
            {
                targetAep.FreeOldestSource();
                aep.PlayAudioEvent(evnt);
            }
        }

    }

    public void CleanUpUnusedAudioClipAssets()
    {
        StartCoroutine(CleanUpAudioClipsCoroutine());
    }

    /// <summary>
    /// Switches the sources of every package in the group and stores the flag. For a group other
    /// than Music or SFX, only the sources change and no flag is stored.
    /// </summary>
    public void SetAudioTypeActive(AudioEventPackage.AudioGroup audioType, bool active)
    {
        AudioEventPackage aep = null;

        foreach (KeyValuePair<string, AudioEventPackage> kvp in m_audioEventDictionary)
        {
            aep = kvp.Value;

            if (aep.m_audioGroup == audioType)
            {
                aep.SetCurrentAudioSourcesActive(active);

                
            }
        }

        if (audioType == AudioEventPackage.AudioGroup.Music)
            m_musicEnabled = active;
        else if (audioType == AudioEventPackage.AudioGroup.SFX)
            m_sfxEnabled = active;
    }

    public bool IsEventActive(string audioEvent)
    {
        // An unknown key logs a warning and returns false instead of throwing.
        if (!m_audioEventDictionary.ContainsKey(audioEvent))
        {
            TDebug.LogWarning(audioEvent + " does not exist in audio dictionary");
            return false;
        }

        AudioEventPackage aep = m_audioEventDictionary[audioEvent];
        return aep.HasActiveSources;
    }

    void PauseAllAudio()
    {
        foreach (AudioEventPackage aep in m_audioEventDictionary.Values)
        {
            aep.PauseAudio();
        }
    }

    void ResumeAllAudio()
    {
        foreach (AudioEventPackage aep in m_audioEventDictionary.Values)
        {
            aep.ResumeAudio();
        }
    }


    IEnumerator FillAudioClipDictionary(Transform in_transform) // Goes all the way down the tree for finding all the audio clips
    {
        // The lock is taken before anything else, so events arriving from here on are deferred.
        m_dictionaryLock = true;

        if (in_transform == null)
        {
            yield break;
        }

        if (m_audioEventDictionary == null)
            m_audioEventDictionary = new Dictionary<string, AudioEventPackage>();
        else m_audioEventDictionary.Clear();

            
        float startTime = Time.realtimeSinceStartup;
        float childStartTime = 0;

        Transform transformCache = transform;

        // Children are visited from last to first, so the children destroyed at the end of each
        // pass do not shift the indices still to be visited.
        for (int j = in_transform.childCount - 1; j >= 0; --j)
        {
            Transform child = in_transform.GetChild(j);
            // The search includes the child itself as well as its descendants.
            AudioClipPackageHolder[] acpHolders = child.GetComponentsInChildren<AudioClipPackageHolder>();
            int aclength = acpHolders.Length;

            for (int i = 0; i < aclength; ++i)
            {
                childStartTime = Time.realtimeSinceStartup;

                AudioClipPackageHolder holder = acpHolders[i];
                Transform parent = holder.transform;
                string keyPrefix = string.Empty;

                // For a holder on "Battle" under "Music" under this manager, the prefix grows to
                // "Battle/" and then to "Music/Battle/". The loop needs the holder to lie below
                // this manager's transform, which holds because Start passes this.transform.
                do // Works from bottom up, to get keyPrefix
                {
                    keyPrefix = parent.name + "/" + keyPrefix;
                    parent = parent.parent;
                }
                while (parent != transformCache);

                int clipsLength = holder.m_audioClipPackages.Length;
                for (int k = 0; k < clipsLength; ++k)
                {
                    AudioEventPackage acp = holder.m_audioClipPackages[k]; //Important, do not populate the audio event packages with assets on start up

                    string key = keyPrefix + acp.m_eventName;
                    // Dictionary.Add throws ArgumentException if two packages produce the same
                    // key.
                    m_audioEventDictionary.Add(key, acp); //This name has been set from the editor
                }

                if (Settings.Instance.m_logAudioMessages)
                {
                    TDebug.Log("Child (" + in_transform.GetChild(j).name + ") took " + (Time.realtimeSinceStartup - childStartTime) * 1000 + " mseconds");
                }

                // Yielding once per holder spreads the registration work over several frames.
                yield return null;
            }

            // Only children that held at least one holder are destroyed, after their packages have
            // been registered.
            if (aclength > 0)
                Destroy(child.gameObject);
        }

        if (Settings.Instance.m_logAudioMessages)
        {
            TDebug.Log("Total time taken to fill audio clip package dictionary: " + (Time.realtimeSinceStartup - startTime) + " seconds");
        }

        // Events stay deferred until the pooled sources exist, so nothing tries to play without a
        // source.
        while (!m_poolManager.AudioPoolReady)
        {
            if (Settings.Instance.m_logAudioMessages)
                TDebug.Log("Waiting for AudioPool to be ready");

            yield return new WaitForEndOfFrame();
        }

        m_dictionaryLock = false;

        // Replays the last event name that arrived while locked.
        if (m_musicEventToPlay != null)
        {
            EventAudio newEvent = new EventAudio(m_musicEventToPlay, null);
            m_eventManager.AddEvent(newEvent);
            m_musicEventToPlay = null;
        }
    }

    IEnumerator CleanUpAudioClipsCoroutine()
    {
        float fStartTime = Time.realtimeSinceStartup;

        // Cleans one package per frame before asking Unity to unload assets that are no longer
        // referenced.
        foreach (KeyValuePair<string, AudioEventPackage> entry in m_audioEventDictionary)
        {
            entry.Value.CleanUpUnusedAudioClips();
            yield return new WaitForEndOfFrame();
        }

        // Unloading runs asynchronously, and the coroutine polls it each frame until it reports
        // done.
        AsyncOperation audioProgress = Resources.UnloadUnusedAssets();
        while (!audioProgress.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        if (Settings.Instance.m_logAudioMessages)
        {
            TDebug.Log("Time taken to clean up unused audio clips: " + (Time.realtimeSinceStartup - fStartTime) + @"s");
        }
    }

}

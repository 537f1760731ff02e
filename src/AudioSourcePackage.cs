/*
 * Drives one pooled AudioSource through a small state machine. PlayAudioClips sets the clip, pitch
 * and loop and enters FadeIn or Play; Update advances a per-state timer and runs the current
 * state's ramp or end check; StopPlaying moves to FadeOut or straight to Pooled. Entering Pooled
 * calls the owner's callback, so AudioEventPackage drops the source from its list, then hands the
 * GameObject back to PoolManager. Pause and Resume save and restore the state and its timer, while
 * m_instanceVolume is the target level that fades ramp to and from.
 */
using UnityEngine;  

public class AudioSourcePackage : MonoBehaviour
{
    enum eAudioState
    {
        Play,
        Pause,
        FadeIn,
        FadeOut,
        Duck,
        Pooled,
        Count = Pooled,
    }

    public delegate void AudioSourcePackagePooledCallback(AudioSourcePackage asp);

    private AudioSource m_audioSource;
    private AudioParams m_audioParams = new AudioParams();
    private AudioClip[] m_audioClips = null;
    private eAudioState m_state = eAudioState.Pooled;
    private eAudioState m_stateBeforePause = eAudioState.Pooled;
    private Transform m_parentTransform = null;
    /// <summary>
    /// Seconds spent in the current state, reset by ChangeState.
    /// </summary>
    private float m_stateTimer = 0;
    private float m_stateTimerBeforePause = 0;
    /// <summary>
    /// Seconds of Play before StopPlaying is called; see StatePlay_OnEnter.
    /// </summary>
    private float m_audioClipLength = 0;
    /// <summary>
    /// Target volume for fades and Play, set from the params or by the Volume setter.
    /// </summary>
    private float m_instanceVolume = 1.0f;
    AudioSourcePackagePooledCallback m_onPooledCallback = null;

    public float Volume
    {
        get
        { 
            return m_audioSource.volume;  
        } 
        // Writes both the live volume and the fade target, so later fades and re-entering Play use
        // the new value.
        set 
        { 
            m_audioSource.volume = value;
            m_instanceVolume = value;
        }
    }

    public AudioClip[] AudioClips
    {
        get
        {
            return m_audioClips;
        }
    }

    private void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
    }

    void Update ()
    {
        // Unscaled time, so fades and clip ends run on real seconds even when Time.timeScale is
        // changed or zero.
        m_stateTimer += Time.unscaledDeltaTime;
        switch(m_state)
        {
            case eAudioState.FadeIn:
                {
                    StateFadeIn_OnUpdate();
                }
                break;
            case eAudioState.FadeOut:
                {
                    StateFadeOut_OnUpdate();
                }
                break;
            case eAudioState.Play:
                {
                    StatePlay_OnUpdate();
                }
                break;
            default:
                {

                }
                break;
        }
    }

    /// <summary>
    /// Only the first clip is played. A stolen source arrives here still playing, so it is stopped
    /// first, which lets StatePlay_OnEnter start it again from the beginning.
    /// </summary>
    public void PlayAudioClips(AudioClip[] audioClips, 
                                AudioParams in_audioParams, 
                                bool loop, 
                                AudioSourcePackagePooledCallback onPooledCallback,
                                Transform parentTransform)
    {
        if(m_audioSource.isPlaying)
        {
            m_audioSource.Stop();
        }

        m_audioClips = audioClips;
        m_audioSource.clip = m_audioClips[0];
        m_audioParams = in_audioParams;
        m_onPooledCallback = onPooledCallback;
        m_instanceVolume = m_audioParams.m_volume;

        float pitch = m_audioParams.m_pitch;

        // Example: pitch 1 with variance 0.1 gives a random pitch from 0.9 to 1.1.
        if(m_audioParams.m_pitchVariance > 0)
        {
            float variance = Random.Range(-m_audioParams.m_pitchVariance, m_audioParams.m_pitchVariance);

            pitch += variance;
        }

        m_audioSource.pitch = pitch; 
        m_parentTransform = parentTransform;
        m_audioSource.loop = loop;

        if (m_audioParams.m_fadeInTime > 0)
        {
            ChangeState(eAudioState.FadeIn);
        }
        else
        {
            ChangeState(eAudioState.Play);
        }
    }

    /// <summary>
    /// A fade-out starts only from Play or Duck with a positive fade time. From any other state
    /// except Pooled, including during a fade, the source is stopped and pooled at once.
    /// </summary>
    public void StopPlaying()
    {
        if (m_state == eAudioState.Play ||
            m_state == eAudioState.Duck)
        {
            if (m_audioParams.m_fadeOutTime > 0)
            {
                ChangeState(eAudioState.FadeOut);
                return;
            }
        }   

        if(m_state != eAudioState.Pooled)
        {
            m_audioSource.Stop();
            ChangeState(eAudioState.Pooled);
        }
    }

    /// <summary>
    /// Pooled sources are skipped; any other source keeps its state and timer for Resume.
    /// </summary>
    public void Pause()
    {
        if (m_state != eAudioState.Pooled)
        {
            m_stateBeforePause = m_state;
            m_stateTimerBeforePause = m_stateTimer;
            ChangeState(eAudioState.Pause);
        }
    }

    public void Resume()
    {
        if (m_state == eAudioState.Pause)
        {
            ChangeState(m_stateBeforePause);
            // A fade goes on from where it was paused; Play measures its end again from the clip's
            // time.
            if (m_state != eAudioState.Play)
            {
                m_stateTimer = m_stateTimerBeforePause;
            }
        }       
    }

    public void UpdateTransformWithParent()
    {
        if (m_parentTransform == null)
        {
            return;
        }

        transform.position = m_parentTransform.position;
    }

    public void FreeAudioSource()
    {
        m_audioSource.Stop();
        ChangeState(eAudioState.Pooled);
    }

    /// <summary>
    /// Unity calls this in the editor when the component is added or reset, returning the fields to
    /// the pooled, unowned state.
    /// </summary>
    void Reset()
    {
        m_state = eAudioState.Pooled;
        m_onPooledCallback = null;
        m_parentTransform = null;
        m_audioClips = null;
    }

    void ChangeState(eAudioState newState)
    {
        // Entering the current state again is ignored, except for Play, which re-runs its enter
        // step to start playback and recompute the end time.
        if(m_state == newState && newState != eAudioState.Play)
        {
            return;
        }

        switch(m_state)
        {
            case eAudioState.Play:
                {
                    StatePlay_OnExit();
                }
                break;
            case eAudioState.Pause:
                {
                    StatePause_OnExit();
                }
                break;
	        default:
        	    {

        	    }
        	    break;
        }

        // The timer resets on every change, so each fade and the Play end check measure from the
        // state's start (Resume gives a paused fade its time back).
        m_state = newState;
        m_stateTimer = 0f;

        switch(m_state)
        {
            case eAudioState.Play:
                {
                  StatePlay_OnEnter();
                }
                break;
            case eAudioState.FadeIn:
                {
                    StateFadeIn_OnEnter();
                }
                break;
            case eAudioState.Pause:
                {
                    StatePause_OnEnter();
                }
                break;
            case eAudioState.Pooled:
                {
                    StatePooled_OnEnter();
                }
                break;
	        default:
        	{

        	}
        	break;
        }
    }

    void StatePlay_OnEnter()
    {
        if(m_audioSource.clip != null)
        {
            if(!m_audioSource.isPlaying)
            {
                m_audioSource.Play();
            }
           
            // The last step of a fade-in can overshoot the target, so the level is set exactly
            // here.
            m_audioSource.volume = m_instanceVolume;
            m_audioClipLength = m_audioSource.clip.length;
            // Time left before the fade-out must begin: a 10 s clip at 0 s with a 2 s fade-out
            // gives 8 s (3 s at pitch 2, which plays the clip twice as fast), after which
            // StopPlaying starts the fade.
            m_audioClipLength -= m_audioSource.time;
            m_audioClipLength /= Mathf.Abs(m_audioSource.pitch);
            m_audioClipLength -= m_audioParams.m_fadeOutTime;
        }
        else
        {
            ChangeState(eAudioState.Pooled);
        }
    }

    void StatePlay_OnUpdate()
    {
        UpdateTransformWithParent();

        // Looping sources never stop on their own; they run until StopPlaying or FreeAudioSource
        // is called.
        if (!m_audioSource.loop && m_stateTimer > m_audioClipLength)
        {
            StopPlaying();
        }
    }

    void StatePlay_OnExit()
    {

    }

    /// <summary>
    /// A source already playing (resumed from a pause) goes on with its clip; one without a clip is pooled.
    /// </summary>
    void StateFadeIn_OnEnter()
    {
        m_audioSource.volume = 0;
        if (m_audioSource.clip != null)
        {
            if (!m_audioSource.isPlaying)
            {
                m_audioSource.Play();
            }
        }
        else
        {
            ChangeState(eAudioState.Pooled);
        }
    }

    void StateFadeIn_OnUpdate()
    {
        float maxVolume = m_instanceVolume;
        // Linear ramp: a target of 0.8 with a 2 s fade gives 0.4 after 1 s, and Play is entered
        // once the ramp reaches the target.
        m_audioSource.volume = maxVolume * (m_stateTimer / m_audioParams.m_fadeInTime);
        UpdateTransformWithParent();

        if(maxVolume <= m_audioSource.volume)
        {
            ChangeState(eAudioState.Play);
        }
    }

    void StateFadeOut_OnUpdate()
    {
        float maxVolume = m_instanceVolume;
        // Linear ramp down from the target, not from the current level: 0.8 over 2 s gives 0.6
        // after 0.5 s, and at zero the source stops and is pooled.
        m_audioSource.volume = maxVolume - (maxVolume * (m_stateTimer / m_audioParams.m_fadeOutTime));
        UpdateTransformWithParent();

        if (m_audioSource.volume <= 0)
        {
            m_audioSource.Stop();
            ChangeState(eAudioState.Pooled);
        }
    }

    void StatePause_OnEnter()
    {
        m_audioSource.Pause();
    }

    void StatePause_OnExit()
    {
        m_audioSource.Play();
    }

    /// <summary>
    /// The callback runs first, so the owner removes this source before the GameObject goes back to
    /// the pool.
    /// </summary>
    void StatePooled_OnEnter()
    {
        if (m_onPooledCallback != null)
        {
            m_onPooledCallback(this);
        }

        m_parentTransform = null;
        m_audioClips = null;

        PoolManager.Instance.ReturnAudio(this.gameObject);       
    }
}

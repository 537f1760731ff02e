/*
 * A large reveal of a newly unlocked class model. Show fetches and sets up the model, opens the
 * background and panel animators, plays a sting and schedules Hide. Hide runs from that timer or
 * the fade button: it triggers the exit animations and sets a time. Update waits for that time,
 * then raises OnFinish and allows the next Show. m_showing guards both Show and Hide, so
 * overlapping calls are ignored.
 */
using UnityEngine;

public class uiUnlockBig : MonoBehaviour
{
    public delegate void callback();
    public event callback OnFinish;

    public Animator m_backgroundAnim = null;

    public Animator m_panelAnim = null;

    public GameObject m_unlocked = null;

    public uiButton m_fadeBtn;

    public Transform m_unlockHolder;

    /// <summary>
    /// Time at which OnFinish is due; 0 means none is pending.
    /// </summary>
    float m_callbackTime = 0.0f;
    private bool m_showing = false;
    private PoolManager m_poolM;

    private UnitClass m_classUnlock = UnitClass.None;

    //------------------------------------------------------------------------
    void Awake()
    {
        m_poolM = PoolManager.Instance;
    }
    void Start()
    {
        m_backgroundAnim.gameObject.SetActive(false);
        m_panelAnim.gameObject.SetActive(false);
        m_fadeBtn.gameObject.SetActive(false);
        m_fadeBtn.Button.OnClick += Hide;
    }

    void Update() 
    {
        if (m_callbackTime != 0.0f && Time.time >= m_callbackTime)
        {
            // Raised without a null check, so a listener has to be attached before the reveal
            // closes.
            OnFinish();
            m_callbackTime = 0.0f;

            // Show stays refused until here, about 0.6 s after Hide.
            m_showing = false;
        }
    }

    //------------------------------------------------------------------------
    public void Show(UnitClass unitClass, bool hero = true, bool quickly = false)
    {
        if (m_showing)
        {
            return;
        }

        // Count and any value beyond it are rejected with a warning, and nothing is shown.
        if (unitClass >= UnitClass.Count)
        {
            TDebug.LogWarning("Tried calling uiUnlockBig with class: " + unitClass);
            return;
        }

        m_classUnlock = unitClass;

        m_unlocked = m_poolM.GetModel(m_classUnlock,hero,false);

        if (m_unlocked != null)
        {
            Skeleton skeleton = m_unlocked.GetComponent<Skeleton>();

            Stats stats = new Stats();
            // The stats use the player's hero level for the class.
            stats.m_level = User.Instance.HeroToLevel(unitClass);
            stats.m_control = UnitControl.Player;
            stats.m_class = unitClass;
            skeleton.SetupVisuals(stats,m_unlocked.transform,GameManager.SORTING_LAYER_ID_DEFAULT,hero,false);

            if (skeleton.m_sprites != null)
            {
                foreach (SpriteRenderer sprite in skeleton.m_sprites)
                {
                    // Every sprite renderer of the skeleton is forced onto the default sorting
                    // layer.
                    sprite.sortingLayerID = GameManager.SORTING_LAYER_ID_DEFAULT;
                }
            }

            // Shown at three times scale at the holder's origin.
            m_unlocked.transform.localScale = new Vector3(3, 3, 3);
            m_unlocked.transform.parent = m_unlockHolder;
            m_unlocked.transform.localPosition = Vector3.zero;
        }

        m_backgroundAnim.gameObject.SetActive(true);
        m_panelAnim.gameObject.SetActive(true);
        m_fadeBtn.gameObject.SetActive(true);

        m_backgroundAnim.Play("Open");
        m_panelAnim.Play("Open");

        m_showing = true;

        Briteto.EventManager.Instance.AddEvent(new Briteto.EventAudio("SFX/Stings/PostBattleBigReward", null));

        if(quickly)
        {
            // Closes by itself after 1 s when quick and after 10 s otherwise.
            Invoke("Hide", 1.0f);
        }
        else
        {
            Invoke("Hide", 10.0f);
        }
    }

    public void Hide()
    {
        if (!m_showing)
        {
            return;
        }

        // Cancels the pending timed Hide so that, after an early button press, the timer cannot
        // reset the exit time.
        if(IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }

        m_fadeBtn.gameObject.SetActive(false);

        if (m_backgroundAnim != null || m_backgroundAnim.gameObject.activeSelf == true)
        {
            m_backgroundAnim.SetTrigger("Exit");
        }

        if (m_panelAnim != null || m_panelAnim.gameObject.activeSelf == true)
        {
            m_panelAnim.SetTrigger("Exit");
        }

        // Gives the exit animations 0.6 s before Update raises OnFinish.
        m_callbackTime = Time.time + 0.6f;
    }

    void Cleanup()
    { 
        // Gives the displayed model back to the pool if one is held.
        if (m_unlocked != null)
        {
            m_poolM.Return(m_unlocked);
        }
    }
}

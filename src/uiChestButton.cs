/*
 * Reward chest that opens once when clicked. Opening plays the unlock animation, brings the
 * medallion display forward, disables its button and scales the display up. PlayParticles then
 * hides the chest and sends coins to the medallion display, either as one burst or as a flowing
 * stream. When the coins start moving it posts a medallion add of m_value; when they finish, Reset
 * restores the display, re-enables its button outside the tutorial and raises OnFinished. Prepare
 * returns the chest to its closed state so it can be clicked again.
 */
using UnityEngine;
using Briteto;

public class uiChestButton : MonoBehaviour
{
    public enum State
    {
        Closed,
        Opened
    }
    public enum Type
    {
        Gold,
        Medallion
    }
    public State m_state = State.Closed;

    public int m_value = 0;

    public uiChestButton.Type m_type = uiChestButton.Type.Medallion;

    public float m_duration = 0.6f;
    public float m_medallionInfoScalar = 1.2f;
    public bool m_spawnAllCoinsAtOnce = false;

    public tk2dSprite m_chest = null;
    public ParticleSystem m_particle = null;
    /// <summary>
    /// Each one gets sorting order 6 on the UI sorting layer in Start.
    /// </summary>
    public ParticleSystem[] m_particles = null;
    public Animator m_chestAnim = null;
    public Animator m_bounceAnim = null;

    public tk2dTextMesh m_valuetxt = null;

    public GameManager.BurstCoin m_burstCoinEffectData = new GameManager.BurstCoin("Medallion", Vector3.zero, Vector4.zero, 0.0f, 1, 0f, Vector3.zero, null, null);

    #region Private
    private Vector3 m_originalLocalPos = Vector3.zero;
    private Vector3 m_originalMedallionScale = Vector3.one;
    #endregion

    private void Start()
    {
        m_particle.Stop(true);

        GetComponent<tk2dUIItem>().OnClick += ButtonClicked;

        for (int i = 0; i < m_particles.Length; i++)
        {
            m_particles[i].GetComponent<Renderer>().sortingOrder = 6;
            m_particles[i].GetComponent<Renderer>().sortingLayerID = GameManager.SORTING_LAYER_ID_UI;
        }
    }

    public void OnEnable()
    {
        m_particle.Stop(true);
    }

    private void Update()
    {

    }

    private void ButtonClicked()
    {
        // Clicks while the chest is already opened are ignored until Prepare sets the state back
        // to Closed.
        if (m_state != uiChestButton.State.Opened)
        {
            uiButton.PlayButtonClickSound();

            m_bounceAnim.Play("unlock");
            m_chestAnim.enabled = false;
            m_state = uiChestButton.State.Opened;

            // Cache the medallion parent's position and then bring forward on the z axis so the coins from the chest are in front when they are spawned
            Transform _medallionBtnTransform = GameManager.Instance.m_playerInfo.m_medallionParent.transform;
            m_originalLocalPos = _medallionBtnTransform.localPosition;
            _medallionBtnTransform.localPosition = new Vector3(m_originalLocalPos.x, m_originalLocalPos.y, -30);

            // Disable the medallion button 
            uiButton _medButton = _medallionBtnTransform.GetComponentInChildren<uiButton>();
            if (_medButton)
                _medButton.Disable();
            else
                TDebug.LogWarning("Couldn't disable medallion button");

            // Keeps the original scale for Reset; e.g. scale 1 with a scalar of 1.2 grows to 1.2
            // over 0.2 seconds.
            Vector3 _newScale = _medallionBtnTransform.localScale;
            m_originalMedallionScale = _newScale;
            _newScale = _newScale * m_medallionInfoScalar;
            CoroutineManager.Instance.StartCoroutine(CoroutineManager.Instance.Scale(_medallionBtnTransform, _newScale, 0.2f, null));
        }
    }

    public delegate void Callback();
    public event Callback OnFinished;

    public void PlayParticles()
    {
        m_particle.Play(true);
        GetComponent<PSSimulateUnscaledTime>().Restart();

        m_chest.GetComponent<Renderer>().enabled = false;

        // Both paths pass Reset as the completion callback and OnCoinsStartMoving as the start
        // callback, so the medallion add and the restore happen the same way either way.
        if (m_spawnAllCoinsAtOnce)
        {
            m_burstCoinEffectData.spawn = transform.position;
            m_burstCoinEffectData.onCoinsStartMoving = this.OnCoinsStartMoving;
            m_burstCoinEffectData.callback = this.Reset;
            StartCoroutine(GameManager.Instance.PurchaseEffectsBurst(m_burstCoinEffectData, m_duration));
        }
        else
        {
            GameManager.FlowyCoin flowyCoin = new GameManager.FlowyCoin("Medallion", transform.position,
                                                                             new Vector4(-0.4f, 0.4f, -0.4f, 0.4f),
                                                                             0f, new Vector2(0.1f, 1f),
                                                                             GameManager.Instance.m_playerInfo.m_medallionParent.transform.position,
                                                                             this.Reset, this.OnCoinsStartMoving);

            StartCoroutine(GameManager.Instance.PurchaseEffects(flowyCoin, m_duration, true));
        }

        // E.g. an m_value of 250 shows +250.
        m_valuetxt.text = "+" + m_value;
    }

    public void OnCoinsStartMoving()
    {
        // The reward amount is posted as an event when the coins start moving, not when the chest
        // opens.
        EventManager.Instance.AddEvent(new EventMedallionAdd(m_value, true));
    }

    private void Reset()
    {
        Prepare();

        Transform _medallionBtnTransform = GameManager.Instance.m_playerInfo.m_medallionParent.transform;

        // The scale eases back over 0.2 seconds, while the position is restored at once.
        CoroutineManager.Instance.StartCoroutine(CoroutineManager.Instance.Scale(_medallionBtnTransform, m_originalMedallionScale, 0.2f, null));
        _medallionBtnTransform.localPosition = m_originalLocalPos;

        // Only re-enable it if NOT the tutorial
        if (!TutorialManager.IsActive())
        {
            uiButton _medButton = _medallionBtnTransform.GetComponentInChildren<uiButton>();
            if (_medButton)
                _medButton.Enable();
            else
                TDebug.LogWarning("Couldn't enable medallion button");
        }

        // OnFinished fires only after the chest and the display have been restored.
        if (OnFinished != null)
            OnFinished();
    }

    public void Prepare()
    {
        m_state = uiChestButton.State.Closed;

        m_chest.GetComponent<Renderer>().enabled = true;
        m_chestAnim.enabled = true;
        // Brings back the chest graphic and the idle animation that were hidden or stopped when it
        // opened.
        m_bounceAnim.Play("jump");
    }
}

/*
 * Shows the player's stars, gold and medallions, polling User each frame and rewriting a text only
 * when its value has changed. The medallion button opens the cash shop, or posts a tooltip when
 * there is no connection. Its click handler is attached only while out of battle and below the
 * medallion cap from Settings. Network, map, battle-inspection and revive events drained in Update
 * grey out, disable or enable that button. SetInBattleDisplay moves the medallion tray to a corner
 * anchor for battle and restores the position saved in Awake afterwards.
 */
using Briteto;
using UnityEngine;



public class uiPlayerInfo : MonoBehaviour
{
    public tk2dTextMesh m_goldDisplay;
    public tk2dTextMesh m_medallionDisplay;
    public tk2dTextMesh m_starText;
    public tk2dBaseSprite m_goldTrayPulse;
    public tk2dBaseSprite m_medallionTrayPulse;
    public uiButton m_buyMedallionButton;
    public GameObject m_medallionPlus;
    public GameObject m_starDisplay;
    public GameObject m_goldParent;
    public GameObject m_medallionParent;
    public GameObject m_myObject;

    private EventManager m_eventM;
    private User m_user;
    private Settings m_settings;
    private bool m_inBattle;
    private float m_goldPulseOriginalScale;
    private float m_medallionPulseOriginalScale;
    private Vector3 m_medallionLocalPosition;

    /// <summary>
    /// They start at -1, so the first Update differs from any non-negative count and fills every
    /// display.
    /// </summary>
    private int lastGold = -1, lastMedallion = -1, lastStar = -1;

    /// <summary>
    /// The setter scales the value by the x scale saved in Awake. With an original of 2, setting
    /// (1.5, 1.5, 1.5) gives (3, 3, 3). The getter returns the absolute scale.
    /// </summary>
    public Vector3 GoldTrayPulseScale
    {
        get
        {
            return m_goldTrayPulse.scale;
        }
        set
        {
            m_goldTrayPulse.scale = value * m_goldPulseOriginalScale;
        }
    }

    public Vector3 MedallionTrayPulseScale
    {
        get
        {
            return m_medallionTrayPulse.scale;
        }
        set
        {
            m_medallionTrayPulse.scale = value * m_medallionPulseOriginalScale;
        }
    }

    public Vector3 OriginalMedallionLocalPosition
    {
        get
        {
            return m_medallionLocalPosition;
        }
    }

    private void Awake()
    {
        m_eventM = EventManager.Instance;
        m_user = User.Instance;
        m_settings = Settings.Instance;

        // Captured before anything moves or scales them; SetInBattleDisplay restores the tray
        // position from here.
        m_medallionLocalPosition = m_medallionParent.transform.localPosition;
        m_goldPulseOriginalScale = m_goldTrayPulse.scale.x;
        m_medallionPulseOriginalScale = m_medallionTrayPulse.scale.x;

        m_myObject = gameObject;
    }

    private void Start()
    {
        // The handler is attached only below the cap; at or above it the plus marker is hidden.
        if (m_user.Medallions < m_settings.m_maxUserMedallions)
        {
            m_buyMedallionButton.Button.OnClick += OpenMedallionShop;
        }
        else
        {
            m_medallionPlus.SetActive(false);
        }
    }

    /// <summary>
    /// Re-reads the network state each time the panel is enabled.
    /// </summary>
    private void OnEnable()
    {
        NetworkCheck();
    }

    private void NetworkCheck()
    {
        // Network.FakeOffline matches no case here and leaves the button as it was.
        switch (NetworkManager.Instance.network)
        {
            case Network.Maintenance:
            case Network.Offline:
                m_buyMedallionButton.GreyOut();
                break;
            case Network.Online:
                m_buyMedallionButton.Enable();
                break;
        }
    }

    private void Update()
    {
        if( lastStar != m_user.m_stars )
        {
            lastStar = m_user.m_stars;
            m_starText.text = m_user.m_stars.ToString();
        }        

        if (lastGold != m_user.m_gold)
        {
            lastGold = m_user.m_gold;
            // With comma grouping, "#,##0" turns 1234567 into "1,234,567". The separator follows
            // the current culture.
            m_goldDisplay.text = m_user.m_gold.ToString("#,##0");
        }

        if (lastMedallion != m_user.Medallions)
        {
            lastMedallion = m_user.Medallions;
            m_medallionDisplay.text = m_user.Medallions.ToString("#,##0");
            // Clearing before re-adding keeps handlers from stacking across changes. In battle
            // nothing is re-added, so the button stays inert.
            m_buyMedallionButton.Button.ClearOnClickEvents();
            if (!m_inBattle)
            {
                // Example: with a cap of 100, a drop from 100 to 99 attaches the handler again and
                // shows the plus marker.
                if (lastMedallion < m_settings.m_maxUserMedallions)
                {
                    m_buyMedallionButton.Button.OnClick += OpenMedallionShop;
                    if(!m_medallionPlus.activeSelf)
                    {
                        m_medallionPlus.SetActive(true);
                    }
                    
                }
                else
                {
                    m_medallionPlus.SetActive(false);
                }
            }
        }
        
        // Each loop drains all queued events of its kind in the same frame. A connection change in
        // either direction just re-runs NetworkCheck.
        while (m_eventM.HasEvent(eEvent.ConnectionOffline, GetInstanceID()))
        {
            m_eventM.NextEvent(eEvent.ConnectionOffline, GetInstanceID());           
            NetworkCheck();
        }

        while (m_eventM.HasEvent(eEvent.ConnectionOnline, GetInstanceID()))
        {
            m_eventM.NextEvent(eEvent.ConnectionOnline, GetInstanceID());            
            NetworkCheck();
        }

        while (m_eventM.HasEvent(eEvent.MapDisable, GetInstanceID()))
        {
            m_eventM.NextEvent(eEvent.MapDisable, GetInstanceID());
            m_buyMedallionButton.Disable();
        }

        while (m_eventM.HasEvent(eEvent.MapEnable, GetInstanceID()))
        {
            m_eventM.NextEvent(eEvent.MapEnable, GetInstanceID());
            m_buyMedallionButton.Enable();
        }

        // The button is disabled while a battle-inspection or revive dialog is open, and enabled
        // again once it closes or resolves.
        while (m_eventM.HasEvent(eEvent.InspectBattle, GetInstanceID()))
        {
            EventInspectBattle e = (EventInspectBattle)m_eventM.NextEvent(eEvent.InspectBattle, GetInstanceID());
            switch (e.m_action)
            {
                case uiEventAction.Opened:
                    m_buyMedallionButton.Disable();                    
                    break;
                case uiEventAction.Closed:
                case uiEventAction.Accepted:
                    m_buyMedallionButton.Enable();                    
                    break;
            }
        }

        while (m_eventM.HasEvent(eEvent.ReviveHero, GetInstanceID()))
        {
            EventReviveHero e = (EventReviveHero)m_eventM.NextEvent(eEvent.ReviveHero, GetInstanceID());
            switch (e.m_action)
            {
                case uiEventAction.Opened:
                    m_buyMedallionButton.Disable();
                    break;
                case uiEventAction.Closed:
                case uiEventAction.Requested:
                case uiEventAction.Revived:
                    m_buyMedallionButton.Enable();
                    break;
            }
        }
    }

    public void SetGoldTrayPulseAlpha(float alpha)
    {
        Color c = m_goldTrayPulse.color;
        m_goldTrayPulse.color = new Color(c.r, c.g, c.b, alpha);
    }

    public void SetGoldTrayPulseScale(Vector3 scale)
    {
        m_goldTrayPulse.scale = scale;
    }

    public void SetMedallionTrayPulseAlpha(float alpha)
    {
        Color c = m_medallionTrayPulse.color;
        m_medallionTrayPulse.color = new Color(c.r, c.g, c.b, alpha);
    }

    public void SetMedallionTrayPulseScale(Vector3 scale)
    {
        m_medallionTrayPulse.scale = scale;
    }

    private void OpenMedallionShop()
    {
        // Maintenance, FakeOffline and Offline show the "needs internet" tooltip instead of the
        // shop. When no TooltipManager exists, nothing happens.
        switch(NetworkManager.Instance.network)
        {
            case Network.Maintenance:
            case Network.FakeOffline:
            case Network.Offline:
                TooltipManager tooltipManager = TooltipManager.Instance;
                if( tooltipManager )
                {
                    Vector3 pos = transform.position;

                    // The tooltip sits 8 units left, 3 down and 0.1 lower on z than this panel.
                    pos.x -= 8f;
                    pos.y -= 3f;                    
                    pos.z -= 0.1f;
                    EventShowTooltip e = new EventShowTooltip(pos, LocalisationManager.Instance.GetString("ui_require_internet"));
                    m_eventM.AddEvent(e.AsEvent);
                }
                break;
            case Network.Online:
                EventCashShop es = new EventCashShop(ScreenShop.ShopType.Medallions, uiEventAction.Opened);
                EventManager.Instance.AddEvent(es.AsEvent);               
                break;
        }
    }

    public void SetStarDisplay(bool active)
    {
        m_starDisplay.SetActive(active);
    }

    /// <summary>
    /// Entering battle hides gold and stars, parents the medallion tray to the upper-right anchor
    /// at a fixed position, strips its click handlers and moves its renderers to the default
    /// sorting layer. Leaving battle reverses each step.
    /// </summary>
    public void SetInBattleDisplay(bool inBattle)
    {
        m_goldParent.SetActive(!inBattle);
        m_starDisplay.SetActive(!inBattle);
        m_inBattle = inBattle;
        if (inBattle)
        {            
            m_medallionParent.transform.parent = GameManager.Instance.m_aUpperRight;
            m_medallionParent.transform.localPosition = new Vector3(-1f, -0.75f, -20f);
            m_buyMedallionButton.Disable();
            m_buyMedallionButton.Button.ClearOnClickEvents();
            m_medallionPlus.SetActive(false);
            m_buyMedallionButton.enabled = false;
            MeshRenderer[] renderers = m_medallionParent.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingLayerID = GameManager.SORTING_LAYER_ID_DEFAULT;
            }
        }
        else
        {
            m_medallionParent.transform.parent = transform;
            m_medallionParent.transform.localPosition = this.OriginalMedallionLocalPosition;
            m_buyMedallionButton.enabled = true;
            m_buyMedallionButton.Enable();
            m_buyMedallionButton.Button.ClearOnClickEvents();
            // Uses the last displayed count; before the first Update that is -1, which counts as
            // below the cap.
            if (lastMedallion < m_settings.m_maxUserMedallions)
            {
                m_buyMedallionButton.Button.OnClick += OpenMedallionShop;
                if (!m_medallionPlus.activeSelf)
                {
                    m_medallionPlus.SetActive(true);
                }
                
            }
            MeshRenderer[] renderers = m_medallionParent.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingLayerID = GameManager.SORTING_LAYER_ID_UI;
            }
        }
    }
}

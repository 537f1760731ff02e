/*
 * Drives one tile in the spell or fragment library tray. It draws the item's art, attribute icons,
 * price, equip and new markers, and keeps only one tile glowing. A click lights the tile and posts
 * a selection event for its library type; each tile drains those events in Update and drops its
 * glow unless the event is its own. Fragment tiles look up their data in FragmentManager by
 * longID, and the lock state decides whether the price and attribute icons show. Start must run
 * before a click, because it caches the event manager and player ID and subscribes the click
 * handler.
 */
using System;
using Briteto;
using UnityEngine;
using System.Collections.Generic;

public class uiLibraryButton : uiButton
{
    public LibraryType m_libraryType;
    /// <summary>
    /// Spell tiles cast this to Spell for their selection event and medallion price. It stays -1
    /// until something sets it.
    /// </summary>
    public int m_id = -1;
    /// <summary>
    /// Key for fragment tiles, used both in FragmentManager and in the per-player PlayerPrefs
    /// entries.
    /// </summary>
    public string longID = string.Empty;
    public bool m_isNew;
    public tk2dSprite m_art;
    public tk2dBaseSprite m_currencySprite;
    public DropShadowText m_costText;
    public GameObject m_costParent;
    public GameObject m_equipSprite;
    public GameObject m_glow;
    public GameObject m_new;
    private bool m_equipped;
    private bool m_locked;
    /// <summary>
    /// Set when this tile posts its own selection event, so that the next selection event it drains
    /// does not deselect it.
    /// </summary>
    private bool m_ignoreSelect;
    public tk2dSprite[] m_attributes;
    private EventManager m_eventM;
    private int playerID;
    /// <summary>
    /// Distinct attributes of the fragment's effects, in the order first seen; SetupAttributes
    /// fills it. Lock and Unlock read its count before touching the icon slots, so while it is
    /// empty they leave the icons alone.
    /// </summary>
    private List<Fragment.Attribute> attributeList = new List<Fragment.Attribute>();

    public enum LibraryType
    {
        Spell,
        Fragment,
        Count
    }

    public bool IsLocked
    {
        get
        {
            return m_locked;
        }
    }

    ///////////////////
    /// MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        // Picks idle or active tray art from the equip flag, the same choice SetEquipped makes.
        // The price and glow start hidden until Lock or a selection shows them.
        if (m_equipped == false)
        {
            m_equipSprite.SetActive(false);
            m_baseSprite.SetSprite("Tray_Librabry_Idle");
        }
        else
        {
            m_equipSprite.SetActive(true);
            m_baseSprite.SetSprite("Tray_Librabry_Active");
        }

        m_new.SetActive(m_isNew);
        m_costParent.SetActive(false);
        m_glow.SetActive(false);

    }

    protected override void Start()
    {
        base.Start();
        m_eventM = EventManager.Instance;

        playerID = User.Instance.m_playerId;

        m_button.OnClick += ButtonClicked;
    }

    protected override void Update()
    {
        base.Update();

        // Drains every queued selection event from both libraries this frame. The first event
        // after this tile's own post only clears m_ignoreSelect. Any other event means another
        // tile was picked, so this tile loses its glow.
        while (m_eventManager.HasEvent(eEvent.FragmentLibrarySelected, GetInstanceID()))
        {
            m_eventManager.NextEvent(eEvent.FragmentLibrarySelected, GetInstanceID());
             
            if(m_ignoreSelect)
            {
                m_ignoreSelect = false;
            }
            else
            {
                SetSelected(false);
            }            
        }
        while (m_eventManager.HasEvent(eEvent.SpellLibrarySelected, GetInstanceID()))
        {
            m_eventManager.NextEvent(eEvent.SpellLibrarySelected, GetInstanceID());
             
            if(m_ignoreSelect)
            {
                m_ignoreSelect = false;
            }
            else
            {
                SetSelected(false);
            }            
        }
    }

    protected override void ButtonClicked()
    {
        base.ButtonClicked();

        SetSelected(true);
        switch(m_libraryType)
        {
            case LibraryType.Spell:
                break;

            case LibraryType.Fragment:

                // Keys are the player ID joined to a name: player 7 gives "7newFrags" and
                // "7cFrags". Both counts drop by one and the fragment's own key is set to 0, and
                // the in-memory fragment and this tile are updated to match. m_isNew guards this,
                // so a second click changes nothing.
                if(m_isNew)
                {
                    // fragment object is updated that it not now 'new'
                    PlayerPrefs.SetInt(playerID + "newFrags", PlayerPrefs.GetInt(playerID + "newFrags") - 1);
                    PlayerPrefs.SetInt(playerID + "cFrags", PlayerPrefs.GetInt(playerID + "cFrags") - 1);
                    PlayerPrefs.SetInt(playerID + longID, 0);
                    FragmentManager.Instance.GetFragment(longID).isNew = false;

                    m_isNew = false;
                    m_new.SetActive(false);
                }
                
                break;
        }

    }

    public void SetupAttributes()
    {
        // The cast throws if longID names a fragment that is not a CombatFragment, so call this
        // only on fragment tiles.
        CombatFragment frag = (CombatFragment)FragmentManager.Instance.GetFragment(longID);

        attributeList.Clear();

        // Example: effects with attributes A, B, A give the list A, B.
        for(int i=0; i<frag.effects.Length; ++i)
        {
            if(attributeList.Contains(frag.effects[i].attribute) == false)
            {
                attributeList.Add(frag.effects[i].attribute);
            }
        }
        // m_attributes needs at least three entries. With the list A, B, slots 0 and 1 show A and
        // B and slot 2 is hidden. A locked tile hides every slot.
        for(int i = 0; i < 3; ++i)
        {
            if(i < attributeList.Count)
            {
                m_attributes[i].gameObject.SetActive(true);

                m_attributes[i].SetSprite(attributeList[i].AsSprite());
            }
            else
            {
                m_attributes[i].gameObject.SetActive(false);
            }

            if(m_locked == true)
            {
                m_attributes[i].gameObject.SetActive(false);
            }
        }
    }

    public void SetupSprite()
    {
        CombatFragment frag = (CombatFragment)FragmentManager.Instance.GetFragment(longID);

        SetColor(Color.white);
        // The background child is optional; when it exists it gets the backing graphic for the
        // fragment's colour.
        if ((transform.FindChild("Sprite - Background")) != null)
        {                 
            (transform.FindChild("Sprite - Background")).GetComponent<tk2dSprite>().SetSprite(Fragment.FragmentBackGraphic(frag.color));
        } 
        m_art.SetSprite(Fragment.FragmentGraphic(frag.color));        
        // Clearing the glow and reapplying the lock styling resets a reused tile.
        SetSelectedGlow(false);

        if (m_locked == true)
        {
            Lock();
        }
        else
        {
            Unlock();
        }

    }

    public void SetNew(bool isNew)
    {
        m_isNew = isNew; 
        m_new.SetActive(m_isNew);
    }

    public void SetLocked(bool isLocked)
    {
        m_locked = isLocked;
        if (m_locked == true)
        {
            Lock();
        }
        else
        {
            Unlock();
        }
    }

    public void SetLayer(int layer)
    {
        // GetComponentsInChildren skips inactive objects by default, so the icons, glow, price and
        // equip sprites, which may be hidden, are set one by one below. The glow object must have
        // a child with a Renderer.
        tk2dBaseSprite[] sprites = GetComponentsInChildren<tk2dBaseSprite>();

        foreach(tk2dBaseSprite sprite in sprites)
        {
            sprite.GetComponent<Renderer>().sortingLayerID = layer;
        }

        for(int i = 0; i < m_attributes.Length; ++i)
        {
            m_attributes[i].GetComponent<Renderer>().sortingLayerID = layer;
        }

        m_glow.transform.GetChild(0).GetComponent<Renderer>().sortingLayerID = layer;

        m_currencySprite.GetComponent<Renderer>().sortingLayerID = layer;

        m_costText.m_mainText.GetComponent<Renderer>().sortingLayerID = layer;
        m_costText.m_dropShadowText.GetComponent<Renderer>().sortingLayerID = layer;

        m_equipSprite.GetComponent<Renderer>().sortingLayerID = layer;
    }

    public void SetEquipped(bool equipped)
    {
        m_equipped = equipped;

        m_equipSprite.SetActive(equipped);

        switch (equipped)
        {
            case false:
                m_baseSprite.SetSprite("Tray_Librabry_Idle");
                break;

            case true:
                m_baseSprite.SetSprite("Tray_Librabry_Active");
                break;
        }
    }

    public void SetColor(Color col)
    {
        m_art.color = col;
    }

    public void SetSelectedGlow(bool selected)
    {
        m_glow.SetActive(selected);
    }

    /// <summary>
    /// Deselecting only hides the glow; selecting is the only path that posts an event.
    /// </summary>
    private void SetSelected(bool selected)
    {
        SetSelectedGlow(selected);

        if (selected == true)
        {
            // ignore the select sent from ourselves
            m_ignoreSelect = true;

            switch (m_libraryType)
            {
                case LibraryType.Fragment:
                    EventFragmentLibrarySelect fragmentSelect = new EventFragmentLibrarySelect(longID);
                    m_eventM.AddEvent(fragmentSelect.AsEvent);
                    break;

                case LibraryType.Spell:
                    // The spell comes from m_id, so spell tiles need a valid m_id before they are
                    // clicked.
                    EventSpellLibrarySelect spellSelect = new EventSpellLibrarySelect((Spell)m_id);
                    m_eventM.AddEvent(spellSelect);
                    break;

                default:
                    break;
            }
        }
    }    

    public void SetArtSprite (string spriteName)
    {
        m_art.SetSprite (spriteName);
    }

    public void Lock()
    {
        Fragment frag;
        // Fragment tiles show a price only for the three colours tested here: a medallion icon for
        // Rainbow and a coin icon for the other two. Any other colour is dimmed without a price.
        if(m_libraryType == LibraryType.Fragment)
        {
            frag = FragmentManager.Instance.GetFragment(longID);
            if(frag.color == GemType.Rainbow || frag.color == GemType.Destructible || frag.color == GemType.Count)
            {
                m_currencySprite.GetComponent<Renderer>().enabled = true;
                m_costText.gameObject.SetActive(true);
                m_costParent.SetActive(true);
                m_currencySprite.SetSprite( frag.color == GemType.Rainbow ? "Icon_Medallion" : "Icon_Coin");
                m_costText.text = frag.cost.AsDisplayString();
            }
        }
        else //spells are ALWAYS medallions
        {
            // The currency icon is not set here, so spell tiles keep whatever icon it already
            // shows.
            m_currencySprite.GetComponent<Renderer>().enabled = true;
            m_costText.gameObject.SetActive(true);
            m_costParent.SetActive(true);
            m_costText.text = ( (Spell)m_id).MedallionCost().AsDisplayString();
        }

        // The art and the optional background are tinted grey and their shader's _Falloff is set
        // to 0.9; Unlock returns them to white and 0. Reading Renderer.material gives each
        // renderer its own material instance.
        m_art.color = new Color(0.5294118f, 0.5294118f, 0.5294118f);
        m_art.GetComponent<Renderer>().material.SetFloat("_Falloff", 0.9f);
           
        if((transform.FindChild("Sprite - Background")) != null)
        {
            GameObject bg = (transform.FindChild("Sprite - Background")).gameObject;
            bg.GetComponent<tk2dSprite>().color = new Color(0.5294118f, 0.5294118f, 0.5294118f);
            bg.GetComponent<Renderer>().material.SetFloat("_Falloff", 0.9f);
        }

        if(attributeList.Count > 0)
        {
            for(int i = 0; i < 3; ++i)
            {
                m_attributes[i].gameObject.SetActive(false);
            }
        }
    }

    public void Unlock()
    {
        m_currencySprite.GetComponent<Renderer>().enabled = false;
        m_costText.gameObject.SetActive(false);
        m_costParent.SetActive(false);
        m_art.color = Color.white;
        m_art.GetComponent<Renderer>().material.SetFloat("_Falloff", 0.0f);
        if((transform.FindChild("Sprite - Background")) != null)
        {
            GameObject bg = (transform.FindChild("Sprite - Background")).gameObject;
            bg.GetComponent<Renderer>().material.SetFloat("_Falloff", 0f);
            bg.GetComponent<tk2dSprite>().color = Color.white;
        }

        // Shows one icon per distinct attribute, up to three, by the same rule SetupAttributes
        // uses.
        if(attributeList.Count > 0)
        {
            for(int i = 0; i < 3; ++i)
            {
                if(i < attributeList.Count)
                {
                    m_attributes[i].gameObject.SetActive(true);
                }
                else
                {
                    m_attributes[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs the tile's click logic as if tapped, so a forced click also selects the tile and clears
    /// its new flag.
    /// </summary>
    public override void ForceClick()
    {
        base.ForceClick();
        ButtonClicked();
    }

    /// <summary>
    /// Clearing the click lists also drops the subscription made in Start, so ButtonClicked is
    /// added back at the end. Glow, lock and new state are left unchanged.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        m_button.ClearOnClickEvents();
        m_button.ClearOnClickUIItemEvents();
        m_currencySprite.GetComponent<Renderer>().enabled = false;
        m_costText.gameObject.SetActive(false);
        m_costParent.SetActive(false);
        SetEquipped(false);
        m_button.OnClick += ButtonClicked;
    }
}

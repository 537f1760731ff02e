/*
 * A button that shows a pooled model of one class and can switch between unit and hero display.
 * SetMode swaps the model through CreateUnit, then locks or enables the button from the player's
 * level for that class in the chosen mode. Lock disables the button and blacks out the model.
 * After a click or ForceClick the button stays disabled until SetInactive restores the idle sprite
 * and re-enables it when the level is above zero.
 */
using UnityEngine;

public class uiUnitHeroButton : uiButton 
{
    //-------------------------------------------------------------------------
    public Transform m_unitHolder;
    //-------------------------------------------------------------------------
    public UnitClass m_class;

    /// <summary>
    /// Added to x and y of non-hero models while shown and removed before they return to the pool;
    /// for example, scale 1 becomes 1.18 and goes back as 1.
    /// </summary>
    public float m_unitScaleIncrease = 0.18f;

    //-------------------------------------------------------------------------
    UnitInspectManager.Mode m_curMode;

    //-------------------------------------------------------------------------
    bool m_locked;

    //-------------------------------------------------------------------------
    GameObject m_unit;

    /// <summary>
    /// Whether the held model was created as a hero; CreateUnit reads it to decide whether to undo
    /// the scale increase.
    /// </summary>
    bool m_isHero = false;

    PoolManager m_poolManager;

    //-------------------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        m_poolManager = PoolManager.Instance;
    }
    //-------------------------------------------------------------------------
    protected override void Start()
    {
        base.Start();

        // Every button starts in unit mode.
        SetMode(UnitInspectManager.Mode.Unit);

        // does not behave nicely with units
        m_button.OnDown -= ButtonDown;
        // With both press handlers removed, only the click path changes the button's state.
        m_button.OnUp -= ButtonUp;
        m_spriteUpName = "Active";
    }

    protected override void ButtonClicked()
    {
        base.ButtonClicked();

        // A clicked button stays disabled until SetInactive runs.
        Disable();
    }

    //-------------------------------------------------------------------------
    public void SetInactive()
    {
        if (m_baseSprite)
        {
            m_baseSprite.SetSprite(m_atlasName + "Idle");
        }

        // Re-enables only when the level for the current mode is above zero; otherwise the button
        // stays disabled.
        if (m_curMode == UnitInspectManager.Mode.Hero)
        {
            if(User.Instance.HeroToLevel(m_class) > 0)
            {
                Enable();
            }
        }
        else
        {
            if (User.Instance.ClassToLevel(m_class) > 0)
            {
                Enable();
            }
        }
    }

    //-------------------------------------------------------------------------
    public void SetMode(UnitInspectManager.Mode in_mode)
    {
        m_curMode = in_mode;

        switch (m_curMode)
        {
            case UnitInspectManager.Mode.Unit:
                {
                    // Unit mode always gets a non-hero model, and a level of 0 or less locks it.
                    CreateUnit(false);

                    if (User.Instance.ClassToLevel(m_class) <= 0)
                    {
                        Lock();
                    }
                    else
                    {
                        // Enable leaves m_locked as it was, so a later switch to hero mode can
                        // still find the flag set.
                        Enable();
                    }
                }
                break;
            case UnitInspectManager.Mode.Hero:
                {
                    CreateUnit(true);

                    if (User.Instance.HeroToLevel(m_class) <= 0)
                    {
                        Lock();
                    }
                    else
                    {
                        // Hero mode enables only a button that was locked. Unit mode calls Enable
                        // instead.
                        if (m_locked)
                        {
                            Unlock();
                        }
                    }
                }
                break;
        }
    }

    //-------------------------------------------------------------------------
    public override void ForceClick()
    {
        // click has to be handled before state change... so we can't call the base

        if (m_baseSprite != null)
        {
            // Shows the Active sprite directly instead of going through the base click path, then
            // disables the button.
            m_baseSprite.SetSprite(m_atlasName + "Active");
        }

        Disable();
    }

    //-------------------------------------------------------------------------
    void Lock()
    {
        m_locked = true;
        Disable();
        // set unit colour
        if(m_unit != null)
        {
            // The skeleton is looked up among the children, so it can sit below the model's root.
            m_unit.GetComponentInChildren<Skeleton>().SetColour(Color.black);
        }
    }

    //-------------------------------------------------------------------------
    void Unlock()
    {
        m_locked = false;
        Enable();
    }

    void CreateUnit(bool asHero)
    {
        if(m_unit != null)
        {
            // Removing the increase added to a non-hero model hands the pool back the scale it
            // gave out.
            if(!m_isHero)
            {
                Vector3 scale = m_unit.transform.localScale;
                m_unit.transform.localScale = new Vector3(scale.x - m_unitScaleIncrease, scale.y - m_unitScaleIncrease, scale.z);
            }
            m_poolManager.Return(m_unit);
        }

        if (m_poolManager != null)
        {
            m_unit = m_poolManager.GetModel(m_class, asHero, true);
        }

        if (m_unit != null)
        {
            m_unit.transform.parent = m_unitHolder;
            m_unit.transform.localPosition = Vector3.zero;

            // disable the unit's collider so it doesn't take the button's input
            m_unit.GetComponent<Collider>().enabled = false;

            // Visuals are set up before the scale change, using the player's level for this class.
            UpdateUnitVisuals(asHero);
            if(!asHero)
            {
                Vector3 scale = m_unit.transform.localScale;
                m_unit.transform.localScale = new Vector3(scale.x + m_unitScaleIncrease, scale.y + m_unitScaleIncrease, scale.z);
            }
        }

        // Recorded even when no model was obtained.
        m_isHero = asHero;
    }

    public void UpdateUnitVisuals(bool asHero)
    {
        if (m_unit == null)
        {
            return;
        }

        Stats stats = new Stats();

        stats.m_control = UnitControl.Player;
        // Hero display uses the hero level and unit display uses the class level.
        stats.m_level = asHero?User.Instance.HeroToLevel(m_class): User.Instance.ClassToLevel(m_class) ;
        stats.m_class = m_class;
        
        m_unit.GetComponent<Skeleton>().SetupVisuals(stats, m_unit.transform, GameManager.SORTING_LAYER_ID_DEFAULT, asHero, false);
    }
}

/*
 * Holds one pooled unit model under an anchor for a chosen class and side. It also has a class
 * icon and, when present, two icons and two backgrounds that dim for classes the player has not
 * unlocked. SetClass returns any previous model, fetches a new one and sets it up: player models
 * use the player's level, others the first round's top level. Non-player models are mirrored, and
 * ReturnUnit flips them again before giving them back. UnitCheer plays the model's cheer with a
 * sound.
 */
using UnityEngine;
using Briteto;

public class uiUnitHolder : MonoBehaviour
{
    public UnitClass m_unitClass;
    public Transform m_unitAnchor;
    public UnitControl m_unitControl;
    
    public Renderer m_weakIcon;
    public Renderer m_thisIcon;

    public tk2dSprite m_classIcon;
    public tk2dSprite m_back1;
    public tk2dSprite m_back2;

    public bool m_isHeroUnit;
    
    GameObject m_unit;

    public bool HasUnit
    {
        // Moves a model that was reparented elsewhere back under the anchor, so the property is
        // true whenever a model is held.
        get { if (m_unit != null && m_unit.transform.parent != m_unitAnchor)
            {
                m_unit.transform.parent = m_unitAnchor;
            }
            return m_unit != null && m_unit.transform.parent == m_unitAnchor;
        }
    }

    private void Start()
    {
        if (m_classIcon)
        {
            // Only classes at or before Fighter in the enum get an icon, named Icon_ plus the
            // class name (for example Icon_Fighter); the rest hide the renderer.
            if (m_unitClass <= UnitClass.Fighter)
            {
                m_classIcon.GetComponent<Renderer>().enabled = true;
                m_classIcon.SetSprite("Icon_" + m_unitClass.ToString());
            }
            else
            {
                m_classIcon.GetComponent<Renderer>().enabled = false;
            }
        }
    }

    public void ReturnUnit()
    {
        if (m_unit != null)
        {
            if(m_unitControl != UnitControl.Player)
            {
                // Non-player models were flipped in SetClass, so they are flipped again before
                // going back to the pool.
                m_unit.transform.FlipUnit();
            }
            PoolManager.Instance.Return(m_unit); 
            m_unit = null;
        }
    }

    public void SetClass(UnitClass unitClass, bool isHeroUnit = false, bool playCheer = false)
    {
        ReturnUnit();

        // ReturnUnit has just cleared m_unit, so this fetch runs on every call.
        if (m_unit == null)
        {
            m_unit = PoolManager.Instance.GetModel(unitClass, isHeroUnit, true);
        }

        m_unitClass = unitClass;
        m_isHeroUnit = isHeroUnit;
        
        if (m_classIcon)
        {
            if (m_unitClass <= UnitClass.Fighter)
            {
                m_classIcon.GetComponent<Renderer>().enabled = true;
                m_classIcon.SetSprite("Icon_" + m_unitClass.ToString());
            }
            else
            {
                m_classIcon.GetComponent<Renderer>().enabled = false;
            }
        }

        if(m_unit)
        {
            m_unit.transform.parent = m_unitAnchor;
            m_unit.transform.localPosition = Vector3.zero;

            Stats stats = new Stats();
            stats.m_control = m_unitControl;
            stats.m_class = unitClass;
            switch (m_unitControl)
            {
                case UnitControl.Player: stats.m_level = User.Instance.ClassToLevel(unitClass); break;
                // Non-player models use the upper end of the first round's level range for this
                // class, truncated to int.
                default: stats.m_level = (int)User.Instance.m_currentBattle.m_rounds[0].GetClass(unitClass).m_levelRange.y; break;
            }
            m_unit.GetComponent<Skeleton>().SetupVisuals(stats, m_unit.transform, GameManager.SORTING_LAYER_ID_DEFAULT, isHeroUnit, false);

            m_unit.GetComponent<Collider>().enabled = false;

            if(m_unitControl != UnitControl.Player)
            {
                m_unit.transform.FlipUnit();
            }

            if(playCheer)
            {
                UnitCheer();
            }

            // Player classes at level 0 or below are shown as black silhouettes.
            if (User.Instance.ClassToLevel(unitClass) <= 0 && m_unitControl == UnitControl.Player)
            {
                m_unit.GetComponent<Skeleton>().SetColour(Color.black);
                if (GetComponent<uiClassButton>() != null)
                {
                    GetComponent<uiClassButton>().Disable();
                }

                if (GetComponent<uiGemButton>() != null)
                {
                    // A gem button replaces the model by calling SetClass again with
                    // UnitClass.None, which also skips the icon dimming below.
                    SetClass(UnitClass.None);
                
                    return;
                }
                
                // m_thisIcon guards the whole block, so m_weakIcon and both backs must be assigned
                // whenever it is.
                if (m_thisIcon)
                {
                    m_thisIcon.enabled = false;
                    m_weakIcon.enabled = false;

                    // The backs turn semi-transparent black for a locked class, and the else
                    // branch restores white and both icons.
                    m_back1.color = new Color(0f, 0f, 0f, 0.392156899f);
                    m_back2.color = new Color(0f, 0f, 0f, 0.392156899f);
                }
            }
            else
            {
                if (m_thisIcon)
                {
                    m_thisIcon.enabled = true;
                    m_weakIcon.enabled = true;
                    m_back1.color = Color.white;
                    m_back2.color = Color.white;
                }
            }
        }
    }

    public void UnitCheer()
    {
        if(m_unit != null)
        {
            m_unit.GetComponent<Animator>().SetTrigger("Cheer");

            // The cheer sound is queued through the event manager rather than played here.
            Briteto.EventAudio sound = new Briteto.EventAudio("Dialog/Battle/Human/Happy", null);
            Briteto.EventManager.Instance.AddEvent(sound.AsEvent);
        }
    }
}

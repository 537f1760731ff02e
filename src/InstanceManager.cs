using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Owns one fixed-size pool per InstanceType and empties some pools when game state events report
/// that a war or battle phase has ended.
/// </summary>
public class InstanceManager : MonoBehaviour
{
    public static InstanceManager Instance { get; private set; }

    public static float OFF_SCREEN_X = -10F;
    public static float OFF_SCREEN_Y = 10F;
    public GameObject[] m_instances;
    private Dictionary<InstanceType, InstanceHolder> m_dictionary = new Dictionary<InstanceType, InstanceHolder>();

    private bool m_initialized = false;
    private Briteto.EventManager m_eventManager;

    void Awake()
    {
        Instance = this;
    }

    void Start() 
    {
        m_eventManager = Briteto.EventManager.Instance;

        for (int i = 0; i < m_instances.Length; i++)
        {
            InstanceHolder holder = new InstanceHolder(m_instances[i], this.transform);
            // A second prefab with the same type is skipped with a warning; only the first one is
            // pooled.
            if (m_dictionary.ContainsKey(holder.m_type))
            {
                TDebug.LogWarning("Two instance objects share the type: " + holder.m_type);
                continue;
            }

            m_dictionary.Add(holder.m_type, holder);
        }

        m_initialized = true;
    }

    void Update()
    {
        // Drains every queued game state event for this object in one frame, so several phase
        // changes arriving together are all handled.
        while (m_eventManager.HasEvent(Briteto.eEvent.GameState, GetInstanceID()))
        {
            Briteto.EventGameState gameStateEvent = (Briteto.EventGameState)m_eventManager.NextEvent(Briteto.eEvent.GameState, GetInstanceID());

            switch (gameStateEvent.m_state)
            {
                case Briteto.EventGameState.eGameState.WarPost:
                    // Each case indexes the dictionary directly, so every type named here must
                    // appear in m_instances or the lookup throws.
                    m_dictionary[InstanceType.Corpse].ReturnAll();
                    m_dictionary[InstanceType.Skill_Lightning].ReturnAll();
                    m_dictionary[InstanceType.Skill_FireScorch].ReturnAll();
                    m_dictionary[InstanceType.Skill_MeteoriteScorch].ReturnAll();
                    m_dictionary[InstanceType.Arrow].ReturnAll();
                    break;
                case Briteto.EventGameState.eGameState.WarEnd:
                    m_dictionary[InstanceType.BloodFloor].ReturnAll();
                    break;
                case Briteto.EventGameState.eGameState.BattleEnd:
                    m_dictionary[InstanceType.BloodFloor].ReturnAll();
                    m_dictionary[InstanceType.Corpse].ReturnAll();

                    m_dictionary[InstanceType.Skill_Lightning].ReturnAll();
                    m_dictionary[InstanceType.Skill_FireScorch].ReturnAll();
                    m_dictionary[InstanceType.Skill_MeteoriteScorch].ReturnAll();
                    m_dictionary[InstanceType.Arrow].ReturnAll();
                    break;
            }
        }
    }

    public GameObject Get(InstanceType type)
    {
        // Before Start has built the pools, Get and GetModel return null instead of throwing on
        // the empty dictionary.
        if (!m_initialized)
            return null;

        GameObject obj = m_dictionary[type].Get();
        return obj;
    }

    public void Return(InstanceObject obj)
    {
        if (obj.gameObject == null)
        {
            Destroy(obj);
            return;
        }

        m_dictionary[obj.m_type].Return(obj.gameObject);
    }

    public void Return(GameObject obj)
    {
        // An object without an InstanceObject component cannot be matched to a pool, so it is
        // destroyed instead.
        InstanceObject instObj = obj.GetComponent<InstanceObject>();
        if (instObj == null)
        {
            Destroy(obj);
            return;
        }

        m_dictionary[instObj.m_type].Return(obj);
    }

    public GameObject GetModel(UnitClass Class, bool isHero = false)
    {
        if (!m_initialized)
            return null;

        GameObject obj = null;

        switch (Class)
        {
            // HeroUnitClassCount maps to the skelly pool; a class with no case here returns null,
            // as does an empty pool.
            case UnitClass.HeroUnitClassCount: obj = m_dictionary[InstanceType.Unit_Skelly].Get(); break;
            case UnitClass.Swordman: obj = isHero ? m_dictionary[InstanceType.Hero_Red].Get() : m_dictionary[InstanceType.Unit_Red].Get(); break;
            case UnitClass.Archer: obj = isHero ? m_dictionary[InstanceType.Hero_Green].Get() : m_dictionary[InstanceType.Unit_Green].Get(); break;
            case UnitClass.Infantry: obj = isHero ? m_dictionary[InstanceType.Hero_Blue].Get() : m_dictionary[InstanceType.Unit_Blue].Get(); break;
            case UnitClass.Heavy: obj = isHero ? m_dictionary[InstanceType.Hero_Purple].Get() : m_dictionary[InstanceType.Unit_Purple].Get(); break;
            case UnitClass.Lancer: obj = isHero ? m_dictionary[InstanceType.Hero_Cyan].Get() : m_dictionary[InstanceType.Unit_Cyan].Get(); break;
            case UnitClass.Thrower: obj = isHero ? m_dictionary[InstanceType.Hero_Yellow].Get() : m_dictionary[InstanceType.Unit_Yellow].Get(); break;
        }

        return obj;
    }
}

[Serializable]
public class InstanceHolder
{
    public int m_count;
    public InstanceType m_type = InstanceType.None;
    public GameObject m_gameObject;
    public Transform m_holder;
    public List<InstanceObject> m_freeInstances = new List<InstanceObject>();
    public List<InstanceObject> m_usedInstances = new List<InstanceObject>();

    public InstanceHolder()
    {
    }

    /// <summary>
    /// Builds one pool from a prefab, reading the type and pool size from the prefab's own
    /// InstanceObject component.
    /// </summary>
    public InstanceHolder(GameObject in_obj, Transform in_trans)
    {
        m_gameObject = in_obj;
        InstanceObject component = m_gameObject.GetComponent<InstanceObject>();

        // Sanity checking.
        if (component == null)
            TDebug.LogError(m_gameObject.name + " is missing an instance object component.");

        // Setup data.
        Setup(component.m_type, in_trans, component.m_count);
        // Every instance is created up front and parked inactive off screen; nothing is
        // instantiated later.
        Populate();
    }

    public void Setup(InstanceType type, Transform trans, int count)
    {
        m_type = type;
        m_count = count;

        // Create the holder for the instance.
        m_holder = new GameObject().transform;
        m_holder.parent = trans;
        m_holder.name = "Holder_" + m_type;
    }

    public void Populate()
    {
        Vector3 pos = new Vector3(InstanceManager.OFF_SCREEN_X, InstanceManager.OFF_SCREEN_Y, 0F);
        Quaternion rot = Quaternion.identity;

        // Create instances.
        for (int i = 0; i < m_count; i++)
        {
            InstanceObject obj = ((GameObject)UnityEngine.Object.Instantiate(m_gameObject, pos, rot)).GetComponent<InstanceObject>();
            obj.transform.parent = m_holder;
            obj.Active(false);
            m_freeInstances.Add(obj);
        }
    }

    public GameObject Get()
    {
        // An empty pool returns null rather than growing, so callers must handle null; m_count
        // fixes the pool size for the whole run.
        if (m_freeInstances.Count <= 0)
        {
            if (Settings.Instance.m_logMessages)
                TDebug.LogWarning("[" + m_type + "] No more instances left.");

            return null;
        }

        // Takes from the front and Return appends to the back, so objects are reused in the order
        // they were returned.
        InstanceObject obj = m_freeInstances[0];
        obj.Active(true);
        m_usedInstances.Add(obj);
        m_freeInstances.RemoveAt(0);

        return obj.gameObject;
    }

    public void ReturnAll()
    {
        InstanceObject[] instObjs = m_usedInstances.ToArray();
        // Iterates over a snapshot because Return removes entries from m_usedInstances; walking
        // the live list would skip items.
        for (int i = instObjs.Length - 1; i >= 0; i--)
            Return(instObjs[i]);

        m_usedInstances.Clear();
    }

    public void Return(GameObject obj)
    {
        Return(obj.GetComponent<InstanceObject>());
    }

    public void Return(InstanceObject obj)
    {
        if (m_usedInstances.Contains(obj))
            m_usedInstances.Remove(obj);

        // An object that is already free is left alone, so returning it twice never adds a
        // duplicate to the free list.
        if (m_freeInstances.Contains(obj))
            return;

        // Anything parented elsewhere while in use is pulled back under this holder so the pool's
        // objects stay grouped and positioned off screen.
        if (obj.transform.parent != m_holder)
            obj.transform.parent = m_holder;

        // The z coordinate is kept, so only x and y move the object off screen.
        obj.transform.position = new Vector3(InstanceManager.OFF_SCREEN_X, InstanceManager.OFF_SCREEN_Y, obj.transform.position.z);
        obj.transform.eulerAngles = Vector3.zero;
        obj.transform.parent = m_holder;

        if (obj.m_resetScale)
            obj.transform.localScale = Vector3.one;

        // The object goes back on the free list before its Reset runs, and it is deactivated only
        // after the reset.
        m_freeInstances.Add(obj);

        // Only the first non-null of Unit, Skill, Corpse and Projectile is reset, so an object
        // carrying several gets only one reset.
        if (obj.Unit != null)
            obj.Unit.Reset(true);
        else if (obj.Skill != null)
            obj.Skill.Reset();
        else if (obj.Corpse != null)
            obj.Corpse.Reset();
        else if (obj.Projectile != null)
            obj.Projectile.Reset();

        obj.Active(false);
    }
}

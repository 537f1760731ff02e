/*
 * Keeps ready-made, inactive copies of prefabs so gameplay can take and give back objects instead
 * of instantiating and destroying them. PoolManager builds its pools in Start from the inspector
 * arrays and serves them by InstanceType, by prefab name or by unit class. It sends a returned
 * object back to its pool using the type and pool name stamped on its PoolObject. InstanceHolder
 * does the per-pool work: it creates the copies and moves them between a free list and a used
 * list. On return it parks each copy off screen, resets its gameplay component and deactivates it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Owns one fixed-size pool per InstanceType and empties some pools when game state events report
/// that a war or battle phase has ended.
/// Every pool is also found by its prefab's name (Get), including the prefabs in m_prefabs that
/// have no InstanceType; the audio sources have a pool of their own.
/// </summary>
public class PoolManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts can read it from their own Start; if several PoolManagers
    /// wake, the last one assigned is kept.
    /// </summary>
    public static PoolManager Instance { get; private set; }

    /// <summary>
    /// Park position for free instances: Populate, Grow and Return move objects to (OFF_SCREEN_X,
    /// OFF_SCREEN_Y), and Return keeps the object's own z.
    /// </summary>
    public static float OFF_SCREEN_X = -10F;
    public static float OFF_SCREEN_Y = 10F;
    /// <summary>
    /// Prefabs whose PoolObject m_type keys one pool each; in Start a prefab whose type is already
    /// taken is skipped with a warning.
    /// </summary>
    public GameObject[] m_instances;
    // Prefabs pooled by name only; each carries a PoolObject with its pool size.
    public GameObject[] m_prefabs;
    // Audio source prefabs, pooled on request (PrepareAudioPool).
    public GameObject[] m_audioPrefabs;
    // The battle field's background texture.
    public Texture battleTexture;
    private Dictionary<InstanceType, InstanceHolder> m_dictionary = new Dictionary<InstanceType, InstanceHolder>();
    /// <summary>
    /// Every pool by prefab name, typed pools included, so Get(string), HolderOf and ModelHolder
    /// can reach both kinds.
    /// </summary>
    private Dictionary<string, InstanceHolder> m_named = new Dictionary<string, InstanceHolder>();
    private InstanceHolder m_audioHolder = null;

    /// <summary>
    /// Get, Get(string) and GetModel return null until Start has built the pools.
    /// </summary>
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
            if (m_dictionary.ContainsKey(holder.m_type))
            {
                TDebug.LogWarning("Two instance objects share the type: " + holder.m_type);
                continue;
            }

            m_dictionary.Add(holder.m_type, holder);
            // The indexer is used rather than Add, so two typed prefabs with the same name leave
            // the later one under that name instead of throwing.
            m_named[holder.m_name] = holder;
        }

        for (int i = 0; m_prefabs != null && i < m_prefabs.Length; i++)
        {
            // Names already taken by a typed pool or an earlier prefab are skipped, so in this
            // loop the first registration of a name wins.
            if (m_named.ContainsKey(m_prefabs[i].name))
            {
                TDebug.LogWarning("Two pooled prefabs share the name: " + m_prefabs[i].name);
                continue;
            }

            m_named.Add(m_prefabs[i].name, new InstanceHolder(m_prefabs[i], this.transform));
        }

        m_initialized = true;
    }

    void Update()
    {
        // Drains every queued GameState event addressed to this instance id each frame, so several
        // phase changes in one frame are all handled.
        while (m_eventManager.HasEvent(Briteto.eEvent.GameState, GetInstanceID()))
        {
            Briteto.EventGameState gameStateEvent = (Briteto.EventGameState)m_eventManager.NextEvent(Briteto.eEvent.GameState, GetInstanceID());

            switch (gameStateEvent.m_state)
            {
                // Each ReturnAll goes through the indexer, so every type named in these cases must
                // have a pool, or a KeyNotFoundException is thrown. BattleEnd empties all the
                // pools that WarPost and WarEnd empty.
                case Briteto.EventGameState.eGameState.WarPost:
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
        if (!m_initialized)
            return null;

        // Throws KeyNotFoundException for a type with no pool; returns null when the pool has no
        // free instance left.
        return m_dictionary[type].Get();
    }

    public void Return(PoolObject obj)
    {
        // When the component's GameObject compares as null under Unity's equality, only the
        // component is destroyed and no pool is touched.
        if (obj.gameObject == null)
        {
            Destroy(obj);
            return;
        }

        InstanceHolder holder = HolderOf(obj);
        // An object that matches no pool is destroyed rather than left active in the scene.
        if (holder == null)
        {
            Destroy(obj.gameObject);
            return;
        }

        holder.Return(obj.gameObject);
    }

    public void Return(GameObject obj)
    {
        // An object without a PoolObject component cannot be matched to a pool, so it is
        // destroyed instead.
        PoolObject poolObject = obj.GetComponent<PoolObject>();
        if (poolObject == null)
        {
            Destroy(obj);
            return;
        }

        InstanceHolder holder = HolderOf(poolObject);
        if (holder == null)
        {
            Destroy(obj);
            return;
        }

        holder.Return(obj);
    }

    /// <summary>
    /// Takes an object from the pool of the prefab with this name; null when there is no such
    /// pool or it is empty.
    /// </summary>
    public GameObject Get(string name)
    {
        if (!m_initialized)
            return null;

        InstanceHolder holder;
        if (!m_named.TryGetValue(name, out holder))
        {
            TDebug.LogWarning("No pool for: " + name);
            return null;
        }

        return holder.Get();
    }

    /// <summary>
    /// A unit's model for the class (UnitClass.AsPoolName names the ones with no InstanceType).
    /// With in_alwaysGet an empty pool is given one more model, as menus must show theirs.
    /// </summary>
    public GameObject GetModel(UnitClass Class, bool isHero = false, bool in_alwaysGet = false)
    {
        if (!m_initialized)
            return null;

        GameObject obj = null;

        // HeroUnitClassCount always maps to the Unit_Skelly pool, whatever isHero says. Each of
        // the six named classes picks a Hero_ or Unit_ pool of one colour. Any other class goes by
        // name through Get(string), which warns when no such pool exists.
        switch (Class)
        {
            case UnitClass.HeroUnitClassCount: obj = m_dictionary[InstanceType.Unit_Skelly].Get(); break;
            case UnitClass.Swordman: obj = isHero ? m_dictionary[InstanceType.Hero_Red].Get() : m_dictionary[InstanceType.Unit_Red].Get(); break;
            case UnitClass.Archer: obj = isHero ? m_dictionary[InstanceType.Hero_Green].Get() : m_dictionary[InstanceType.Unit_Green].Get(); break;
            case UnitClass.Infantry: obj = isHero ? m_dictionary[InstanceType.Hero_Blue].Get() : m_dictionary[InstanceType.Unit_Blue].Get(); break;
            case UnitClass.Heavy: obj = isHero ? m_dictionary[InstanceType.Hero_Purple].Get() : m_dictionary[InstanceType.Unit_Purple].Get(); break;
            case UnitClass.Lancer: obj = isHero ? m_dictionary[InstanceType.Hero_Cyan].Get() : m_dictionary[InstanceType.Unit_Cyan].Get(); break;
            case UnitClass.Thrower: obj = isHero ? m_dictionary[InstanceType.Hero_Yellow].Get() : m_dictionary[InstanceType.Unit_Yellow].Get(); break;
            default: obj = Get(Briteto.Extensions.AsPoolName(Class, isHero)); break;
        }

        // ModelHolder must map classes exactly as the switch above does. Grow raises the pool's
        // m_count, so the extra model stays pooled once returned: a pool of 4 with all 4 in use
        // gets a fifth, and m_count becomes 5.
        if (obj == null && in_alwaysGet)
        {
            InstanceHolder holder = ModelHolder(Class, isHero);
            if (holder != null)
                obj = holder.Grow();
        }

        return obj;
    }

    #region Audio

    public bool AudioPoolReady
    {
        // True once PrepareAudioPool has found its prefab, and false again after CleanUpAudioPool.
        get { return m_audioHolder != null; }
    }

    /// <summary>
    /// Builds the audio source pool from the prefab of that name in m_audioPrefabs.
    /// </summary>
    public void PrepareAudioPool(string prefabName, int count)
    {
        GameObject prefab = null;
        // The loop has no break, so if several prefabs share the name, the last one found is used.
        for (int i = 0; m_audioPrefabs != null && i < m_audioPrefabs.Length; i++)
        {
            if (m_audioPrefabs[i].name == prefabName)
                prefab = m_audioPrefabs[i];
        }

        if (prefab == null)
        {
            TDebug.LogError("No audio source prefab named: " + prefabName);
            return;
        }

        // Built by hand because the type and size come from the caller, not from a PoolObject.
        // Setup must run before Populate, since Populate parents the new instances under the
        // holder that Setup creates. The holder is named Holder_None.
        InstanceHolder holder = new InstanceHolder();
        holder.m_gameObject = prefab;
        holder.m_name = prefabName;
        holder.Setup(InstanceType.None, this.transform, count);
        holder.Populate();
        m_audioHolder = holder;
    }

    public GameObject GetAudio()
    {
        if (m_audioHolder == null)
            return null;

        return m_audioHolder.Get();
    }

    public void ReturnAudio(GameObject obj)
    {
        if (m_audioHolder == null)
        {
            Destroy(obj);
            return;
        }

        m_audioHolder.Return(obj);
    }

    /// <summary>
    /// Destroys every audio source, in use or not.
    /// </summary>
    public void CleanUpAudioPool()
    {
        if (m_audioHolder == null)
            return;

        // Used sources are destroyed one by one because callers may have moved them under other
        // parents. Destroying the holder object also destroys the free sources, which are its
        // children.
        foreach (PoolObject obj in m_audioHolder.m_usedInstances)
        {
            if (obj)
                Destroy(obj.gameObject);
        }

        if (m_audioHolder.m_holder)
            Destroy(m_audioHolder.m_holder.gameObject);

        m_audioHolder = null;
    }

    #endregion

    private InstanceHolder HolderOf(PoolObject obj)
    {
        InstanceHolder holder;

        // Tries the InstanceType first, then the audio pool's name, then the named pools. An
        // object of type None, such as an audio source, can only match by m_poolName, which
        // Populate and Grow stamp.
        if (obj.m_type != InstanceType.None && m_dictionary.TryGetValue(obj.m_type, out holder))
            return holder;

        if (m_audioHolder != null && obj.m_poolName == m_audioHolder.m_name)
            return m_audioHolder;

        if (obj.m_poolName != null && m_named.TryGetValue(obj.m_poolName, out holder))
            return holder;

        return null;
    }

    /// <summary>
    /// Returns null instead of throwing when no pool exists, so GetModel simply skips growing.
    /// </summary>
    private InstanceHolder ModelHolder(UnitClass Class, bool isHero)
    {
        InstanceType type = InstanceType.None;

        switch (Class)
        {
            case UnitClass.HeroUnitClassCount: type = InstanceType.Unit_Skelly; break;
            case UnitClass.Swordman: type = isHero ? InstanceType.Hero_Red : InstanceType.Unit_Red; break;
            case UnitClass.Archer: type = isHero ? InstanceType.Hero_Green : InstanceType.Unit_Green; break;
            case UnitClass.Infantry: type = isHero ? InstanceType.Hero_Blue : InstanceType.Unit_Blue; break;
            case UnitClass.Heavy: type = isHero ? InstanceType.Hero_Purple : InstanceType.Unit_Purple; break;
            case UnitClass.Lancer: type = isHero ? InstanceType.Hero_Cyan : InstanceType.Unit_Cyan; break;
            case UnitClass.Thrower: type = isHero ? InstanceType.Hero_Yellow : InstanceType.Unit_Yellow; break;
        }

        InstanceHolder holder;
        if (type != InstanceType.None)
            return m_dictionary.TryGetValue(type, out holder) ? holder : null;

        return m_named.TryGetValue(Briteto.Extensions.AsPoolName(Class, isHero), out holder) ? holder : null;
    }
}

[Serializable]
public class InstanceHolder
{
    /// <summary>
    /// Instances the pool was built with, plus one for each Grow.
    /// </summary>
    public int m_count;
    public InstanceType m_type = InstanceType.None;
    public string m_name;
    public GameObject m_gameObject;
    public Transform m_holder;
    /// <summary>
    /// Get takes from the front of this list and Return appends to its end; Return skips objects
    /// already here, so no entry is added twice.
    /// </summary>
    public List<PoolObject> m_freeInstances = new List<PoolObject>();
    public List<PoolObject> m_usedInstances = new List<PoolObject>();

    public InstanceHolder()
    {
    }

    /// <summary>
    /// Builds one pool from a prefab, reading the type and pool size from the prefab's own
    /// PoolObject component.
    /// </summary>
    public InstanceHolder(GameObject in_obj, Transform in_trans)
    {
        m_gameObject = in_obj;
        m_name = in_obj.name;
        PoolObject poolObject = m_gameObject.GetComponent<PoolObject>();

        // Sanity checking.
        if (poolObject == null)
        {
            TDebug.LogError(m_gameObject.name + " is missing an instance object component.");
            return;
        }

        // Setup data.
        Setup(poolObject.m_type, in_trans, poolObject.m_count);
        Populate();
    }

    public void Setup(InstanceType type, Transform trans, int count)
    {
        m_type = type;
        m_count = count;

        // Create the holder for the instance.
        m_holder = new GameObject().transform;
        // Each pool's holder sits under the transform passed in, the manager's own in every call
        // shown.
        m_holder.parent = trans;
        m_holder.name = "Holder_" + m_type;
    }

    public void Populate()
    {
        Vector3 pos = new Vector3(PoolManager.OFF_SCREEN_X, PoolManager.OFF_SCREEN_Y, 0F);
        Quaternion rot = Quaternion.identity;

        // Create instances.
        for (int i = 0; i < m_count; i++)
        {
            // Instantiate returns an Object; the cast and GetComponent assume the prefab carries a
            // PoolObject.
            PoolObject obj = ((GameObject)UnityEngine.Object.Instantiate(m_gameObject, pos, rot)).GetComponent<PoolObject>();
            obj.transform.parent = m_holder;
            // This stamped name is how HolderOf finds the pool for objects that have no type.
            obj.m_poolName = m_name;
            obj.Active(false);
            m_freeInstances.Add(obj);
        }
    }

    /// <summary>
    /// Makes one more instance and takes it, for an empty pool that must still give one.
    /// </summary>
    public GameObject Grow()
    {
        Vector3 pos = new Vector3(PoolManager.OFF_SCREEN_X, PoolManager.OFF_SCREEN_Y, 0F);
        PoolObject obj = ((GameObject)UnityEngine.Object.Instantiate(m_gameObject, pos, Quaternion.identity)).GetComponent<PoolObject>();
        obj.transform.parent = m_holder;
        obj.m_poolName = m_name;
        m_count++;

        // Grow skips the free list: the new instance is activated and recorded as used straight
        // away.
        obj.Active(true);
        m_usedInstances.Add(obj);
        return obj.gameObject;
    }

    public GameObject Get()
    {
        // An empty pool gives null rather than growing, so callers must handle null.
        if (m_freeInstances.Count <= 0)
        {
            if (Settings.Instance.m_logMessages)
                TDebug.LogWarning("[" + m_type + "] No more instances left.");

            return null;
        }

        PoolObject obj = m_freeInstances[0];
        obj.Active(true);
        m_usedInstances.Add(obj);
        m_freeInstances.RemoveAt(0);

        return obj.gameObject;
    }

    public void ReturnAll()
    {
        // The list is copied first because Return removes each object from m_usedInstances while
        // the loop runs.
        PoolObject[] poolObjects = m_usedInstances.ToArray();
        for (int i = poolObjects.Length - 1; i >= 0; i--)
            Return(poolObjects[i]);

        m_usedInstances.Clear();
    }

    public void Return(GameObject obj)
    {
        // The object must carry a PoolObject; otherwise Return is handed null and fails on its
        // first use of obj.transform.
        Return(obj.GetComponent<PoolObject>());
    }

    public void Return(PoolObject obj)
    {
        if (m_usedInstances.Contains(obj))
            m_usedInstances.Remove(obj);

        // Returning an object that is already free changes nothing, so a double return leaves one
        // entry.
        if (m_freeInstances.Contains(obj))
            return;

        if (obj.transform.parent != m_holder)
            obj.transform.parent = m_holder;

        // Only x and y are replaced: an object returned at (3, 4, -2) is parked at (-10, 10, -2).
        obj.transform.position = new Vector3(PoolManager.OFF_SCREEN_X, PoolManager.OFF_SCREEN_Y, obj.transform.position.z);
        obj.transform.eulerAngles = Vector3.zero;
        obj.transform.parent = m_holder;

        if (obj.m_resetScale)
            obj.transform.localScale = Vector3.one;

        m_freeInstances.Add(obj);

        // Only the first of Unit, Skill, Corpse and Projectile that is present gets reset.
        if (obj.Unit != null)
            obj.Unit.Reset(true);
        else if (obj.Skill != null)
            obj.Skill.Reset();
        else if (obj.Corpse != null)
            obj.Corpse.Reset();
        else if (obj.Projectile != null)
            obj.Projectile.Reset();

        // Deactivation comes last, after the reset has run on the still active object.
        obj.Active(false);
    }
}

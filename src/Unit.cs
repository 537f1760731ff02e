/*
 * Runs one battlefield soldier: spawning, a per-frame state machine, target choice, movement
 * inside the arena bounds, melee, ranged and area damage, combat-fragment triggers and the death
 * sequence. NewUpdate is the per-frame entry point. It reads buff and war-start events until
 * battle begins, then calls UpdateState, which hands off to one UpdateState method for m_curState,
 * and it spreads bounds, layer and facing work over frames. ChangeState is the one place in this
 * class that writes m_curState; it asks FilterChangeState first, then runs exit and enter actions.
 * Units share state through each other's targeter lists and circler slot tables, which the Target
 * setter and the circling code keep in step. _alive turns true only in Spawn or in SpawnUnit's
 * HeroUnitClassCount branch, and death runs OnKill, a death coroutine and finally Kill, which
 * raises m_cleanup for CanReturn.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Briteto;

public class Unit : Entity
{
    #region Members

    #region Public

    /// <summary>
    /// Damage totals shared by every Unit, one per class. Damage adds to them by the attacking
    /// class when the attacker is not a hero, after the strength or weakness multiplier has been
    /// applied. Nothing in this class resets them.
    /// </summary>
    public static float heavyDamage = 0, infantryDamage = 0, lancerDamage = 0, swordmanDamage = 0, throwerDamage = 0, archerDamage = 0;

    /// <summary>
    /// Damage scales incoming damage by this factor when UnitManager says the attacker's class is
    /// strong against this unit's class; a 10-point hit becomes 15.
    /// </summary>
    public const float DAMAGE_MULTIPLIER_UNIT_STRENGTH = 1.5f;
    /// <summary>
    /// Used the same way when the attacker is weak against this class, so a 10-point hit becomes 5.
    /// </summary>
    public const float DAMAGE_MULTIPLIER_UNIT_WEAKNESS = 0.5f;

    /// <summary>
    /// Count doubles as None and is the starting value of m_curState. ChangeState has no exit case
    /// for it, so the first transition runs only enter actions, and UpdateState does no work for it
    /// or for Spawning.
    /// </summary>
    public enum State { Spawning, Idle, Searching, Attacking, Moving, Panic, OutOfBattle, Retreat, Charge, Count, None = Count }
    /// <summary>
    /// SpawnUnit replaces this object wholesale with the one UnitManager.GetStats returns, so
    /// values set on the earlier object only survive when they are copied elsewhere.
    /// </summary>
    public Stats m_stats = new Stats();
    public Skeleton m_skeleton = null;
    /// <summary>
    /// The Target setter puts this unit in the target's R list when its attack type is Ranged and
    /// in the M list otherwise. FindClosest reads both lists to spread attackers across enemies.
    /// </summary>
    public List<Unit> m_targetersR = new List<Unit>();      // Archers and Throwers
    public List<Unit> m_targetersM = new List<Unit>();      // Melee units that want to attack this unit
    /// <summary>
    /// OnKillDeath adds one to the killer's count, and OnKill combat effects that carry condition
    /// data compare this count with conditionInt.
    /// </summary>
    public int m_kills = 0;
    public Transform m_pivotFeet = null;
    public bool m_controlled = false;
    /// <summary>
    /// While this is set and the unit is alive, NewUpdate zeroes health and calls OnKill with a
    /// knockback of 0.5. OnKillDeath is not run, so no kill is credited.
    /// </summary>
    public bool m_toBunny = false;
    /// <summary>
    /// UpdateBounds does no clamping while this is set, and PrepareForBattle sends the unit into
    /// Retreat instead of Idle.
    /// </summary>
    public bool m_toRetreat = false;
    public int m_chanceToBattleCry = 5;
    /// <summary>
    /// UnitSpawned sets this for player archers whose combat fragment carries a Burn effect, and
    /// Shoot then calls SetFire on each arrow.
    /// </summary>
    public bool m_fireArrows = false;
    /// <summary>
    /// Damage adds each hit that passes the accuracy roll, and Reset clears the list.
    /// </summary>
    public List<Damage> m_damageHistory = new List<Damage>();
    /// <summary>
    /// ChangeState is the only writer of this field in this class.
    /// </summary>
    public State m_curState = State.Count;

    #endregion

    #region Protected

    /// <summary>
    /// Change it only through the Target property, so that the old and new target's targeter lists
    /// stay in step.
    /// </summary>
    protected Unit m_target = null;
    /// <summary>
    /// The enemy whose circle slot this unit holds. UpdateStateSearching sets it, and the Target
    /// setter releases the slot when a real target is taken.
    /// </summary>
    private Unit circling = null;
    /// <summary>
    /// Slot number given out by circling.GetCirclerIndex. The slot's angle is 2π divided by the
    /// circler count, times this index.
    /// </summary>
    public int m_circleIndex = 0;
    protected UnitCollider m_collider = null;
    protected UnitManipulator m_manipulator = null;
    protected User m_user = null;
    protected UnitManager m_unitManager = null;
    protected ArmyManager m_armyManager = null;
    protected GameObject attributeObject = null;
    protected Transform myTransform = null;
    protected Transform myETransform = null;
    protected bool m_colourFlashing = false;
    /// <summary>
    /// True while this unit is circling a lone enemy instead of fighting. Entering Idle clears it.
    /// While it is set, UpdateStateMoving treats any arrival as final and skips the crowd check.
    /// </summary>
    private bool m_circleOfDeath = false;
    /// <summary>
    /// Radii of the ellipse that circlers stand on. Slot 1 of 4 sits at π/2, giving an offset of
    /// (0, 2) from the circled unit.
    /// </summary>
    Vector2 circleOfDeathDim = new Vector2(4, 2); // width, height (scale for the clamp)
    /// <summary>
    /// Maps the instance IDs of units circling this unit to their slot numbers. GetCirclerIndex
    /// hands out the next slot, equal to the current count.
    /// </summary>
    Dictionary<int, int> circlerIDs = new Dictionary<int, int>();
    public List<int> d_circlerSlots = new List<int>();
    /// <summary>
    /// RemoveCirclerIndex sets this so that UpdateCirclers renumbers the remaining slots on the
    /// next frame.
    /// </summary>
    private bool m_recalcCircleOfDeath = false;

    /// <summary>
    /// Holds an absolute Time.time deadline, with 0 meaning nothing is pending. UpdateStateIdle
    /// moves to Searching once Time.time reaches it.
    /// </summary>
    protected float t_search = 0.0f;    // Time remaining until unit begins searching
    /// <summary>
    /// Holds the Time.time of the last blood decal. Bleed spawns another only once m_goreTimer
    /// seconds have passed since then.
    /// </summary>
    protected float t_bleed = 0.0f;     // Time remaining until unit bleeds again
    /// <summary>
    /// Holds the Time.time of the next cheer in Idle; 0 turns cheering off unless m_victoryCheer is
    /// set.
    /// </summary>
    protected float t_cheer = 0.0f;     // Time remaining until unit attempts to cheer
    /// <summary>
    /// Longest start delay that PrepareForBattle spreads across an army's depth.
    /// </summary>
    protected float t_max = 3.0f;
    /// <summary>
    /// Time after which other units may push this one aside in CheckUnitCollision; UpdateStateIdle
    /// sets it back to 0 once that time has passed.
    /// </summary>
    protected float t_move = 0.0f;
    /// <summary>
    /// A countdown in seconds, not a timestamp. NewUpdate subtracts deltaTime from it, and
    /// AssessTargets switches to a closer attacker only when it has reached 0 or less, then sets it
    /// back to 3.
    /// </summary>
    protected float t_targetAttackerCD = 3;

    /// <summary>
    /// False until a WarStart event or entering Searching sets it. While false, NewUpdate reads
    /// queued events. Once true, UpdateState stops running for dead units.
    /// </summary>
    protected bool m_battle = false;
    /// <summary>
    /// While true, the Destination setter keeps player units at or left of m_army1X and other units
    /// at or right of m_army2X.
    /// </summary>
    protected bool m_useXClamp = true;
    /// <summary>
    /// Entering Spawning clears this so that FilterChangeState rejects every change until Spawn
    /// sets it again.
    /// </summary>
    protected bool m_canChangeState = true;
    /// <summary>
    /// Once set by CheerFlip, FilterChangeState rejects every state change, and Idle keeps cheering
    /// and flipping until Reset clears it.
    /// </summary>
    protected bool m_victoryCheer = false;
    protected bool m_spawned = false;

    /// <summary>
    /// UpdateStateAttacking writes the chase direction here. MoveInDirection uses it once and then
    /// sets it back to zero.
    /// </summary>
    protected Vector3 m_moveDirection = Vector3.zero;

    /// <summary>
    /// Damage runs the kill path only while this is 0.
    /// </summary>
    protected int m_diedOnFrame = 0;

    /// <summary>
    /// GetInstanceID value recorded in Start; it stays -1 before Start runs. Events addressed to
    /// this unit and circler tables are keyed by it.
    /// </summary>
    protected int m_instanceID = -1;
    /// <summary>
    /// Counts the crowd nudges in CheckUnitCollision, which only sets a new destination while this
    /// is below 10. SpawnUnit resets it.
    /// </summary>
    private int moveCount = 0;

    #endregion

    #region Private

    private UnitClass _class = UnitClass.None;
    /// <summary>
    /// When Up or Down, UpdateStateAttacking chases straight along that axis instead of toward the
    /// target. TriggerExit resets it to None once the collision count drops to 0.
    /// </summary>
    private eDirection forceDirection = eDirection.None;
    private bool _alive = false;
    private int collisions = 0;
    /// <summary>
    /// Time.time until which UpdateBounds does no clamping; 0 means no suspension.
    /// </summary>
    private float ignoreBoundsTimer = 0.0f;
    /// <summary>
    /// Attributes waiting to be shown above the unit. NewUpdate shows the oldest one on roughly one
    /// frame in twenty, and effectQueue is drained alongside it.
    /// </summary>
    private List<Fragment.Attribute> attributeQueue = new List<Fragment.Attribute>();
    private List<Effect> effectQueue = new List<Effect>();

    #endregion

    #endregion

    #region Properties

    public float CurrentHealth
    {   get { return m_stats.m_health; }        }

    /// <summary>
    /// Gives current health as a fraction of max health; 30 of 120 gives 0.25.
    /// </summary>
    public float CurrentHealthPercent
    {   get { return m_stats.m_health / m_stats.m_healthM; }    }

    public float SearchIdleTime
    {
        get { return t_search; }
        set { t_search = value; }
    }
    /// <summary>
    /// Needs m_collider, which SetupVisuals assigns from the skeleton.
    /// </summary>
    public Bounds UnitBounds
    {
        get { return m_collider.m_collider.bounds; }
    }

    /// <summary>
    /// Half-size of the collider bounds, or zero before SetupVisuals has given the unit a collider.
    /// </summary>
    public Vector3 ColliderExtents
    {   get { return m_collider != null ? m_collider.m_collider.bounds.extents : Vector3.zero; }    }

    public Vector3 Position
    {   get { return myTransform.position; }    }

    public Unit Target
    {
        get
        {
            return m_target;
        }
        // A non-null value is taken only while the unit is alive, not charging, and not circled by
        // that value. Any other non-null value is ignored, so a dead unit keeps its old reference.
        // Null only unregisters this unit from the old target and clears the field.
        set
        {
            if (value != null && Alive && m_curState != Unit.State.Charge && !value.IsCirclingUnit(this))
            {
                // Taking a real target ends circling, giving the slot back so the other circlers
                // can be renumbered.
                if (circling != null)
                {
                    circling.RemoveCirclerIndex(m_instanceID);
                    circling = null;
                }

                // Leaves the old target's targeter list before joining the new one, so
                // FindClosest's counts on other units stay correct.
                if (m_target != null)
                {
                    if (AttackType == AttackType.Ranged)
                    { m_target.m_targetersR.Remove(this); }
                    else { m_target.m_targetersM.Remove(this); }
                }

                m_target = value;

                // Ranged attackers count half as much as melee attackers in FindClosest's score,
                // which is why they are kept in a separate list.
                if (AttackType == AttackType.Ranged)
                {
                    m_target.m_targetersR.AddUnique(this);
                }
                else
                {
                    m_target.m_targetersM.AddUnique(this);
                }

                // Runs even when the same target is assigned again. Entering Attacking clears any
                // destination, though FilterChangeState may still reject the change.
                ChangeState(State.Attacking);
            }
            else if (value == null && m_target != null)
            {
                // Reached only when null is assigned while a target is held. Entering Idle or
                // Searching goes through this path.
                if (AttackType == AttackType.Ranged)
                {
                    m_target.m_targetersR.Remove(this);
                }
                else
                {
                    m_target.m_targetersM.Remove(this);
                }

                m_target = value;
            }
        }
    }

    public override Vector2 Destination
    {
        get
        {
            return m_destination;
        }
        // Vector2.zero means "no destination" and is stored without clamping.
        set
        {
            m_destination = value;

            if (m_destination != Vector2.zero)
            {
                Vector3 extents = ColliderExtents;
                // y is clamped so that the whole collider height fits: with m_minY -4, m_maxY 2
                // and extents.y 0.5, h is 1, so a requested y of 1.8 becomes 1.
                float h = extents.y * 2;

                float y = Mathf.Clamp(m_destination.y, m_unitManager.m_minY, m_unitManager.m_maxY - h);
                float x;

                // The side clamp pulls player destinations past m_army1X back to it and pushes
                // others short of m_army2X out to it. The x clamp that follows keeps the collider,
                // scaled by localScale.x, inside m_minX to m_maxX.
                if (m_useXClamp)
                {
                    switch (Controller)
                    {
                        case (UnitControl.Player):
                            m_destination = (m_destination.x > m_unitManager.m_army1X) ? new Vector3(m_unitManager.m_army1X, y) : new Vector3(m_destination.x, y);
                            break;
                        default:
                            m_destination = (m_destination.x < m_unitManager.m_army2X) ? new Vector3(m_unitManager.m_army2X, y) : new Vector3(m_destination.x, y);
                            break;
                    }
                }
                
                // Now clamp againt the max x boundaries
                x = Mathf.Clamp(m_destination.x, m_unitManager.m_minX + extents.x * myTransform.localScale.x, m_unitManager.m_maxX - extents.x * myTransform.localScale.x);

                // The result is a z-less point; MoveToDestination also flattens z to 0.
                m_destination = new Vector3(x, y);
            }
        }
    }

    public bool Alive
    {   get { return _alive; }  }

    public Stats Stats
    {   get { return m_stats; } }

    public UnitClass Class
    {
        get { return _class; }
        set
        {
            m_stats.m_class = value;
            _class = value;
        }
    }

    public UnitControl Controller
    {   get { return m_stats.m_control; }   }

    public int Combo
    {   get { return m_stats.m_comboLevel; }     }

    public AttackType AttackType
    {   get { return m_stats.m_attackType; }    }

    public bool Moving
    {   get; protected set;     }
    #endregion

    #region Overrides

    /// <summary>
    /// Caches the singletons and the transform before base.Awake runs, in case the base class needs
    /// them.
    /// </summary>
    protected override void Awake()
    {
        m_user = User.Instance;
        m_armyManager = ArmyManager.Instance;
        m_unitManager = UnitManager.Instance;

        myTransform = gameObject.transform;

        // Points the Entity's Unit reference at this object, so code holding an Entity, such as a
        // projectile owner or a damage attacker, can reach the Unit.
        this.Unit = this;
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        m_manipulator = GetComponent<UnitManipulator>();

        // Must be known before any event lookup or circler registration, since both are keyed by
        // it.
        m_instanceID = GetInstanceID();

        // Units that are not yet spawned, and are not of class HeroUnitClassCount, start in Idle.
        if (Class != UnitClass.HeroUnitClassCount && m_spawned == false)
        {
            ChangeState(Unit.State.Idle);
        }
    }
    
    public override void NewUpdate()
    {
        // A pause stops everything this frame, including the attack-retarget countdown.
        if (m_gameManager.Paused)
        {   return; }

        if (Effectable.Any)
        {   Effectable.NewUpdate(); }

        if (m_spriteOrderer != null && m_exists)
        {   m_spriteOrderer.NewUpdate(); }

        // Events are read only before battle. Entering Searching or a WarStart event sets
        // m_battle, after which queued buffs are no longer read here.
        if (!m_battle)
        {   UpdateEvents();     }

        // Applies any slot renumbering that RemoveCirclerIndex asked for before the state update
        // uses the slot indices.
        UpdateCirclers();

        // Taken before UpdateState moves the unit, so an attribute display appears where the unit
        // stood at the start of the frame.
        Vector3 original = myTransform.position;
        int FC = Time.frameCount;

        // Runs every frame the flag is set while alive; OnKill clears _alive, so this fires once.
        if (m_toBunny && Alive)
        {
            m_stats.m_health = 0;
            OnKill(0.5f);
        }

        if (m_spawned)
        {
            if (attributeQueue.Count > 0)
            {
                // Random.Range with ints excludes the maximum, so this matches 1 of 20 values,
                // about a 5% chance each frame.
                if (UnityEngine.Random.Range(0, 20) == 1)
                {
                    GameObject attributeGained = PoolManager.Instance.Get("Effect_AttributeGained");

                    if (attributeGained != null)
                    {
                        attributeGained.transform.position = original;
                        attributeGained.transform.parent = myTransform;
                        attributeGained.GetComponent<uiAttributeDisplay>().SetAttribute(attributeQueue[0]);
                        attributeQueue.RemoveAt(0);

                        // An effect is applied only when an attribute display has just been shown,
                        // so effects pop in step with attributes.
                        if (effectQueue != null && effectQueue.Count > 0)
                        {
                            if (effectQueue[0] != null)
                            {
                                m_effectable.ApplyEffect(effectQueue[0], myETransform.position);
                                effectQueue.RemoveAt(0);
                            }
                        }
                    }
                }
            }
        }

        UpdateState();

        // Spreads work over a six-frame cycle: on frames 600, 601 and 602 it runs bounds, then
        // layers, then facing, and none runs on 603 to 605.
        if (FC % 6 == 0)
        {
            UpdateBounds();
        }
        if (FC % 6 == 1)
        {   UpdateLayers();     }

        if (FC % 6 == 2)
        {
            UpdateUnitFlip();
        }

        // Counts down in real seconds. AssessTargets sets it back to 3 after a retarget check.
        if (t_targetAttackerCD > 0)
        {   t_targetAttackerCD -= Time.deltaTime;      }
    }

    /// <summary>
    /// Runs when the object is disabled, for example when it goes back to the pool. It puts the
    /// animator back to normal speed and drops manual control so the next user of this object
    /// starts clean.
    /// </summary>
    void OnDisable()
    {
        if (m_animator && m_animator.speed != 1)
        {
            m_animator.speed = 1;
        }

        if (m_controlled)
        {   m_controlled = false;     }

        RemoveAttachments();
    }

    /// <summary>
    /// A projectile fired by the other side hits this unit; projectiles from units with the same
    /// controller pass through.
    /// </summary>
    public void TriggerEnter(GameObject in_obj)
    {
        Projectile proj = in_obj.GetComponent<Projectile>();

        if (proj != null)
        {
            if (proj.m_owner.Unit.Controller != Controller)
            {
                proj.HitTarget(gameObject);
            }
        }
    }

    /// <summary>
    /// SetupVisuals wires this to the collider's ExitDelegate. Once the counter falls to zero or
    /// below, any forced Up or Down chase direction is cleared.
    /// </summary>
    public void TriggerExit(GameObject in_obj)
    {
        collisions--;

        if (collisions <= 0)
        {
            forceDirection = eDirection.None;
        }
    }
    #endregion

    #region Events

    private void UpdateEvents()
    {
        // Drains every UnitBuff event addressed to this instance so none carries over to the next
        // frame.
        while (m_eventManager.HasEvent(eEvent.UnitBuff, m_instanceID))
        {
            // Only the player's units take buffs; the others read past them.
            if (Controller != UnitControl.Player)
            {   m_eventManager.NextEvent(eEvent.UnitBuff, m_instanceID); continue; }

            // A Heros buff on a non-hero, or a Units buff on a hero, returns from the whole
            // method. The event is still consumed, but the game-state loop below is skipped this
            // frame.
            EventUnitBuff bKillBuff = (EventUnitBuff)m_eventManager.NextEvent(eEvent.UnitBuff, m_instanceID);

            switch (bKillBuff.m_target)
            {
                default:
                    break;
                case EventUnitBuff.Target.Heros:
                    {
                        if (Hero == null)
                        { return; }
                    }
                    break;
                case EventUnitBuff.Target.Units:
                    {
                        if (Hero != null)
                        { return; }
                    }
                    break;
            }

            // The event value is a percentage: 25 gives 0.25, which goes to all six stat buffs.
            float kill_buff = bKillBuff.m_value * 0.01f;

            m_stats.Buff(Stats.Stat.Accuracy, kill_buff, 0.0f);
            m_stats.Buff(Stats.Stat.AttackSpeed, kill_buff, 0.0f);
            m_stats.Buff(Stats.Stat.Health, kill_buff, 0.0f);
            m_stats.Buff(Stats.Stat.MoveSpeed, kill_buff, 0.0f);
            m_stats.Buff(Stats.Stat.Range, kill_buff, 0.0f);
            m_stats.Buff(Stats.Stat.Strength, kill_buff, 0.0f);
        }

        // Battle start
        while (m_eventManager.HasEvent(eEvent.GameState, m_instanceID))
        {
            // At WarStart a pending search is pushed to 1 to 2 seconds from now, the bounds
            // suspension set by PrepareForBattle is lifted, and battle mode starts.
            EventGameState eventGameState = (EventGameState)m_eventManager.NextEvent(eEvent.GameState, m_instanceID);

            if (eventGameState.m_state == EventGameState.eGameState.WarStart)
            {
                // A t_search of 0 means nothing is pending, and it stays 0.
                if (t_search != 0)
                {
                    t_search = Time.time + UnityEngine.Random.Range(1.0f, 2.0f);
                }
                ignoreBoundsTimer = 0.0f;

                m_battle = true;
            }
        }
    }

    protected void UpdateUnitFlip(bool skipCheck = false)
    {
        // skipCheck true makes the call do nothing.
        if (skipCheck)
        {   return; }

        // Faces the target when there is one, otherwise the destination. An xDiff of exactly 0
        // leaves the facing as it is.
        if (m_target != null || m_destination != Vector2.zero)
        {
            float xDiff = (m_target != null) ? m_target.Position.x : m_destination.x;
            xDiff -= myTransform.position.x;

            if (xDiff < 0 && m_direction == eDirection.Right)
            {   ChangeDirection();  }
            else if (xDiff > 0 && m_direction == eDirection.Left)
            {   ChangeDirection();  }
        }
    }

    /// <summary>
    /// Pushes the unit back inside the arena rectangle. The collider's half-width is kept inside on
    /// x, and the feet position plus the full collider height is kept inside on y.
    /// </summary>
    public void UpdateBounds()
    {
        // Units being thrown, exploded, pulled or retreating are allowed outside the arena.
        if (!Alive || m_effectable.Airborne || m_effectable.Exploded || m_effectable.Gravity || m_toRetreat)
        {   return; }

        // Once the suspension time has passed it resets to 0, and clamping resumes in the same
        // call.
        if (ignoreBoundsTimer != 0)
        {
            if (Time.time >= ignoreBoundsTimer)
            {   ignoreBoundsTimer = 0.0f;   }
            else
            {   return; }
        }

        bool changed = false;
        Vector3 pos = myTransform.position;
        Vector3 extents = ColliderExtents;
        float h = extents.y * 2;

        // With m_minX -10 and extents.x 0.4, a unit at x -9.8 has its left edge at -10.2, so it is
        // moved to -9.6.
        if (pos.x - extents.x <= m_unitManager.m_minX)
        {
            pos = new Vector3(m_unitManager.m_minX + extents.x, pos.y, pos.z);
            changed = true;
        }
        else if (pos.x + extents.x >= m_unitManager.m_maxX)
        {
            pos = new Vector3(m_unitManager.m_maxX - extents.x, pos.y, pos.z);
            changed = true;
        }

        if (pos.y <= m_unitManager.m_minY)
        {
            pos = new Vector3(pos.x, m_unitManager.m_minY, pos.z);
            changed = true;
        }
        else if (pos.y + h >= m_unitManager.m_maxY)
        {
            pos = new Vector3(pos.x, m_unitManager.m_maxY - h, pos.z);
            changed = true;
        }

        // The transform is written only when a bound was crossed, so a unit that stays inside
        // keeps its exact position.
        if (changed)
        {   myTransform.position = pos;     }
    }

    /// <summary>
    /// The effect is queued only when it is non-null, so the two queues can differ in length. An
    /// effect is applied only when an attribute pops in NewUpdate.
    /// </summary>
    public void QueueAttribute(Fragment.Attribute attribute, Effect effect = null)
    {
        attributeQueue.Add(attribute);

        if (effect != null)
        {   effectQueue.Add(effect);    }
    }

    /// <summary>
    /// Applies the selected hero's combat-fragment passives to this unit. It runs once from
    /// SpawnUnit and, for a Range effect, again every second through InvokeRepeating until OnKill
    /// cancels it.
    /// </summary>
    private void UnitSpawned()
    {
        CombatFragment combat = (CombatFragment)m_user.GetEquippedFragment(m_user.m_selectedHero, Fragment.Type.Combat);

        if (combat == null)
        {   return; }

        // Visits the effects in array order, so a failed chance roll further down ends the scan
        // for every later effect as well.
        for (int i = 0; i < combat.effects.Length; i++)
        {
            CombatEffect effect = combat.effects[i];

            // Only the player's archers get fire arrows, and only from a Burn effect whose caster
            // class is Archer.
            if (Controller == UnitControl.Player && effect.caster == _class && _class == UnitClass.Archer && effect.attribute == Fragment.Attribute.Burn)
            {
                m_fireArrows = true;
            }

            if (effect.condition == Fragment.Condition.Passive)
            {
                // Range(0, 100) gives 0 to 99, and the roll fails when it is above conditionInt:
                // with 30 it passes on 0 to 30. This break leaves the for loop, not just this
                // effect.
                if (effect.conditionType == CombatEffect.DataType.Percent && UnityEngine.Random.Range(0, 100) > effect.conditionInt)
                {   break;  }

                // IsInvoking stops a second repeating schedule from being started on each repeated
                // call.
                if (effect.conditionType == CombatEffect.DataType.Range && !IsInvoking("UnitSpawned"))
                {   InvokeRepeating("UnitSpawned", 1.0f, 1.0f);  }

                // Passive effects have no responder, so the unit is the only party passed.
                if (effect.CanCaster(Controller, Class, IsHero))
                {   effect.DoAttribute(this, null);  }
            }
        }
    }

    /// <summary>
    /// Runs once on the killing blow, after OnKill. It credits the killer, may show a chat line,
    /// and then fires OnKill effects, with the killer as caster, and OnDeath effects, with this
    /// unit as caster.
    /// </summary>
    private void OnKillDeath(Damage in_d)
    {
        // A null attacker means no credit and no OnKill or OnDeath effects, since both cases break
        // early.
        Unit killer = (in_d.m_attacker != null) ? in_d.m_attacker.Unit : null;
        UnitControl killerControl = (killer == null) ? UnitControl.None : killer.Controller;
        UnitClass killerClass = (killer == null) ? UnitClass.None : killer.Class;

        if (killer != null)
        {
            killer.m_kills++;

            // m_chanceToTalkOnKill is a percentage tested against a roll of 0 to 99.
            if (UnityEngine.Random.Range(0, 100) < m_settings.m_chanceToTalkOnKill)
            {
                GameObject bubbleObject = m_poolManager.Get("ChatBubble");

                if (bubbleObject)
                {
                    ChatBubble bubble = bubbleObject.GetComponent<ChatBubble>();

                    if (bubble)
                    {
                        bubble.SetControl(killerControl);
                        Transform chatPivot = killer.m_skeleton.m_chatPivot;
                        bubbleObject.transform.parent = chatPivot;
                        // The bubble is parented to the killer's chat pivot, so it follows the
                        // killer, and gets a fixed z of -30.
                        bubbleObject.transform.position = new Vector3(chatPivot.position.x, chatPivot.position.y, -30f);
                        bubble.Randomize(true);
                    }
                }
            }
        }

        CombatFragment combat = (CombatFragment)m_user.GetEquippedFragment(m_user.m_selectedHero, Fragment.Type.Combat);

        if (combat == null)
        {   return; }

        // The break statements in this switch leave only the case; every effect is still checked.
        for (int i = 0; i < combat.effects.Length; i++)
        {
            CombatEffect effect = combat.effects[i];

            switch (effect.condition)
            {
                case Fragment.Condition.OnKill:
                    {
                        if (killer == null)
                        {   break;  }

                        // Empty condition data lets the effect fire on every kill. Otherwise it
                        // fires only when the kill count equals conditionInt, so 5 fires on the
                        // fifth kill only.
                        bool killsMatch = effect.conditionData == string.Empty || killer.m_kills == effect.conditionInt;

                        if (effect.CanCaster(killerControl, killerClass, killer.IsHero) && killsMatch && effect.CanResponder(Controller, Class, IsHero))
                        {   effect.DoAttribute(killer, this);   }
                    }
                    break;
                case Fragment.Condition.OnDeath:
                    {
                        if (killer == null)
                        {   break;  }

                        if (effect.CanCaster(Controller, Class, IsHero))
                        {
                            // Same roll as in UnitSpawned, but this break leaves only the switch
                            // case.
                            if (effect.conditionType == CombatEffect.DataType.Percent && UnityEngine.Random.Range(0, 100) > effect.conditionInt)
                            {   break;  }

                            if (effect.CanResponder(killerControl, killerClass, killer.IsHero))
                            {   effect.DoAttribute(this, killer);   }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Fires combat-fragment effects after a hit this unit survives. OnHit uses the attacker as
    /// caster, OnHurt uses this unit as caster, and OnHealth fires while health is at or below a
    /// fraction of max health.
    /// </summary>
    private void OnHitHurtHealth(Unit attacker)
    {
        CombatFragment combat = (CombatFragment)m_user.GetEquippedFragment(m_user.m_selectedHero, Fragment.Type.Combat);

        if (combat == null)
        {   return; }

        UnitControl attackerControl = (attacker == null) ? UnitControl.None : attacker.Controller;
        UnitClass attackerClass = (attacker == null) ? UnitClass.None : attacker.Class;

        for (int i = 0; i < combat.effects.Length; i++)
        {
            CombatEffect effect = combat.effects[i];
            // One roll is made per effect and shared by the Percent checks below.
            int chance = UnityEngine.Random.Range(0, 100);

            switch (effect.condition)
            {
                case Fragment.Condition.OnHit:
                    {
                        if (attacker == null)
                        {   break;  }

                        // OnHit requires the attacker to be an allowed caster and this unit an
                        // allowed responder.
                        if (effect.CanCaster(attackerControl, attackerClass, attacker.IsHero) && effect.CanResponder(Controller, Class, IsHero))
                        {
                            if (effect.conditionType == CombatEffect.DataType.Percent && chance > effect.conditionInt)
                            {   break;  }

                            effect.DoAttribute(attacker, this);
                        }
                    }
                    break;
                case Fragment.Condition.OnHurt:
                    {
                        if (attacker == null)
                        {   break;  }

                        // OnHurt swaps the roles: this unit casts back at the attacker.
                        if (effect.CanCaster(Controller, Class, IsHero) && effect.CanResponder(attackerControl, attackerClass, attacker.IsHero))
                        {
                            if (effect.conditionType == CombatEffect.DataType.Percent && chance > effect.conditionInt)
                            {   break;  }

                            effect.DoAttribute(this, attacker);
                        }
                    }
                    break;
                case Fragment.Condition.OnHealth:
                    {
                        // With m_healthM 200 and conditionFloat 0.25 the threshold is 50. The
                        // effect fires on every surviving hit while health stays at or below 50,
                        // with no chance roll.
                        float threshold = Stats.m_healthM * effect.conditionFloat;
                        bool belowThreshold = Stats.m_health <= threshold;

                        if (effect.CanCaster(Controller, Class, IsHero) && belowThreshold)
                        {   effect.DoAttribute(this, attacker);     }
                    }
                    break;
            }
        }
    }
    #endregion

    #region Spawning

    /// <summary>
    /// Prepares a pooled unit for a new life. It loads stats, builds the visual model, sets facing
    /// and colour, and then either makes a HeroUnitClassCount unit live at once or enters Spawning,
    /// which waits for Spawn.
    /// </summary>
    public void SpawnUnit(UnitClass in_class, int in_combo = 3, bool in_spec = false, UnitControl in_control = UnitControl.Player, int in_lvl = 1)
    {
        // Resets the nudge count so this life gets a fresh allowance of crowd nudges.
        moveCount = 0;
        m_stats.m_level = in_lvl;
        // Sets _class through the Class setter; that field is what survives the stats replacement
        // below.
        Class = in_class;
        m_stats.m_control = in_control;
        m_stats.m_comboLevel = in_combo;

        // The level is passed in through m_stats.m_level, which was set two lines up.
        m_stats = UnitManager.GetStats(in_class, m_stats.m_level, in_combo, in_control, IsHero);
        // The view distance is the attack distance plus 1.5, so an attack distance of 2 gives 3.5.
        m_stats.m_viewDistance = m_stats.m_attackDistance + 1.5f;
        m_stats.m_colour = Color.white;

        // Runs before SetupVisuals, so passive effects act on the unit before its model is
        // attached.
        UnitSpawned();

        SetupVisuals();

        // Without a model there is nothing to animate, so the object goes straight back to its
        // pool.
        if (m_skeleton == null)
        {
            Debug.LogError("Could not setup visuals for class: " + in_class);
            GetComponent<PoolObject>().Return();
            return;
        }

        m_skeleton.transform.localScale = m_skeleton.OriginalScale;

        // Player units face right. Others are flipped only if they currently face right, since
        // ChangeDirection toggles the facing.
        switch (in_control)
        {
            case UnitControl.Player:
                m_direction = eDirection.Right;
                break;
            default:
                if (m_direction == eDirection.Right)
                {   ChangeDirection();  }
                break;
        }

        ResetProjectileVisual();
        ChangeColour(m_stats.m_colour);

        // Classes at or above HeroUnitClassCount ignore the army-side clamp on destinations.
        if (in_class >= UnitClass.HeroUnitClassCount)
        {   m_useXClamp = false;    }

        // A HeroUnitClassCount unit skips Spawning: it is alive, in battle and Searching at once.
        if (in_class == UnitClass.HeroUnitClassCount)
        {
            m_spawned = true;
            _alive = true;
            m_useXClamp = false;
            m_battle = true;
            ChangeState(State.Searching);
        }
        else
        {
            // Combo scaling applies only to non-hero units; heroes go through the virtual
            // HeroSetup instead.
            if (Hero != null)
            {   HeroSetup();    }
            else
            {   SetComboScale();    }

            // Entering Spawning blocks further state changes and starts the spawn effect, which
            // leads to Spawn.
            ChangeState(State.Spawning);

            // Runs after SetComboScale, so a special unit ends up with the large scale whatever
            // its combo.
            if (in_spec)
            {   SetSpecial();   }
        }
    }

    protected virtual void HeroSetup()
    {
    }

    /// <summary>
    /// Swaps in a fresh pooled model for the current class and wires its skeleton, animator,
    /// collider and pivots into this unit and its helpers.
    /// </summary>
    private void SetupVisuals()
    {
        GameObject model = m_poolManager.GetModel(Class, Hero != null, false);

        // The old model's collider delegates are cleared before it goes back to the pool, so it
        // cannot call this unit once another unit picks it up.
        if (m_entity)
        {
            if (m_collider != null)
            {
                m_collider.EnterDelegate = null;
                m_collider.ExitDelegate = null;
            }

            m_poolManager.Return(m_entity);
            m_entity = null;
        }

        if (model != null)
        {
            model.GetComponent<Collider>().enabled = true;

            m_entity = model;
            myETransform = m_entity.transform;
            myETransform.parent = m_pivotFeet;
            myETransform.localPosition = Vector3.zero;

            m_skeleton = m_entity.GetComponent<Skeleton>();
            m_skeleton.m_animationMan.SetUnit(this);
            m_animator = m_skeleton.m_animator;
            m_collider = m_skeleton.m_unitCollider;
            CenterPivot = m_skeleton.m_pivot;
            // Records the model's base scale; SetComboScale and SetSpecial multiply this value.
            m_stats.m_scale = myETransform.localScale;
            m_effectable.m_masterSkeleton = m_skeleton;

            if (!m_manipulator)
            {   m_manipulator = GetComponent<UnitManipulator>();    }

            if (m_manipulator)
            {
                m_manipulator.m_skeleton = m_skeleton;
                m_manipulator.InitialiseManipulator();
            }

            // Only the exit delegate is wired, and it feeds TriggerExit.
            if (m_collider != null)
            {   m_collider.ExitDelegate = TriggerExit;  }

            m_skeleton.SetupVisuals(m_stats, myETransform, GameManager.SORTING_LAYER_ID_GROUND, IsHero, false);

            if (m_spriteOrderer)
            {
                m_spriteOrderer.Sprites = m_skeleton.m_sprites;
                m_spriteOrderer.SkinnedMeshRenderers = m_skeleton.m_skinnedMeshRenderers;
            }
        }
    }

    /// <summary>
    /// Combo 4 uses Level4Scaler, combo 5 and above use Level5Scaler, and lower combos keep the
    /// model's base scale.
    /// </summary>
    private void SetComboScale()
    {
        if (Combo == 4)
        {   myETransform.localScale = m_stats.m_scale * m_unitManager.Level4Scaler;    }
        else if (Combo >= 5)
        {   myETransform.localScale = m_stats.m_scale * m_unitManager.Level5Scaler;    }
    }

    /// <summary>
    /// Makes the unit large and about 10% stronger, with each bonus rounded up.
    /// </summary>
    private void SetSpecial()
    {
        myETransform.localScale = m_stats.m_scale * m_unitManager.LargeScaler;
        // Max and current health both become, for example, 95 + ceil(9.5) = 105.
        SetHealth(m_stats.m_healthM + Mathf.Ceil(m_stats.m_healthM * 0.1f));
        // An attack of 12 becomes 12 + ceil(1.2) = 14.
        m_stats.m_attack += Mathf.Ceil(m_stats.m_attack * 0.1f);
    }
    #endregion

    #region Combat

    /// <summary>
    /// Deals one melee swing. It does direct damage if the target is in range, area damage around a
    /// point toward the target if the unit has an area value, and sometimes plays a battle cry.
    /// </summary>
    public void Attack()
    {
        if (Target != null && Target.Alive)
        {
            Effectable effectable = Target.Effectable;

            // Targets being thrown, pulled or exploded are not hit.
            if (effectable.Any)
            {
                if (effectable.Gravity || effectable.Airborne || effectable.Exploded)
                {   return; }
            }

            // Get distance to target by calculating it from distance to each (get the closest of the two to account for bounds
            float dist = GetDistanceToTarget(Target);


            // Range is measured between collider edges on x plus the plain y gap; see
            // GetDistanceToTarget.
            if (dist <= m_stats.Range)
            {
                Damage dmg = new Damage(m_stats.Strength, m_stats.Accuracy, Class.AsDamageSource(), this);

                Target.Damage(dmg);

                // Play a combat sound effect
                EventAudio eventAttackAudio = new EventAudio("SFX/Characters/Attack/Clang", myTransform);
                m_eventManager.AddEvent(eventAttackAudio.AsEvent);

                // play an effect sprite on the target
                PlayHitEffect();
            }

            // Area damage runs even when the target is out of direct range, so an area attacker
            // hits around a point in front of itself.
            if (m_stats.m_areaOfEffect > 0)
            {
                GameObject AOE = m_poolManager.Get("Effect_AoEAttackDust");
                Vector3 centrePoint = Target.Position;

                if (dist >= m_stats.Range)
                {
                    Vector3 direction = Target.Position - Position;
                    direction.Normalize();

                    // With the unit at (0,0), the target at (5,0) and a range of 2, the centre
                    // becomes (2,0).
                    centrePoint = Position + (direction * m_stats.Range);
                }

                // Hits the opposing army and knocks back non-boss units caught inside. A target in
                // range can take both the direct hit and the area hit.
                DoAoEDamage(centrePoint, m_stats.m_areaOfEffect, m_stats.Strength, Controller == UnitControl.Player, true);

                if (AOE)
                {
                    centrePoint.z = GameManager.EffectsZ;

                    AOE.transform.position = centrePoint;
                }
            }
        }

        // Range(0, 101) gives 0 to 100; the 26 multiples of 4 give about a 26% chance. This runs
        // even with no target.
        int rando = UnityEngine.Random.Range(0, 101);

        if (rando % 4 == 0)
        {
            string dial = "Dialog/Battle/";
            dial += (Controller == UnitControl.Player) ? "Human" : "Troll";
            dial += "/BattleCry";

            EventAudio eventAttackAudio = new EventAudio(dial, myTransform);
            m_eventManager.AddEvent(eventAttackAudio.AsEvent);
        }
    }

    /// <summary>
    /// Fires one pooled projectile at the current target, carrying this unit's accuracy and
    /// strength, and plays the shot sound.
    /// </summary>
    public void Shoot()
    {
        if (Target == null)
        {
            return;
        }

        GameObject arrow = m_poolManager.Get("Projectile_Arrow");

        if (arrow != null)
        {
            Vector3 firingPoint = myTransform.position;
            // Starts from the skeleton's projectile pivot when there is one, otherwise 0.08 above
            // the unit's position.
            arrow.transform.position = (m_skeleton.m_projectilePivot != null) ? m_skeleton.m_projectilePivot.transform.position : new Vector3(firingPoint.x, firingPoint.y + 0.08f, firingPoint.z);

            Projectile projectile = arrow.GetComponent<Projectile>();
            projectile.m_owner = this;
            projectile.m_accuracy = m_stats.Accuracy;
            projectile.m_damage = m_stats.Strength;
            projectile.m_sprite.sprite = m_skeleton.m_projectile;
            projectile.m_spriteHit = m_skeleton.m_projectileHit;

            projectile.Target = Target;
            if (m_fireArrows)
            {
                projectile.SetFire();
            }
            // Throwers at or above the level listed in SpriteManager.WEAPON1LEVELS for Thrower at
            // index 2 fire explosive projectiles.
            if (Class == UnitClass.Thrower && Stats.m_level >= SpriteManager.WEAPON1LEVELS[(int)UnitClass.Thrower,2])
            {
                projectile.SetExplosive();
            }

            // The rotation flag follows the facing: it is false only when facing left.
            projectile.m_rotateDir = m_direction != eDirection.Left;

            if (Class == UnitClass.Thrower)
            {
                projectile.SetSpinning(true);
            }
            else if (Class == UnitClass.Archer)
            {
                projectile.SetSpinning(false);
            }
            

            m_eventManager.AddEvent(new EventProjectileShot(projectile));
        }

        // The sound plays even when the pool had no arrow to give.
        EventAudio eventAudio = new EventAudio("SFX/Characters/Attack/Shoot");
        eventAudio.m_parentTransform = myTransform;
        m_eventManager.AddEvent(eventAudio.AsEvent);
    }

    /// <summary>
    /// Lines a unit up for battle. Heroes and bosses are sent walking toward the front, and
    /// everyone else idles or retreats. A search time is set that the WarStart event later replaces
    /// with a 1 to 2 second delay.
    /// </summary>
    public void PrepareForBattle(ref float heroOffset, bool bossBattle = false)
    {
        float xPos = myTransform.position.x;
        float delayTime = 0;
        // float.MaxValue is added to the delay and to the boss bounds timer below, so both stay
        // pending until a WarStart event replaces them.
        float minTime = float.MaxValue;
        // Step taken past the army's front line: +1.5 for player units, -1.5 for others, or -3 for
        // a boss.
        float strideOfDestination = 1.5f;

        bool isBoss = Boss != null;

        switch (Controller)
        {
            case UnitControl.Player:
                {
                    float xDif = m_unitManager.m_minX - m_unitManager.m_army1X;
                    // With m_minX -10, m_army1X -4 and x -7, xDif is -6 and the ratio is 0.5, so
                    // the delay is 1.5 s. Units at the front line get 0 and units at the rear get
                    // the full t_max.
                    float ratio = Mathf.Abs((xPos - m_unitManager.m_minX) / xDif);

                    delayTime = (1.0f - ratio) * t_max;

                    if (IsHero)
                    {   xPos = m_unitManager.m_army1X;  }
                }
                break;
            default:
                {
                    float xDif = m_unitManager.m_army2X - m_unitManager.m_maxX;
                    // For the other side the ratio is measured back from m_army2X toward m_maxX,
                    // so the front rows again get the shortest delay.
                    float ratio = Mathf.Abs((xPos - m_unitManager.m_army2X) / xDif);

                    delayTime = ratio * t_max;

                    if (IsHero || isBoss)
                    {   xPos = m_unitManager.m_army2X; }

                    if (isBoss)
                    {
                        // A boss ignores the arena bounds until WarStart sets this timer back to
                        // 0.
                        ignoreBoundsTimer = Time.time + minTime;
                        strideOfDestination = 3;
                    }

                    strideOfDestination = -strideOfDestination;
                }
                break;
        }

        // During the battle approach no army-side clamp applies to destinations.
        m_useXClamp = false;

        delayTime += minTime;

        // Heroes and bosses walk to the front at a fixed y of -2.5; everyone else clears its
        // destination and waits.
        if (IsHero || isBoss)
        {
            // Run at a destination to keep the effect that they were keeping up with the far side. no matter how strong the unit was, A hero or any unit with the IsHero flag
            // should always move towards the army, otherwise it doesnt look as good.
            Vector3 newD = new Vector3(xPos + strideOfDestination, -2.5f, 0);

            if (IsHero)
            {   // Try to prevent the two heros from walking over the top of one another, this will cause them to look like theyre standing still at the start of a battle.
                // heroOffset is passed by reference, so each hero prepared in turn stands one unit
                // higher than the one before.
                newD.y += heroOffset;
                heroOffset += 1;
            }
            
            // ForceDestination clamps only y, so the front-line x is kept as given.
            ForceDestination(newD);
            
            ChangeState(State.Moving);
        } else
        {
            m_destination = Vector3.zero;

            // On a boss battle only the AI side still gets a cheer time.
            if (bossBattle == false || Controller == UnitControl.AI)   // the ai dont need to cheer during a boss battle
            {
                t_cheer = Time.time + UnityEngine.Random.Range(0.0f, 0.25f);
            }

            if (m_toRetreat)
            {   ChangeState(State.Retreat); }
            else
            {   ChangeState(State.Idle);    }

        }

        // Idle compares this with Time.time to decide when to start Searching.
        t_search = Time.time + delayTime;

    }

    /// <summary>
    /// Shows this unit's class hit effect for a successful melee hit. A lancer's effect appears two
    /// units ahead of itself, every other class's on the target's model.
    /// </summary>
    public void PlayHitEffect()
    {
        if (!Target)
        {   return; }

        string poolName = Class.AsDamageSource().AsPoolName();

        // A class whose damage source has no pool name shows no effect.
        if (poolName != string.Empty)
        {
            GameObject hitEffect = m_poolManager.Get(poolName);

            if (!hitEffect)
            {   return; }

            hitEffect.GetComponent<PlayAnimation>().Play();

            Vector3 mySelfPosition = myETransform.position;
            Vector3 targetPosition = Target.m_entity.transform.position;

            // A left-facing unit leaves the effect unrotated; a right-facing one turns it 180°
            // around y.
            if (m_direction == eDirection.Left)
            {   hitEffect.transform.eulerAngles = Vector3.zero; }
            else
            {   hitEffect.transform.eulerAngles = new Vector3(0, 180, 0);    }

            switch (Class)
            {
                case UnitClass.Lancer:
                    {
                        // Offset along the facing vector by 2, raised 0.05 and moved 0.5 lower in
                        // z.
                        hitEffect.transform.position = new Vector3(mySelfPosition.x + m_direction.AsVector().x * 2, mySelfPosition.y + 0.05f, mySelfPosition.z - 0.5f);
                    }
                    break;
                default:
                case UnitClass.Heavy:
                case UnitClass.Swordman:  
                case UnitClass.Infantry:
                    {
                        hitEffect.transform.position = new Vector3(targetPosition.x, targetPosition.y, targetPosition.z - 0.5f);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Shows a hit effect of the given damage source on this unit's own model, turned to match its
    /// facing.
    /// </summary>
    public void PlayHitEffectOnTarget(DamageSource damageSource)
    {
        string poolName = damageSource.AsPoolName();

        if (poolName != string.Empty)
        {
            GameObject hitEffect = m_poolManager.Get(poolName);

            if (!hitEffect)
            {   return; }

            hitEffect.SetActive(true);

            Vector3 mySelfPosition = myETransform.position;

            if (m_direction == eDirection.Left)
            {   hitEffect.transform.eulerAngles = Vector3.zero; }
            else
            {   hitEffect.transform.eulerAngles = new Vector3(0, 180, 0);    }

            // Placed on this unit's model, 0.5 lower in z.
            hitEffect.transform.position = new Vector3(mySelfPosition.x, mySelfPosition.y, mySelfPosition.z - 0.5f);
        }
    }
    #endregion

    #region Methods

    #region Public
    /// <summary>
    /// False once the death sequence has hidden the unit or its object is inactive.
    /// </summary>
    public bool Exists()
    {
        if (m_exists == false || gameObject.activeSelf == false)
        {   return false; }

        return true;
    }

    /// <summary>
    /// True from Kill until Reset clears m_cleanup, which lets the owner pool the object.
    /// </summary>
    public bool CanReturn()
    {
        if (m_cleanup)
        {   return true; }

        return false;
    }

    public void RandomCheer()
    {
        t_cheer = Time.time + UnityEngine.Random.Range(0f, 0.3f);
    }

    /// <summary>
    /// Idle is entered before the flag is set, because once m_victoryCheer is set FilterChangeState
    /// rejects every change. From then on Idle cheers and flips at random.
    /// </summary>
    public void CheerFlip()
    {
        ChangeState(State.Idle);
        m_victoryCheer = true;
        t_cheer = Time.time + UnityEngine.Random.Range(0.0f, 0.3f);
    }

    /// <summary>
    /// Unlike the Destination setter, this clamps only y, so x may go past the arena edges, as
    /// Retreat needs. Dead units ignore it.
    /// </summary>
    public void ForceDestination(Vector2 in_d, bool changeStateToMoving = true)
    {
        // Get out of whatever fight your might be in (also means you can cancel stuff

        if (!Alive)
        { return; }

        // Clearing the target first unregisters this unit from its targeter list and ends the
        // fight.
        if (Target)
        {   Target = null;  }

        if (changeStateToMoving)
        {
            if (m_curState != Unit.State.Moving)
            {
                ChangeState(Unit.State.Moving);
            }
        }

        float y = 0;
        float h = ColliderExtents.y * 2;

        // Keeps the full collider height inside m_minY to m_maxY, matching the Destination setter.
        y = Mathf.Clamp(in_d.y, m_unitManager.m_minY, m_unitManager.m_maxY - h);

        m_destination = new Vector2(in_d.x, y);
    }
        
    /// <summary>
    /// Return if the input unit is your circler
    /// </summary>
    public bool IsCirclingUnit(Unit unit)
    {
        // True when this unit is circling the given unit, so enemy.IsCirclingUnit(this) asks
        // whether the enemy circles this one.
        return circling == unit;
    }

    /// <summary>
    /// Used for setting a unit into a daze for a period of time
    /// </summary>
    public void DazeUnit(float duration)
    {
        // Idle moves to Searching only once this absolute time passes, so the unit stands still
        // for the duration.
        SearchIdleTime = (Time.time + duration);
        Target = null;
        Destination = Vector2.zero;
        // If m_victoryCheer or Spawning has locked states, the unit stays in its current state but
        // still loses its target and destination.
        ChangeState(Unit.State.Idle);

        GameObject daze = m_poolManager.Get("Effect_Daze");

        if (daze)
        {
            daze.transform.parent = m_skeleton.m_pivot;

            float yext = m_entity.GetComponent<Collider>().bounds.extents.y;
            // The daze icon sits above the pivot at 1.2 times the collider's half-height.
            daze.transform.localPosition = new Vector3(0, yext + yext * 0.2f, -0.01f);

            Vector3 pos = daze.transform.position;
            daze.transform.position = new Vector3(pos.x, pos.y, GameManager.EffectsZ);

            // The icon returns itself to the pool after the daze duration.
            daze.GetComponent<EffectReturn>().m_returnTime = duration;
        }
        else
        {   TDebug.LogWarning("Unable to get another Effect_Daze object");   }
    }
    #endregion

    #region Protected
    /// <summary>
    /// Decides whether Attacking may go on. It fails for a missing or dead target, for one being
    /// thrown, zapped, pulled or exploded, and for one circling this unit.
    /// </summary>
    private bool TargetValid()
    {
        if (Target == null)
        { return false; }

        if (!Target.Alive)
        { return false; }

        if (Target.Effectable.Any)
        {
            if (Target.Effectable.Airborne)
            {   return false;   }

            if (Target.Effectable.Zapped)
            {   return false;   }

            if (Target.m_effectable.Gravity)
            {   return false;   }

            if (Target.Effectable.Exploded)
            {   return false;   }
        }

        // A unit circling this one is not fought back.
        if (Target.IsCirclingUnit(this))
        {   return false;    }

        return true;
    }

    /// <summary>
    /// Archers shoot the sprite in their second left-arm slot and throwers their first weapon
    /// sprite; other classes keep the projectile sprite they have.
    /// </summary>
    protected void ResetProjectileVisual()
    {
        switch (Class)
        {
            case UnitClass.Archer:
                {   m_skeleton.m_projectile = m_skeleton.m_armL2.sprite; }
                break;
            case UnitClass.Thrower:
                {   m_skeleton.m_projectile = m_skeleton.m_weapon1.sprite; }
                break;
        }
    }

    #endregion

    #region Private
    /// <summary>
    /// Runs on entering Spawning. Bosses spawn at once; other units play a side-coloured spawn
    /// animation whose AnimationManager gets this unit.
    /// </summary>
    private void SpawnEffects()
    {
        switch (Class)
        {
            case UnitClass.HeroUnitClassCount:
                {
                    EventAudio eventAudio = new EventAudio("SFX/Characters/Spawn/Skeleton");
                    m_eventManager.AddEvent(eventAudio.AsEvent);
                }
                break;
            default:
                break;
        }

        if (Boss)
        {
            Spawn();
        }
        else
        {
            string spawnName = (Controller == UnitControl.Player) ? "Effect_SpawnGood" : "Effect_SpawnBad";
            GameObject spawnAnim = m_poolManager.Get(spawnName);

            if (spawnAnim != null)
            {
                Vector3 spot = myTransform.position;

                spawnAnim.transform.position = new Vector3(spot.x, spot.y, GameManager.EffectsZ);
                spawnAnim.GetComponent<AnimationManager>().SetUnit(this);
            }
            else
            {
                TDebug.LogWarning("No spawn animation found; Hard spawning...");
                // Spawning at once when the pool is empty keeps the unit from staying in Spawning,
                // where every state change is blocked.
                Spawn();
            }
        }
    }

    /// <summary>
    /// Drops a blood decal under the unit when gore is on, at most once every m_goreTimer seconds.
    /// </summary>
    private void Bleed()
    {
        if (m_settings.m_useGore)
        {
            if (Time.time >= t_bleed + m_settings.m_goreTimer)
            {
                GameObject bleed = m_poolManager.Get("Effect_Blood_Floor");

                if (bleed)
                {
                    Vector3 posi = myTransform.position;
                    bleed.transform.position = new Vector3(posi.x, posi.y - 0.05f, GameManager.EffectsZ);
                    bleed.SetActive(true);
                    // The timer is stamped only when a decal was actually placed, so an empty pool
                    // lets the next hit try again.
                    t_bleed = Time.time;

                }
            }
        }
    }

    /// <summary>
    /// Reacts to being hit. With no target the attacker is taken at once; otherwise, at most once
    /// every 3 seconds, the attacker is taken if it is closer than the current target.
    /// </summary>
    private void AssessTargets(Unit attacker)
    {
        if (attacker == null || !attacker.Alive)
        { return; }

        if (Target == null)
        {
            Target = attacker;
        }
        else
        {
            if (t_targetAttackerCD <= 0)
            {
                // Get distance and check, update target accordingly
                float distToExisting = Vector3.Distance(Target.Position, myTransform.position);
                float distToAttacker = Vector3.Distance(attacker.transform.position, myTransform.position);

                // With the current target 4 away and the attacker 1.5 away, the attacker is
                // chosen. The Target setter can still refuse it, for example while charging.
                if (distToAttacker < distToExisting)
                {
                    Target = attacker;
                }

                t_targetAttackerCD = 3;
            }
        }
    }

    /// <summary>
    /// Sets max and current health together, so the unit is at full health afterwards.
    /// </summary>
    private void SetHealth(float hp)
    {
        m_stats.m_healthM = hp;
        m_stats.m_health = hp;
    }

    /// <summary>
    /// Picks the best enemy from the vacant list. Each enemy scores 100 minus its whole distance,
    /// plus 3 if this class is strong against it, minus its melee attackers and half its ranged
    /// attackers. An enemy at 4.6 with 3 melee and 3 ranged attackers, and a strength match, scores
    /// 96 + 3 - (3 + 1) = 95.
    /// </summary>
    private void FindClosest(Unit[] in_u)
    {
        int strongBuff = 3, MaxScore = 0, Score = 0, Count = in_u.Length;
        int enemyTargeters = 0;
        int closestTargeters = 0;
        float dist = 0;
        Unit closest = null, enemy = null;

        bool isHero = IsHero;
        Vector3 myPos = myTransform.position;

        for (int i = 0; i < Count; i++)
        {
            enemy = in_u[i];

            // An enemy that is circling this unit is left out.
            if (enemy.IsCirclingUnit(this))
            {
                continue;
            }

            dist = Vector3.Distance(myPos, enemy.Position);

            Score = 100 - Mathf.FloorToInt(dist);

            if (UnitManager.IsUnitStrongAgainst(_class, enemy.Class, isHero))
            {   Score += strongBuff;     }

            var targeters = enemy.m_targetersM;
            enemyTargeters = targeters.Count;

            Score -= (enemyTargeters + (enemy.m_targetersR.Count / 2));

            // MaxScore starts at 0 and only a strictly higher score replaces the best, so the
            // first of equal scores wins and an enemy scoring 0 or less is never picked.
            if (Score > MaxScore)
            {
                closest = enemy;
                MaxScore = Score;
                closestTargeters = enemyTargeters;
            }
        }

        if (closest != null)
        {
            switch (AttackType)
            {
                case AttackType.Melee:
                    {
                        // Melee units always go for a boss, join a hero only while it has fewer
                        // than 4 melee attackers, and join other units only while they have fewer
                        // than 2.
                        if (closest.Boss != null)
                        {
                            Target = closest;
                        } else if (closest.IsHero && closestTargeters < 4)
                        {
                            Target = closest;
                        } else if (!closest.IsHero && closestTargeters < 2)
                        {
                            Target = closest;
                        }
                        
                    }
                    break;
                case AttackType.Ranged:
                    Target = closest;
                    break;
            }

            // The chosen enemy fights back at once when it has no target and is not under manual
            // control.
            if (Target != null && !closest.m_controlled)
            {
                if (closest.Target == null)
                {   closest.Target = this;  }
            }
        }

    }

    /// <summary>
    /// Damages every living unit of the opposing army whose flat x/y distance from the centre is
    /// below the radius, and knocks back every non-boss unit among them when asked.
    /// </summary>
    private void DoAoEDamage(Vector3 centrePoint, float radius, float damageAmount, bool isPlayerUnitAttacking, bool doKnockbackEffect = false)
    {
        // A player attacker hits the enemy army list; any other attacker hits the player army.
        List<Unit> targetArmy = isPlayerUnitAttacking ? m_armyManager.m_enemyArmy : m_armyManager.m_army;
        int numberInArmy = targetArmy.Count;
        Vector3 distVect;
        // Compares squared lengths: a radius of 1.5 gives 2.25, so a unit offset by (1,1), at 2,
        // is inside.
        float radiusSquared = radius * radius;
        Unit currentUnit = null;
        // Accuracy 100 means Damage's roll of 0 to 100 always hits.
        Damage damageToDeal = new Damage(damageAmount, 100, DamageSource.Blunt, this);

        for (int index = 0; index < numberInArmy; index++)
        {
            currentUnit = targetArmy[index];

            if (!currentUnit.Alive)
            { continue; }

            // We want the flat distance to this unit, so use its position and ignore Z
            distVect = centrePoint - currentUnit.myTransform.position;
            distVect.z = 0;
            if (radiusSquared > distVect.sqrMagnitude)
            {
                if (doKnockbackEffect)
                {
                    // Bosses take the damage but are not thrown.
                    if (!currentUnit.Boss)
                    {
                        currentUnit.m_effectable.ApplyEffect(new Effect(eEffect.Explode, Vector3.zero, radius), centrePoint);
                    }
                }

                currentUnit.Damage(damageToDeal);
            }
        }
    }

    /// <summary>
    /// Gives the gap between the two colliders' edges on x, floored at 0, plus the full y
    /// difference. A missing target gives float.MaxValue, which is never within range.
    /// </summary>
    private float GetDistanceToTarget(Unit target)
    {
        if (target == null)
        {   return float.MaxValue;      }

        float dist = Mathf.Abs(target.Position.x - Position.x);

        float yDist = Mathf.Abs(target.Position.y - Position.y);

        float radiusOfColliders = target.UnitBounds.extents.x + UnitBounds.extents.x;

        // An x gap of 3 with half-widths of 0.5 and 0.4 leaves 2.1; adding a y gap of 0.5 gives
        // 2.6.
        dist = Mathf.Max(dist - radiusOfColliders, 0);

        return dist + yDist;
    }

    private void AnimationBool(string animName, bool play)
    {
        if (AnimatorOnline)
        {
            // Writes only when the bool differs, so calling this every frame in Attacking does not
            // reset the animator each time.
            if (m_animator.GetBool(animName) == !play)
            {   m_animator.SetBool(animName, play); }
        }
        else
        {   TDebug.LogWarning("Animator Offline.");     }
    }

    /// <summary>
    /// Only melee damage (Blunt, Slash, Thrust) can play the hit reaction, and only when CanHurt
    /// agrees; projectiles, spells and other sources do not.
    /// </summary>
    private bool ShouldAnimHit(DamageSource in_s)
    {
        switch (in_s)
        {
            case DamageSource.Blunt:
                {
                    if (AnimatorOnline && CanHurt())
                    {
                        return true;
                    }
                }
                break;
            case DamageSource.Slash:
                {
                    if (AnimatorOnline && CanHurt())
                    {
                        return true;
                    }
                }
                break;
            case DamageSource.Thrust:
                {
                    if (AnimatorOnline && CanHurt())
                    {
                        return true;
                    }
                }
                break;
            case DamageSource.Projectile:
                {
                    return false;
                }
            case DamageSource.Spell:
                {
                    return false;
                }
        }

        return false;
    }

    /// <summary>
    /// Spreads out a unit that has arrived among non-moving members of its own army. It returns
    /// false when it gave this unit a new destination, which keeps UpdateStateMoving in Moving.
    /// </summary>
    private bool CheckUnitCollision(List<Unit> checkList, bool reverse)
    {
        bool checkSuccess = true;

        // Iterates over a snapshot copy, so changes to the army list during the loop do not affect
        // it.
        Unit[] units = checkList.ToArray();

        Vector3 mySelfPosition = m_pivotFeet.position;

        for (int index = 0; index < units.Length; index++)
        {
            Unit unit = units[index];

            if (unit == this)
                continue;

            Vector3 theirPos = unit.m_pivotFeet.position;
            float dist = Vector2.Distance(mySelfPosition, theirPos);
            float xMove = m_settings.m_xMove, yMove = m_settings.m_yMove;

            if (dist <= m_settings.m_collisionDistance && unit.Moving == false)
            {
                // Random offset: x from 0 up to m_xMove, y from -m_yMove to m_yMove.
                Vector3 movement = new Vector3(UnityEngine.Random.Range(0, xMove), UnityEngine.Random.Range(-yMove, yMove), 0.0f);

                // When this unit is left of the other and the other's move timer allows it, an AI
                // unit steps itself back, while a player unit pushes the other unit ahead and
                // keeps its own spot.
                if (mySelfPosition.x < theirPos.x)   // I'm behind
                {
                    if (unit.t_move == 0 || Time.time >= unit.t_move)
                    {
                        if (reverse)
                        {
                            moveCount++;

                            if (moveCount < 10)
                            {
                                Destination = mySelfPosition - movement;
                                checkSuccess = false;
                            }
                        }
                        else
                        {
                            unit.Destination = unit.transform.position + movement;
                        }

                        continue; // checkSuccess can still be false although in this case, they will both change their destination, therefore when the build again may be successful
                    }
                }

                // In every other close case this unit nudges itself, forward for players and back
                // for the AI, until the nudge count for this life reaches 10.
                moveCount++;
                if (moveCount < 10)
                {
                    Destination = reverse ? mySelfPosition - movement : mySelfPosition + movement;
                    checkSuccess = false;
                }
            }
        }

        return checkSuccess;
    }

    /// <summary>
    /// Returns true and clears the destination on arrival, so callers see zero afterwards. An exact
    /// match works because MoveTowards lands on the target point. With distCheck, anything within
    /// 0.05 also counts.
    /// </summary>
    protected bool AtDestination(bool distCheck = false)
    {
        if ((Vector2)myTransform.position == m_destination)
        {
            Destination = Vector2.zero;
            return true;
        }

        if (distCheck)
        {
            if (Vector2.Distance(myTransform.position, m_destination) <= 0.05f)
            {
                Destination = Vector2.zero;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// No hit reaction for units that are zapped, pulled, thrown or bosses, or while any clip on
    /// animator layer 0 has "Attack" in its name, so swings are not cut short.
    /// </summary>
    private bool CanHurt()
    {
        if (Effectable.Zapped || Effectable.Gravity || Effectable.Airborne || Boss != null)
        {   return false;   }

        AnimatorClipInfo[] animInfo = m_animator.GetCurrentAnimatorClipInfo(0);

        for (int i = 0; i < animInfo.Length; i++)
        {
            if (animInfo[i].clip.name.Contains("Attack"))
            {   return false;   }
        }

        return true;
    }

    /// <summary>
    /// Passed to UnitManipulator.PlayDeathStart as the callback for the end of the death-start
    /// motion; it then runs the rest of the death coroutine.
    /// </summary>
    public void OnDeathAnimEnd()
    {
        m_animator.SetBool("Dead", true);
        StartCoroutine(PlayDeathAnim());
    }

    public void Block()
    {
        // Both times are compared against Time.time, so once play is past half a second Idle moves
        // to Searching on its next update.
        t_move = 0.5f;
        t_search = 0.5f;
        Target = null;
        ChangeState(State.Idle);
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Combat conditions may apply only to living units that are not charging.
    /// </summary>
    public override bool CanCondition()
    {
        if (Alive && m_curState != State.Charge)
        { return true; }

        return false;
    }

    public override void ResetColour()
    {
        m_skeleton.SetColour(Stats.m_colour);
    }

    public override bool CanLayer()
    {
        return !m_effectable.Airborne;
    }

    /// <summary>
    /// Sets the z of the centre and feet pivots from the feet's distance below m_yClampTop, so
    /// lower units draw in front. The sort value is recomputed only when that distance changes or
    /// sorting is forced.
    /// </summary>
    protected override void UpdateLayers()
    {
        if (!CanLayer())
        {   return;    }

        Vector3 mySelfPos = m_pivotFeet.position;
        Vector3 mySelfLocalPos = m_pivotFeet.localPosition;

        if (m_settings.m_unitSorting)
        {
            float yPos = Mathf.Abs(mySelfPos.y - m_settings.m_yClampTop);

            if (yPos != c_lastYPos || m_settings.m_forceSort)
            {
                m_pivotCenter.localPosition = new Vector3(mySelfLocalPos.x, m_pivotCenter.localPosition.y, m_settings.SortLayer(mySelfPos, yPos));
                m_pivotFeet.localPosition = new Vector3(mySelfLocalPos.x, m_pivotFeet.localPosition.y, m_settings.SortLayer(mySelfPos, yPos));
                c_lastYPos = yPos;
            }
        }
        else
        {
            // Without unit sorting the centre pivot gets a fixed local z of -0.1.
            if (mySelfLocalPos.z != -0.1f)
            {   m_pivotCenter.localPosition = new Vector3(mySelfLocalPos.x, m_pivotCenter.localPosition.y, -0.1f); }
        }
    }
    #endregion

    #region Generic

    /// <summary>
    /// Starts a unit's death. It drops the target, marks the unit dead, clears effects, goes to
    /// Idle and then, by case, hides it at once, plays a knockback death, or runs the death
    /// coroutine. Each path ends in Kill, except an exploded unit with a manipulator, whose path
    /// does not go on from here.
    /// </summary>
    void OnKill(float knockbackMult = 0.5f)
    {
        Target = null;
        Stats.m_health = 0;
        _alive = false;

        // Read before Effectable.Reset, which would otherwise clear it.
        bool wasSucked = Effectable.Sucked;

        Effectable.Reset(false);

        // FilterChangeState lets Idle through for a dead unit, and entering Idle clears the
        // circling flag.
        ChangeState(Unit.State.Idle);

        if (attributeObject != null)
        {
            m_poolManager.Return(attributeObject);
            attributeObject = null;
        }

        // Stops the repeating passive reapplication that UnitSpawned may have started.
        if (IsInvoking("UnitSpawned"))
        {   CancelInvoke("UnitSpawned");    }

        if (AnimatorOnline)
        {
            m_animator.SetBool("Walking", false);

            // Range(0, 101) gives 0 to 100, and 51 of those are even, so the death line plays
            // about half the time.
            int rand = UnityEngine.Random.Range(0, 101);

            if (rand % 2 == 0)
            {
                string dial = "Dialog/Battle/";
                dial += (Controller == UnitControl.Player) ? "Human" : "Troll";
                dial += "/Dead";

                EventAudio eventAudio = new EventAudio(dial);
                eventAudio.m_parentTransform = myTransform;
                m_eventManager.AddEvent(eventAudio.AsEvent);
            }
        }

        if (m_manipulator)
        {
            if (!Effectable.Exploded)
            {
                // A pulled, non-boss unit turns to smoke and is hidden at once; the coroutine
                // waits for Idle and then calls Kill.
                if (wasSucked && !Boss)
                {
                    GameObject smoke = m_poolManager.Get("Effect_SmokeDeath");

                    if (smoke)
                    {
                        smoke.transform.position = new Vector3(m_skeleton.m_pivot.position.x, m_skeleton.m_pivot.position.y, GameManager.EffectsZ);
                    }

                    m_exists = false;
                    MoveOffScreen();

                    if (AnimatorOnline)
                    {   m_animator.SetBool("Dead", false); }

                    StartCoroutine(ResetAnimation());
                } else
                {
                    Vector3 change = Vector3.zero;
                    float force = m_settings.m_defaultDeathKnockbackForce;

                    // A negative multiplier is raised to 0, so no knockback is applied. A Retreat
                    // death passes 0 as well.
                    knockbackMult = Mathf.Max(knockbackMult, 0);

                    force *= knockbackMult;

                    // The unit is thrown up and backwards from its facing. With a default force of
                    // 10 and a multiplier of 1.5, a right-facing unit gets (-15, 15).
                    switch (m_direction)
                    {
                        case eDirection.Right:
                            {
                                change = new Vector3(-force, force, 0);
                            }
                            break;
                        case eDirection.Left:
                            {
                                change = new Vector3(force, force, 0);
                            }
                            break;
                    }

                    m_manipulator.PlayDeathStart(OnDeathAnimEnd, change);
                }
            }
        }
        else
        {
            // Without a manipulator both death bools are set together and the coroutine works out
            // the timing.
            m_animator.SetBool("DeathStart", true);
            m_animator.SetBool("Dead", true);

            StartCoroutine(PlayDeathAnim());
        }
    }

    /// <summary>
    /// Makes the unit live after its spawn effect, or at once for bosses or when no effect is
    /// available. Calls on an inactive object are ignored.
    /// </summary>
    public virtual void Spawn()
    {
        if (gameObject.activeSelf == false)
        {   return; }

        m_spawned = true;
        _alive = true;

        EventUnitSpawned eventUnitSpawned = new EventUnitSpawned(Controller, Class, Hero != null);
        m_eventManager.AddEvent(eventUnitSpawned.AsEvent);

        m_skeleton.SetSpritesEnabled(true);

        // State changes were blocked when Spawning began, so they must be allowed again before
        // ChangeState here.
        if (m_curState == Unit.State.Spawning)
        {
            m_canChangeState = true;

            // A non-boss unit arriving mid-war joins the fight at once; otherwise it waits in
            // Idle.
            if (m_armyManager.InWar && Boss == null)
            {
                m_useXClamp = false;
                m_battle = true;
                ChangeState(Unit.State.Searching);
            }
            else
            {
                ChangeState(Unit.State.Idle);
            }
        }
    }

    /// <summary>
    /// Final step of a death. It broadcasts the death, drops queued attributes and effects, and
    /// raises m_cleanup so CanReturn allows pooling.
    /// </summary>
    protected virtual void Kill()
    {
        // Broadcast message
        EventUnitDied eventUnitDied = new EventUnitDied(Controller, Class, Hero != null, gameObject);
        m_eventManager.AddEvent(eventUnitDied.AsEvent);

        effectQueue.Clear();
        attributeQueue.Clear();

        m_cleanup = true;
    }

    /// <summary>
    /// Applies one incoming hit. It may miss on accuracy, scales by the class matchup, records and
    /// tallies the damage, and then either kills the unit or runs hit reactions. A surviving unit
    /// also reassesses its target.
    /// </summary>
    public virtual void Damage(Damage in_d)
    {
        if (!Alive)
        {   return; }

        if (Effectable.Airborne)
        { return; }

        // Zapped units ignore everything except spells.
        if (in_d.m_type != DamageSource.Spell)
        {
            if (Effectable.Zapped)
            {   return; }    
        }

        // Random.Range with floats includes 100, so an accuracy of 75 hits on rolls of 0 to 75,
        // roughly three hits in four.
        float hit = Random.Range(0f, 100f);

        if (hit <= in_d.m_accuracy)
        {
            // damageMultiplier only scales the death knockback; attackerDMG is what changes the
            // damage itself.
            float damageMultiplier = 1;

            if (in_d.m_attacker)
            {
                float attackerDMG = 1;

                Unit attacker = in_d.m_attacker.Unit;

                if (UnitManager.IsUnitStrongAgainst(attacker.Class, Class))
                {
                    attackerDMG = DAMAGE_MULTIPLIER_UNIT_STRENGTH;
                    damageMultiplier = DAMAGE_MULTIPLIER_UNIT_STRENGTH;
                }
                else if (UnitManager.IsUnitWeakAgainst(attacker.Class, Class))
                {
                    attackerDMG = DAMAGE_MULTIPLIER_UNIT_WEAKNESS;
                    damageMultiplier = DAMAGE_MULTIPLIER_UNIT_WEAKNESS;
                }

                // A Heavy with a strength match gives a knockback of 2.0. A neutral Archer or
                // Thrower gives 0.5. A boss adds 1 to whatever the matchup gave.
                switch (attacker.Class)
                {
                    // boss class extra damage multip
                    case UnitClass.BossHammerHead:
                    case UnitClass.BossHighShaman:
                    case UnitClass.BossSiegeTower:
                    case UnitClass.BossSpikyBeast:
                    case UnitClass.BossWarlord:
                        {
                            ++damageMultiplier;
                        }
                        break;
                    case UnitClass.Heavy:
                        {
                            damageMultiplier += 0.5f;
                        }
                        break;
                    case UnitClass.Archer:
                        {
                            damageMultiplier -= 0.5f;
                        }
                        break;
                    case UnitClass.Thrower:
                        {
                            damageMultiplier -= 0.5f;
                        }
                        break;
                    default:
                        break;
                }

                in_d.m_damage *= attackerDMG;

                if (m_settings.m_logMessages)
                { TDebug.Log("Adding damage modifer for " + attacker.Class.ToString() + " against " + Class.ToString() + ": " + attackerDMG); }

            } else
            {
                // A spell with no attacker kills with zero knockback.
                if (in_d.m_type == DamageSource.Spell)
                {   damageMultiplier = 0;   }
            }

            m_damageHistory.Add(in_d);

            if (in_d.m_attacker)
            {
                Unit unit = (Unit)in_d.m_attacker;

                if (!unit.IsHero)
                {
                    // The tally adds the damage after the matchup scaling above.
                    switch (unit.Class)
                    {
                        case UnitClass.Heavy:
                            heavyDamage += in_d.m_damage;
                            break;
                        case UnitClass.Infantry:
                            infantryDamage += in_d.m_damage;
                            break;
                        case UnitClass.Lancer:
                            lancerDamage += in_d.m_damage;
                            break;
                        case UnitClass.Swordman:
                            swordmanDamage += in_d.m_damage;
                            break;
                        case UnitClass.Thrower:
                            throwerDamage += in_d.m_damage;
                            break;
                        case UnitClass.Archer:
                            archerDamage += in_d.m_damage;
                            break;
                        default:
                            break;
                    }
                }
            }

            m_stats.m_health -= in_d.m_damage;

            // Skipped while a flash is already running, so flashes do not stack, and skipped while
            // frozen.
            if (!m_colourFlashing)
            {
                if (!m_effectable.Frozen)
                {
                    StartCoroutine(FlashColour(new Color(1.0f, 0.5f, 0.5f)));
                }
            }

            Bleed();

            // OnKill runs before OnKillDeath, so death-triggered combat effects see a unit that is
            // already marked dead.
            if (m_stats.m_health <= 0 && m_diedOnFrame == 0)
            {
                OnKill(damageMultiplier);
                OnKillDeath(in_d);
            }
            else
            {
                if (in_d.m_attacker != null)
                {
                    Unit attacker = in_d.m_attacker.Unit;
                    if (attacker != null)
                    {
                        OnHitHurtHealth(attacker);

                        // An attacker within 1 unit that is at least as fast as this unit becomes
                        // the target at once, without waiting for the 3-second retarget countdown.
                        if (attacker.Stats.Speed >= Stats.Speed && Vector2.Distance(myTransform.position, attacker.transform.position) <= 1.0f)
                        {
                            Target = attacker;
                        }
                    }

                }

                if (ShouldAnimHit(in_d.m_type))
                {
                    // Same 26-of-101 chance as the battle cry in Attack.
                    int rand = UnityEngine.Random.Range(0, 101);

                    if (rand % 4 == 0)
                    {
                        string dial = "Dialog/Battle/";
                        dial += (Controller == UnitControl.Player) ? "Human" : "Troll";
                        dial += "/Hurt";

                        EventAudio eventAudio = new EventAudio(dial);
                        eventAudio.m_parentTransform = myTransform;
                        m_eventManager.AddEvent(eventAudio.AsEvent);
                    }

                    m_animator.SetTrigger("Hit");
                }
            }
        }

        // Runs on misses as well, so even a missed attack can draw this unit's attention.
        if (Alive && in_d.m_attacker != null)
        {   AssessTargets(in_d.m_attacker.Unit);    }

    }

    public virtual void CastSpell()
    {
        // By default dont do anything, as only heros cast by default.
    }

    #endregion Generic

    #region Auxilary

    /// <summary>
    /// Decides whether a state change may happen. Everything is blocked while spawning or victory
    /// cheering. Searching, Attacking and Moving need a living unit free of the listed disabling
    /// effects, and Panic needs only life and no explosion or freeze. Idle, Retreat, Charge,
    /// Spawning and OutOfBattle pass whenever the lock is off.
    /// </summary>
    protected bool FilterChangeState(State newState)
    {
        if (!m_canChangeState || m_victoryCheer)
        { return false; }

        switch (newState)
        {
            default:
                break;
            case State.Searching:
                {
                    if (!Alive || (Effectable.Any && (Effectable.Airborne || Effectable.Zapped || Effectable.Exploded
                        || Effectable.Frozen || Effectable.Feared || Effectable.Gravity)))
                    { return false; }
                }
                break;
            case State.Attacking:
                {
                    if (!Alive || (Effectable.Any && (Effectable.Airborne || Effectable.Zapped || Effectable.Exploded
                        || Effectable.Frozen || Effectable.Feared || Effectable.Gravity)))
                    { return false; }
                }
                break;
            case State.Moving:
                {
                    if (!Alive || (Effectable.Any && (Effectable.Airborne || Effectable.Zapped || Effectable.Exploded
                        || Effectable.Frozen || Effectable.Feared || Effectable.Gravity)))
                    { return false; }
                }
                break;
            case State.Panic:
                {
                    if (!Alive || (Effectable.Any && (Effectable.Exploded || Effectable.Frozen)))
                    { return false; }
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Runs the exit actions of the current state, then the enter actions of the new one. Changing
    /// to the state already held runs both again.
    /// </summary>
    public void ChangeState(State newState)
    {
        if (!FilterChangeState(newState))
        { return; }

        // Exit state
        switch (m_curState)
        {
            // Leaving Spawning is what first marks the unit as existing.
            case State.Spawning:
                {
                    m_exists = true;
                }
                break;
            case State.Idle:
                break;
            case State.Searching:
                break;
            case State.Attacking:
                break;
            case State.Moving:
                {
                    if (AnimatorOnline)
                    {
                        m_animator.SetBool("Walking", false);
                    }
                }
                break;
            case State.Panic:
                {
                    if (AnimatorOnline)
                    {
                        m_animator.SetBool("Panic", false);
                    }
                }
                break;
            case State.OutOfBattle:
                break;
            case State.Retreat:
                {
                    if (AnimatorOnline)
                    {
                        m_animator.SetBool("Panic", false);
                    }
                }
                break;
            case State.Charge:
                {
                    if (AnimatorOnline)
                    {
                        m_animator.SetBool("Charge", false);
                    }
                }
                break;
        }

        // Set new State
        m_curState = newState;

        // Enter state
        switch (m_curState)
        {
            case State.Spawning:
                {
                    // Locks state changes until Spawn sets them free again.
                    m_canChangeState = false;
                    m_skeleton.SetSpritesEnabled(false);
                    SpawnEffects();
                    Moving = false;
                }
                break;
            // Clearing Target here goes through the setter's null path, which unregisters this
            // unit from its old target's list.
            case State.Idle:
                {
                    Target = null;
                    m_circleOfDeath = false;
                    Moving = false;
                    if (AnimatorOnline)
                    {
                        m_animator.SetBool("Panic", false);
                        m_animator.SetBool("Walking", false);
                    }
                }
                break;
            // Searching marks the unit as in battle and removes the army-side clamp, so it can
            // cross the middle of the field.
            case State.Searching:
                {
                    m_battle = true;
                    m_useXClamp = false;
                    Target = null;
                    Moving = false;
                    AnimationBool("Walking", false);
                }
                break;
            // A pending destination is dropped, so after the fight the unit does not walk on to an
            // old point.
            case State.Attacking:
                {
                    if (Destination != Vector2.zero)
                    {
                        Destination = Vector2.zero;
                    }
                    Moving = false;
                }
                break;
            case State.Moving:
                {
                    Moving = true;
                    if (AnimatorOnline)
                    {
                        m_animator.SetBool("Walking", true);
                    }
                }
                break;
            case State.Panic:
                {
                    Moving = true;
                    Target = null;
                    if (AnimatorOnline)
                    {
                        m_animator.SetBool("Panic", true);
                    }
                }
                break;
            case State.OutOfBattle:
                break;
            case State.Retreat:
                {
                    Moving = true;
                    Target = null;
                    if (AnimatorOnline)
                    {
                        m_animator.SetBool("Panic", true);
                    }
                }
                break;
            // Charge sets nothing here; UpdateStateCharge and AtChargeEnd, both virtual, handle
            // it.
            case State.Charge:
                break;
        }
    }

    private void UpdateState()
    {
        // Before battle a dead unit still gets updated, for example in Idle; once battle starts it
        // gets no state updates.
        if (m_battle && !Alive)
        { return; }

        switch (m_curState)
        {
            case State.Idle:
                {   UpdateStateIdle();  }
                break;
            case State.Moving:
                {   UpdateStateMoving();    }
                break;
            case State.Searching:
                {   UpdateStateSearching(); }
                break;
            case State.Attacking:
                {   UpdateStateAttacking(); }
                break;
            case State.Panic:
                {   UpdateStatePanic(); }
                break;
            case State.Retreat:
                {   UpdateStateRetreat();   }
                break;
            case State.Charge:
                {   UpdateStateCharge();    }
                break;
            // Spawning, OutOfBattle and Count have no per-frame work.
            case State.OutOfBattle:
                break;
        }
    }

    /// <summary>
    /// Waits in place. It hands off to Panic when feared, to Moving when a destination appears, and
    /// to Searching when t_search passes or when in battle with no search pending. Meanwhile it
    /// plays timed cheers.
    /// </summary>
    private void UpdateStateIdle()
    {
        Vector2 nullV2 = Vector2.zero;

        float timeNow = Time.time;

        if (m_effectable.Any)
        {
            if (m_effectable.Exploded)
            {   return; }
            else if (m_effectable.Feared)
            {   ChangeState(State.Panic);   return;  }
        }

        // During a victory cheer any destination is cleared every frame, so the unit never leaves
        // Idle for Moving.
        if (m_victoryCheer)
        {
            Destination = nullV2;
        }

        if (m_destination != nullV2)
        {
            ChangeState(Unit.State.Moving);
            return;
        }

        if (t_cheer != 0 || m_victoryCheer)
        {
            if (timeNow >= t_cheer)
            {
                if (AnimatorOnline)
                {
                    m_animator.SetTrigger("Cheer");

                    // The happy line plays on rolls 0 to 39 of 0 to 99, a 40% chance per cheer.
                    int rand = UnityEngine.Random.Range(0, 100);

                    if (rand < 40)
                    {
                        string dial = "Dialog/Battle/";
                        dial += (Controller == UnitControl.Player) ? "Human" : "Troll";
                        dial += "/Happy";


                        EventAudio eventAudio = new EventAudio(dial, transform);
                        m_eventManager.AddEvent(eventAudio.AsEvent);
                    }
                }

                if (m_victoryCheer)
                {
                    // Range(0, 2) gives 0 or 1, so each victory cheer flips facing half the time.
                    t_cheer = timeNow + UnityEngine.Random.Range(0.9f, 1.3f); // they will arbitrarily flip until game over
                    int x = UnityEngine.Random.Range(0, 2);

                    if (x == 0)
                    {   ChangeDirection();  }
                }
                else
                {
                    // Cheers repeat once a second only while a search is still pending; otherwise
                    // cheering stops.
                    t_cheer = t_search == 0 ? 0 : timeNow + 1;
                }
            }
        }

        if (t_move != 0 && timeNow >= t_move)
        {   t_move = 0; }

        // Clearing both timers keeps Idle from cheering or searching again after the switch.
        if (t_search != 0 && timeNow >= t_search)
        {
            t_cheer = 0;
            t_search = 0;
            ChangeState(Unit.State.Searching);
            return;
        }

        if (m_battle && t_search == 0)
        {
            ChangeState(Unit.State.Searching);
        }
    }

    /// <summary>
    /// Walks toward the destination. On arrival it checks for crowding with its own army and goes
    /// Idle once clear. While circling it keeps retargeting its slot on the ellipse around a lone
    /// enemy.
    /// </summary>
    private void UpdateStateMoving()
    {
        if (AtDestination())
        {
            if (m_armyManager == null)
            {   m_armyManager = ArmyManager.Instance;   }

            bool clearPath = true;

            // Player units push others ahead; AI units step back, matching the reverse flag.
            switch (Controller)
            {
                case UnitControl.Player:
                    {
                        clearPath = CheckUnitCollision(m_armyManager.m_army, false);
                    }
                    break;
                default:
                    {
                        clearPath = CheckUnitCollision(m_armyManager.m_enemyArmy, true);
                    }
                    break;
            }

            // Arrival counts as final when no nudge was needed or the unit is circling. If
            // CheckUnitCollision set a new destination, the unit stays in Moving.
            if (clearPath || m_circleOfDeath)
            {
                Destination = Vector2.zero;
                // Other units may not push this one until m_unitWaitTime has passed.
                t_move = Time.time + m_settings.m_unitWaitTime;

                // I want to face the direction of the oppsite army, so they can see me coming. will make them imposing. for whatever
                if (m_circleOfDeath)
                {
                    // A circler turns to face the first vacant enemy.
                    List<Unit> vacantUnits = (Controller == UnitControl.Player) ? m_armyManager.m_enemyArmyVacantUnits : m_armyManager.m_playerArmyVacantUnits;

                    if (vacantUnits.Count > 0)
                    {
                        float xDiff = vacantUnits[0].transform.position.x - myTransform.position.x;

                        if (xDiff < 0 && m_direction == eDirection.Right)
                        {   ChangeDirection(); }

                        if (xDiff > 0 && m_direction == eDirection.Left)
                        {   ChangeDirection();    }
                    }
                }

                ChangeState(Unit.State.Idle);
            }
        }
        else
        {
            if (m_destination != Vector2.zero)   // then move
            {
                if (m_circleOfDeath)
                {
                    List<Unit> vacantUnits = (Controller == UnitControl.Player) ? m_armyManager.m_enemyArmyVacantUnits : m_armyManager.m_playerArmyVacantUnits;

                    if (vacantUnits.Count > 0)
                    {
                        // Slot tracking applies only when one or two enemies are vacant.
                        if(vacantUnits.Count <= 2)    // ignore if theres a group. if there's more than 1 unit to circle round, jump back out and do the regular search stuff
                        {
                            Vector3 vacantPos = vacantUnits[0].Position;
                            float xDis = circleOfDeathDim.x, yDis = circleOfDeathDim.y;
                            float fullCircle = 2 * Mathf.PI;

                            // Falls back to five slots when this unit has no circled unit.
                            float circlerCount = (circling != null) ? circling.GetCirclers() : 5; // 5 incase theres a bug.
                            float slotSize = fullCircle / circlerCount;
                            float radians = slotSize * m_circleIndex;

                            // With 3 circlers, slot 1 sits at 2π/3: cos gives -0.5 × 4 = -2 and
                            // sin gives 0.866 × 2 ≈ 1.73, so the offset is (-2, 1.73).
                            float c = xDis * Mathf.Cos(radians);
                            float s = yDis * Mathf.Sin(radians);

                            Vector2 moveTo = new Vector2(vacantPos.x + c, vacantPos.y + s);
                            float dist = Vector2.Distance(new Vector2(vacantPos.x + c, vacantPos.y + s), transform.position);

                            // The destination is moved only when the slot lies at least 0.5 away,
                            // which keeps small shifts of the circled unit from changing the
                            // target every frame.
                            if (Destination != moveTo)
                            {
                                if (Mathf.Abs(dist) >= 0.5f)    // if the distance is too close disregard the new destination
                                {   Destination = moveTo;   }
                            }
                        }
                    }
                }

                MoveToDestination();
            }
        }
    }

    void MoveToDestination()
    {
        Vector3 dest = new Vector3(m_destination.x, m_destination.y, 0);
        // Moves at Speed units per second, so a speed of 2 at 0.02 s per frame moves 0.04.
        // MoveTowards never passes the target, which lets AtDestination's exact check succeed.
        myTransform.position = Vector3.MoveTowards(myTransform.position, dest, Time.deltaTime * m_stats.Speed);
    }

    /// <summary>
    /// Same step toward an explicit point; UpdateStateAttacking uses it so that m_destination is
    /// left untouched.
    /// </summary>
    void MoveToDestination(Vector3 destination)
    {
        Vector3 dest = new Vector3(destination.x, destination.y, 0);
        myTransform.position = Vector3.MoveTowards(myTransform.position, dest, Time.deltaTime * m_stats.Speed);
    }

    void MoveInDirection()
    {
        Vector3 zero = Vector3.zero;
        if (m_moveDirection != zero)
        {
            // Moves along the stored direction for one frame, then clears it, so each direction
            // set moves the unit once.
            myTransform.Translate(m_moveDirection * (m_stats.Speed * Time.deltaTime));
            m_moveDirection = zero;
        }
    }

    /// <summary>
    /// Finds the next target among the opposing side's vacant units. Failing that, with one or two
    /// vacant enemies it takes a slot on an ellipse around the first and walks there; otherwise it
    /// edges toward the centre line.
    /// </summary>
    private void UpdateStateSearching()
    {
        if (m_armyManager == null)
        { m_armyManager = ArmyManager.Instance; }

        List<Unit> vacantUnits = (Controller == UnitControl.Player) ? m_armyManager.m_enemyArmyVacantUnits : m_armyManager.m_playerArmyVacantUnits;
        int vacantCount = vacantUnits.Count;
       
        if (Target == null)
        {
            // Scores a snapshot copy of the list, so changes to the list during the call do not
            // affect it.
            FindClosest(vacantUnits.ToArray());
        }

        if (Target == null)
        {
            if (vacantCount > 0)
            {
                if(vacantCount <= 2)    // ignore if theres a group. if there's more than 1 unit to circle round, jump back out and do the regular search stuff
                {
                    Vector3 vacantPos = vacantUnits[0].Position;
                    float xDis = circleOfDeathDim.x, yDis = circleOfDeathDim.y;
                    float fullCircle = 2 * Mathf.PI;

                    float circlerCount = (circling != null) ? circling.GetCirclers() : vacantUnits[0].GetCirclers();
                    float slotSize = fullCircle / circlerCount;
                    if (circling != null)
                    {   m_circleIndex = circling.GetCirclerIndex(m_instanceID); }
                    float radians = slotSize * m_circleIndex;

                    // The slot is registered only the first time circling is chosen, so later
                    // calls reuse the same index instead of taking new slots.
                    if (m_circleOfDeath == false) // on deciding to circle for the first time, register for the describled circle index. prevents continuous re-calcs.
                    {
                        m_circleOfDeath = true;
                        circling = vacantUnits[0];
                        m_circleIndex = circling.GetCirclerIndex(m_instanceID);
                        radians = slotSize * m_circleIndex;
                    }
                    
                    float c = xDis * Mathf.Cos(radians);
                    float s = yDis * Mathf.Sin(radians);

                    float dist = Vector2.Distance(new Vector2(vacantPos.x + c, vacantPos.y + s), transform.position);

                    // The unit walks to its slot only when it is at least 0.5 away and the circled
                    // unit is not feared; otherwise it waits there.
                    if (Mathf.Abs(dist) >= 0.5f && circling != null && !circling.Effectable.Feared)
                    {
                        Destination = new Vector3(vacantPos.x + c, vacantPos.y + s);
                        ChangeState(State.Moving);
                    }
                    else
                    {
                        // Range(0, 1000) hits 0 on one frame in a thousand, so waiting circlers
                        // cheer now and then.
                        int x = UnityEngine.Random.Range(0, 1000);

                        if (x == 0 && AnimatorOnline)
                        {
                            m_animator.SetTrigger("Cheer");

                            string dial = "Dialog/Battle/";
                            dial += (Controller == UnitControl.Player) ? "Human" : "Troll";
                            dial += "/Happy";


                            EventAudio eventAudio = new EventAudio(dial, transform);
                            m_eventManager.AddEvent(eventAudio.AsEvent);
                        }
                    }
                }

                if (!m_circleOfDeath)
                {
                    if (Destination == Vector2.zero)
                    {
                        // Player units left of x = 0, and AI units right of it, step toward a
                        // random x between -1 and 1 at their current height.
                        if ((Controller == UnitControl.Player && Position.x < 0) || (Controller == UnitControl.AI && Position.x > 0))
                        {
                            Vector3 moveTo = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), Position.y);
                            Vector3 moveV3 = moveTo - Position;

                            // The step is capped at one unit. A player at (-5,0) drawing 0.3 would
                            // face a vector of length 5.3, so it moves to (-4,0) instead.
                            if (moveV3.sqrMagnitude > 1)
                            {
                                moveTo = Position + moveV3.normalized;
                            }
                            
                            Destination = moveTo;

                            ChangeState(State.Moving);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gives each circler a stable slot: a new ID gets the current count as its slot (0, 1, 2 in
    /// order), and a known ID gets its stored slot.
    /// </summary>
    public int GetCirclerIndex(int id)
    {
        if (!circlerIDs.ContainsKey(id))
        {
            int freeSlot = circlerIDs.Count;
            circlerIDs.Add(id, freeSlot);
            d_circlerSlots.Add(freeSlot);

            return freeSlot;
        } else
        {
            int index = -1;
            circlerIDs.TryGetValue(id, out index);
            return index;
        }

    }

    /// <summary>
    /// After a removal, renumbers the remaining circlers to slots 0 to n-1 in the order the
    /// dictionary lists its keys, so the angles stay evenly spread. If slot 1 of {0,1,2} leaves,
    /// the other two become 0 and 1.
    /// </summary>
    void UpdateCirclers()
    {
        if (m_recalcCircleOfDeath)
        {
            m_recalcCircleOfDeath = false;

            // The keys are copied first because the loop writes to the dictionary while walking
            // them.
            List<int> keys = new List<int>(circlerIDs.Keys);

            int slot = 0;
            foreach (int key in keys)
            {
                d_circlerSlots[slot] = slot;    // change the slot by the index in the list, not the key value of the circler.
                circlerIDs[key] = slot++;
            }
        }
    }

    /// <summary>
    /// Removes a circler, for example one that took a real target, and marks the slots for
    /// renumbering on the next NewUpdate.
    /// </summary>
    public void RemoveCirclerIndex(int id)
    {
        if (circlerIDs.ContainsKey(id))
        { 
            circlerIDs.Remove(id);
            d_circlerSlots.Remove(d_circlerSlots.Count - 1);
            m_recalcCircleOfDeath = true;
        }
        
    }

    /// <summary>
    /// The slot count used as the divisor of the full circle when placing circlers.
    /// </summary>
    public int GetCirclers()
    {
        return circlerIDs.Count;
    }

    private Vector3 GetAttackerPosition()
    {
        return myTransform.position;
    }

    /// <summary>
    /// Chases the target until it is within range, then triggers the attack animation once per
    /// AttackSpeed interval. It falls back to Searching when TargetValid fails.
    /// </summary>
    private void UpdateStateAttacking()
    {
        if (!TargetValid())
        {
            ChangeState(State.Searching);
            return;
        }

        // Get distance to target by calculating it from distance to each (get the closest of the two to account for bounds
        float dist = GetDistanceToTarget(this.Target);
        Vector3 dest = Vector3.zero;

        if (dist > m_stats.Range)
        {
            Moving = true;
            m_moveDirection = (Target.Position - Position).normalized;

            switch (forceDirection)
            {
                case eDirection.Up: { m_moveDirection = new Vector3(0, 1, 0); } break;
                case eDirection.Down: { m_moveDirection = new Vector3(0, -1, 0); } break;
            }

            // Halving y before renormalising makes the approach flatter: (0.6, 0.8) becomes (0.6,
            // 0.4), then about (0.83, 0.55).
            m_moveDirection.y = m_moveDirection.y / 2;     // pseudo isometric

            Vector3 pos = Position;
            // The point lies one Speed-length ahead. MoveToDestination then advances only Speed ×
            // deltaTime toward it, so the unit moves along the direction at its normal speed.
            dest = pos + m_moveDirection.normalized * m_stats.Speed;
            AnimationBool("Walking", true);
        }
        else if (dist <= m_stats.Range && Time.time >= m_stats.m_attackCD)
        {
            // In range with the cooldown over: the animation trigger starts the swing, and
            // m_attackCD holds the earliest next swing.
            Moving = false;
            AnimationBool("Walking", false);
            if (AnimatorOnline)
            {
                m_animator.SetTrigger("Attack");
            }
            m_stats.m_attackCD = Time.time + m_stats.AttackSpeed;
        }

        // Add movement to destination and stop unit if need be rather than going inside other unit (if that matters)
        if (dest != Vector3.zero)   // then move
        {
            // In range but still cooling down leaves dest at zero, so the unit stands still.
            MoveToDestination(dest);
        }
    }

    /// <summary>
    /// Jitters the unit in small random steps while it is feared or being pulled, and returns to
    /// Searching once neither applies.
    /// </summary>
    private void UpdateStatePanic()
    {
        if (!Effectable.Feared && !Effectable.Sucked)
        {
            ChangeState(Unit.State.Searching);
            return;
        }

        float jitter = 0.35f;
        Vector2 V2 = Vector2.zero;

        // If destination is zero then set a new one
        if (m_destination == V2)
        {
            // Each step aims up to 0.35 away on each axis, and the Destination setter clamps it to
            // the arena.
            Destination = myTransform.position + new Vector3(UnityEngine.Random.Range(-jitter, jitter), UnityEngine.Random.Range(-jitter, jitter));
        }

        // Check if we are already there (esting float inaccuracies. we are already there!!)
        AtDestination();

        // If destination is still not zero, continue moving
        if (m_destination != V2)
        {
            MoveToDestination();
        }
    }

    /// <summary>
    /// Walks the unit four units past its own side's edge of the arena (left for the player, right
    /// for others) and then removes it.
    /// </summary>
    private void UpdateStateRetreat()
    {
        if (m_destination == Vector2.zero)
        {
            switch (Controller)
            {
                // ForceDestination clamps only y, so the off-arena x is kept. Passing false keeps
                // the unit in Retreat instead of switching to Moving.
                case UnitControl.Player: ForceDestination(new Vector3(m_unitManager.m_minX - 4, myTransform.position.y), false); break;
                default: ForceDestination(new Vector3(m_unitManager.m_maxX + 4, myTransform.position.y), false); break;
            }

        }

        AtDestination();

        if (m_destination != Vector2.zero)
        {
            MoveToDestination();
        }
        else
        {
            // Reaching the exit kills the unit with no knockback and no kill credit, since
            // OnKillDeath is not called.
            OnKill(0f);
        }
    }

    /// <summary>
    /// Moves to the charge destination and calls AtChargeEnd on exact arrival; the default end
    /// returns to Idle.
    /// </summary>
    protected virtual void UpdateStateCharge()
    {
        if(AtDestination())
        {   AtChargeEnd();  }
        else
        {   MoveToDestination();    }
    }

    protected virtual void AtChargeEnd()
    {   ChangeState(State.Idle);    }

    /// <summary>
    /// Waits for the death clip to play out, then either hides the unit and waits for Idle before
    /// Kill (classes below HeroUnitClassCount), or calls Kill at once. Classes at or above
    /// HeroUnitClassCount also accept a DeathStart clip.
    /// </summary>
    private IEnumerator PlayDeathAnim()
    {
        if (m_animator.speed != 1)
        {
            m_animator.speed = 1;
        }

        // Polled each fixed step until a matching clip appears. Its end time is then that moment
        // plus the clip length.
        float animationFinishTime = 0.0f;
        while (animationFinishTime == 0.0f)
        {
            AnimatorClipInfo[] animInfo = m_animator.GetCurrentAnimatorClipInfo(0);

            for (int index = 0; index < animInfo.Length; index++)
            {
                // Original classes dont have Deathstart, only Dead
                bool deadCheck = animInfo[index].clip.name.Contains("Dead");
                bool deadStartCheck = Class >= UnitClass.HeroUnitClassCount && animInfo[index].clip.name.Contains("DeathStart");

                if (deadCheck || deadStartCheck)
                {
                    animationFinishTime = Time.time + animInfo[index].clip.length;
                }
            }

            yield return new WaitForFixedUpdate();
        }

        // A 2-second clip found at t = 10 ends at 12: the coroutine waits 1 second to 11, clears
        // DeathStart, then polls until 12.
        yield return new WaitForSeconds((animationFinishTime - Time.time) / 2);
        m_animator.SetBool("DeathStart", false);

        while (animationFinishTime != 0.0f)
        {
            if (Time.time >= animationFinishTime)
            {
                animationFinishTime = 0.0f;
            }

            yield return new WaitForFixedUpdate();
        }

        // Regular classes are hidden off-screen and their Dead flag cleared, so the animator can
        // return to Idle before Kill hands the object back.
        if (Class < UnitClass.HeroUnitClassCount)
        {
            m_exists = false;
            MoveOffScreen();

            if (AnimatorOnline)
            {   m_animator.SetBool("Dead", false);  }

            StartCoroutine(ResetAnimation());
        }
        else {
            m_exists = false;
            Kill();
        }
    }

    /// <summary>
    /// Polls each fixed step until the first clip on layer 0 has "Idle" in its name, then calls
    /// Kill. A clip must be playing on that layer, since element 0 is read.
    /// </summary>
    private IEnumerator ResetAnimation()
    {
        bool looping = true;

        while (looping)
        {
            AnimatorClipInfo[] animInfo = m_animator.GetCurrentAnimatorClipInfo(0);

            if (animInfo[0].clip.name.Contains("Idle"))
            {
                looping = false;
            }


            yield return new WaitForFixedUpdate();
        }

        Kill();
    }

    /// <summary>
    /// Waits the delay in fixed-update steps before changing state. FilterChangeState is still
    /// checked at that moment, not when the coroutine was started.
    /// </summary>
    private IEnumerator ChangeState(State in_state, float delay)
    {
        bool looping = true;
        float t = Time.time + delay;

        while (looping)
        {
            if (Time.time >= t)
            {
                looping = false;
            }

            yield return new WaitForFixedUpdate();
        }

        ChangeState(in_state);
    }

    /// <summary>
    /// Tints the unit with the flash colour, then fades back to its base colour over the next
    /// frames. m_colourFlashing keeps Damage from starting a second flash meanwhile.
    /// </summary>
    private IEnumerator FlashColour(Color in_c)
    {
        m_colourFlashing = true;
        Color curColour = Stats.m_colour;
        bool looping = true;
        float speed = 10;

        float t = 0;
        curColour = in_c;

        ChangeColour(in_c);

        looping = true;
        // Starting at -0.1 holds the full tint for about 0.1 s, since Color.Lerp clamps negative
        // factors to 0. The factor t × 10 reaches 1 at t = 0.1, about 0.2 s in all.
        t = -0.1f;
        while (looping)
        {
            t += Time.deltaTime;
            curColour = Color.Lerp(curColour, Stats.m_colour, t * speed);

            ChangeColour(curColour);

            // Ends at full base colour or after t reaches 1, and the base colour is then written
            // once more in case the last lerp stopped short.
            if (t >= 1 || curColour == Stats.m_colour)
            {
                looping = false;
            }

            yield return new WaitForEndOfFrame();
        }

        ChangeColour(Stats.m_colour);
        m_colourFlashing = false;
    }

    /// <summary>
    /// Returns a pooled unit to its default state: it idles, clears targets, timers and colour,
    /// resets transform and facing, and by default gives its model back to the pool.
    /// </summary>
    public void Reset(bool cleanUpEntity = true)
    {
        // Old hits are dropped so the next life starts with an empty history.
        m_damageHistory.Clear();

        if (AnimatorOnline)
        {
            if (IsHero)
            {   m_animator.SetBool("Cast", false);  }
        }

        // Clear unsafe variables.
        ChangeState(State.Idle);

        // Must happen before entity set to null.
        if (m_entity.activeSelf == false)
        {   m_entity.SetActive(true);   }

        // These transform writes need m_entity and its transform, so they come before the model is
        // handed back below.
        myETransform.eulerAngles = Vector3.zero;
        myETransform.localScale = m_skeleton.OriginalScale;
        m_spriteOrderer.SortingOrder = 0;
        ResetDirection();

        // Pass false to keep the current model attached, for example when the same model will be
        // used again.
        if (cleanUpEntity)
        {
            if (Hero)
            {   Helper.SetLayerRecursively(m_entity, GameManager.LAYER_ID_DEFAULT);    }

            m_skeleton.ResetShadow(eDirection.Right);
            m_poolManager.Return(m_entity);
            m_entity = null;
        }

        // Reset all variables.
        m_direction = eDirection.Right;
        // The Target setter's null path also clears this unit from its old target's targeter list.
        Target = null;
        m_stats.m_control = UnitControl.Player;
        // Zero passes through the Destination setter unclamped, meaning no destination.
        Destination = Vector3.zero;
        m_targetersR.Clear();
        m_targetersM.Clear();
        t_search = 0f;
        t_cheer = 0f;
        m_useXClamp = true;
        m_cleanup = false;
        m_victoryCheer = false;
        m_stats.m_colour = Color.white;
        ResetColour();
        // Effects are reset last, after the colour, with true passed instead of the false used in
        // OnKill.
        m_effectable.Reset(true);
    }

    #endregion Auxilary

    #endregion Methods
}

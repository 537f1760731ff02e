/*
 * Tracks the status effects on one entity and carries out what they do to its movement, visuals
 * and state. ApplyEffect copies an incoming Effect, turns a positive duration into an absolute
 * expiry time, and hands the copy to an Add method. That method checks a rejection bitmask,
 * appends the entry to m_effectList, sets its bit in m_effectFlags, and starts tints, pooled
 * visual objects or unit state changes. NewUpdate is public rather than a Unity callback; it ticks
 * damage and expiry through UpdateConditions, advances an explode or knockback arc along a curve,
 * and then moves the transform for suck, gravity and pushback. RemoveEffect undoes an entry's side
 * effects but only marks it, and marked entries leave the list in the sweep at the end of
 * UpdateConditions or in RemoveAllEffects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Briteto;
using MathHelper = Briteto.Math;

public class Effectable : MonoBehaviour
{
	#region Members
	#region Constants
	/// <summary>
	/// Used by the rocking motion in UpdateGravity: the rock timer advances by the rise divided by
	/// this value, so larger values make the swing reverse less often.
	/// </summary>
	public static float		AIRBORNE_ROCKING_DAMPENING=5.0f;
	/// <summary>
	/// Degrees per second of rocking rotation applied while the unit is lifted by gravity without
	/// airborne rotation.
	/// </summary>
	public static float		AIRBORNE_ROCKING_TARGET_ANGLE = 15.0f;
	/// <summary>
	/// Length passed to DazeUnit when an explode arc lasted longer than EXPLODE_TIME_TO_DAZE.
	/// </summary>
	private const float		EXPLODE_DAZE_DURATION	= 1;
	/// <summary>
	/// Seconds threshold used in two places: an explode arc longer than this dazes the unit on
	/// landing, and a freeze with this many seconds or fewer left starts IceShake.
	/// </summary>
	private const float		EXPLODE_TIME_TO_DAZE	= 1;

	/// <summary>
	/// Single-bit flags combined in m_effectFlags; the flag properties below read and write them.
	/// </summary>
	private const int		BITMASK_STUN			= 1;
	private const int		BITMASK_BURN			= 2;
	private const int		BITMASK_FREEZE			= 4;

	private const int		BITMASK_ZAP				= 8;
	private const int		BITMASK_EXPLODE			= 16;
	private const int		BITMASK_FEAR			= 64;
	private const int		BITMASK_AIRBORNE		= 128;
	private const int		BITMASK_SUCK			= 1024;
	private const int		BITMASK_GRAVITY			= 4096;
	private const int		BITMASK_PUSHBACK		= 8192;
	private const int		BITMASK_TAUNT			= 1 << 14;
	private const int		BITMASK_SLOW			= 1 << 16;
	private const int		BITMASK_RAGE			= 1 << 17;

	/// <summary>
	/// Combination 128 | 8 | 4, that is airborne, zap and freeze; AddDamage also ORs in gravity.
	/// </summary>
	private const int		BITMASK_ZAPFREEZEAIRBORNE = 140;
	/// <summary>
	/// Sum of gravity 4096, airborne 128, explode 16, zap 8 and freeze 4. Any of these set makes
	/// Disabled true and makes most Add methods, as well as Explode, WWExplode and Knockback,
	/// refuse a new effect.
	/// </summary>
	private const int		BITMASK_DISABLINGEFFECTS = 4252;
	
	#endregion // Constants

	/// <summary>
	/// Active timed entries. An entry stays here after RemoveEffect marks it m_flagged, until the
	/// sweep at the end of UpdateConditions or RemoveAllEffects takes it out.
	/// </summary>
	private List<Effect>	m_effectList = new List<Effect>();

	
	/// <summary>
	/// Entity on the same GameObject, cached in Awake; nearly every method reads its Unit, Boss,
	/// Animator and Destination.
	/// </summary>
	private Entity			m_master;
	/// <summary>
	/// Bit set of the BITMASK_ constants, one bit per active kind of effect; NewUpdate skips all
	/// work when it is zero and the list is empty.
	/// </summary>
	private int				m_effectFlags;
	/// <summary>
	/// Seconds elapsed in the current explode or knockback arc; t_explodeDur is the arc's total
	/// length, taken from GetExplodeTime.
	/// </summary>
	protected float			t_explode;
	protected float			t_explodeDur;
	/// <summary>
	/// Whole turns spun during the arc; UpdateMovementEffects spreads them evenly over
	/// t_explodeDur.
	/// </summary>
	protected int			m_explodeFlips;
	/// <summary>
	/// Guards IceShake so that only one shake runs at a time.
	/// </summary>
	protected bool			m_shaking;
	
	public Skeleton			m_masterSkeleton;
	protected Transform		m_shadowTransform;

	/// <summary>
	/// Snapshot taken by GetUnitShadowTransformAndScale. UpdateGravity lerps back to this position
	/// and rotation when a lift ends, and UpdateAirborneShadow scales from the stored shadow scale.
	/// </summary>
	protected Vector3		m_originalPosition	= Vector3.zero;
	protected Quaternion	m_originalRotation	= Quaternion.identity;
	protected Vector3		m_originalShadowScale = Vector3.zero;
	public	bool			m_applyAirborneRotation = true;

	/// <summary>
	/// Start point of the arc, recorded when Explode or Knockback begins.
	/// </summary>
	private Vector3			c_position = Vector3.zero;
    /// <summary>
    /// Position computed by UpdateExplodeTranslation for this frame. Vector3.zero means nothing is
    /// pending, so UpdateMovementEffects applies the value and then clears it back to zero.
    /// </summary>
    private Vector3         m_newPosition = Vector3.zero;
    /// <summary>
    /// Control point of the arc (its apex) between c_position and the destination.
    /// </summary>
    private Vector3         m_up = Vector3.zero;
    /// <summary>
    /// Point a suck pulls toward; each applied suck replaces it.
    /// </summary>
    private Vector3         m_suckTarget = Vector3.zero;

    protected Transform     m_myTransform;
    /// <summary>
    /// Absolute Time.time at which a gravity lift stops rising and starts to come down.
    /// </summary>
    protected float         t_gravitySlam;
    /// <summary>
    /// Height above m_shadowYValue that a gravity lift may climb to.
    /// </summary>
    private float           m_maxGravityHeight;
    private float           m_rockTimer;

    /// <summary>
    /// Pooled visual objects currently shown for burn, zap and freeze; each is returned to the pool
    /// and cleared when its effect is removed or on Reset.
    /// </summary>
    private GameObject      m_efxFire;
    private GameObject      m_efxZap;
    private GameObject      m_efxFreeze;

    private PoolManager     m_poolManager;

    protected Settings      m_settings;
    /// <summary>
    /// Ground height under the unit, used as the shadow's Y while the unit is off the ground;
    /// during an arc it moves from the start Y to the landing Y.
    /// </summary>
    private   float         m_shadowYValue;

	#endregion // Members

	#region Properties
	/// <summary>
	/// Each flag property below only reads or sets its bit in m_effectFlags and never touches
	/// m_effectList, so the Add methods and RemoveEffect are what keep the flags and the list in
	/// step.
	/// </summary>
	public bool Airborne 
	{
		get { return (m_effectFlags & BITMASK_AIRBORNE) != 0; }
		set
		{
			if(value)
				m_effectFlags |= BITMASK_AIRBORNE;
			else
				m_effectFlags &= ~BITMASK_AIRBORNE;
		}
	}
	
	public bool Feared 
	{
		get { return (m_effectFlags & BITMASK_FEAR) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_FEAR;
			else
				m_effectFlags &= ~BITMASK_FEAR;
		}
	}

	public bool Burning 
	{
		get { return (m_effectFlags & BITMASK_BURN) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_BURN;
			else
				m_effectFlags &= ~BITMASK_BURN;
		}
	}

	public bool Zapped 
	{
		get { return (m_effectFlags & BITMASK_ZAP) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_ZAP;
			else
				m_effectFlags &= ~BITMASK_ZAP;
		}
	}

	public bool Frozen 
	{
		get { return (m_effectFlags & BITMASK_FREEZE) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_FREEZE;
			else
				m_effectFlags &= ~BITMASK_FREEZE;
		}
	}

	public bool Exploded 
	{
		get { return (m_effectFlags & BITMASK_EXPLODE) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_EXPLODE;
			else
				m_effectFlags &= ~BITMASK_EXPLODE;
		}
	}

	public bool Stunned
	{
		get { return (m_effectFlags & BITMASK_STUN) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_STUN;
			else
				m_effectFlags &= ~BITMASK_STUN;
		}
	}

	public bool Taunted
	{
		get { return (m_effectFlags & BITMASK_TAUNT) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_TAUNT;
			else
				m_effectFlags &= ~BITMASK_TAUNT;
		}
	}

	public bool Sucked
	{
		get { return (m_effectFlags & BITMASK_SUCK) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_SUCK;
			else
				m_effectFlags &= ~BITMASK_SUCK;
		}
	}

	public bool Gravity 
	{
		get { return (m_effectFlags & BITMASK_GRAVITY) != 0; } 
		set
		{
			if(value)
				m_effectFlags |= BITMASK_GRAVITY;
			else
				m_effectFlags &= ~BITMASK_GRAVITY;
		}
	}

	public bool PushBack
	{
		get { return (m_effectFlags & BITMASK_PUSHBACK) != 0; }
		set
		{
			if (value)
				m_effectFlags |= BITMASK_PUSHBACK;
			else
				m_effectFlags &= ~BITMASK_PUSHBACK;
		}
	}

    public bool Raged
    {
        get { return (m_effectFlags & BITMASK_RAGE) != 0; }
        set
        {
            if (value )
                m_effectFlags |= BITMASK_RAGE;
            else
                m_effectFlags &= ~BITMASK_RAGE;
        }
    }

    /// <summary>
    /// True while any of gravity, airborne, explode, zap or freeze is set.
    /// </summary>
    public bool Disabled
    {
        get { return (m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0; }
    }
	
	/// <summary>
	/// True while any effect bit is set, including ones that have no list entry, such as airborne
	/// or explode.
	/// </summary>
	public bool Any
	{
		get { return m_effectFlags != 0; }
	}
	
	/// <summary>
	/// Exposes the rocking phase used by UpdateGravity; AddPickup and AddGravity start it at π/2,
	/// so the first swing goes the positive way.
	/// </summary>
	public float AirborneRockingTimer 
	{
		get {return m_rockTimer;}
		set {m_rockTimer = value;}
	}
	#endregion // Properties

	#region Unity Callbacks
    /// <summary>
    /// Caches the transform and the Entity, which almost every other method in this class
    /// dereferences.
    /// </summary>
    private void Awake()
    {
        m_myTransform = this.transform;
        m_master = this.GetComponent<Entity>();
    }
    
    /// <summary>
    /// The singletons are fetched here, so m_settings and m_poolManager are still null if an effect
    /// is applied before this object's Start has run.
    /// </summary>
    private void Start()
    {
        m_settings      = Settings.Instance;
        m_poolManager   = PoolManager.Instance;
    }

	/// <summary>
	/// Order matters: conditions are ticked and expired first, then this frame's arc position is
	/// computed, and then UpdateMovementEffects applies it. Example: with t_explodeDur 1.24 s and
	/// t_explode 0.62 s, explodeT is 0.5 and the unit sits at the curve's midpoint.
	/// </summary>
	public void NewUpdate()
    {
        if (!Any && m_effectList.Count <= 0)
            return;

		UpdateConditions();
        
        if (Exploded)
        {
            t_explode += Time.deltaTime;

            // time-wise how far through the explode are we?
            float explodeT = t_explode / t_explodeDur;

            UpdateExplodeTranslation(explodeT);

            // Once FinishExplode clears Exploded, UpdateMovementEffects skips its explode branch
            // for the rest of this frame.
            if (explodeT >= 1)
            {
                if (m_settings.m_debugDraw)
                    m_master.ResetColour();

                FinishExplode();
            }
        }

        UpdateMovementEffects();
    }

	/// <summary>
	/// Runs after the frame's updates so the shadow follows the transform that UpdateGravity moved
	/// this frame.
	/// </summary>
	void LateUpdate()
	{
		if(Gravity && m_shadowTransform)
		{
			UpdateAirborneShadow(m_shadowYValue, m_myTransform.position);
		}
	}

	/// <summary>
	/// Applies this frame's movement: first the pending explode position, then suck, gravity and
	/// pushback in that order.
	/// </summary>
	void UpdateMovementEffects()
	{
		if ( Exploded && m_newPosition != Vector3.zero )
        {
            m_myTransform.position = m_newPosition;

            // Spins the unit m_explodeFlips full turns over the arc. Each frame gets flips × 2π /
            // t_explodeDur × deltaTime, negated when the unit faces left; for example, 2 flips
            // over 1.24 s gives about 10.1 per second.
            if (m_applyAirborneRotation && m_explodeFlips > 0)
            {
                float flipRadians = m_explodeFlips * MathHelper.TWO_PI;
                if (m_master.m_direction == eDirection.Left)
                    flipRadians *= -1;

                float rotToApply = (flipRadians / t_explodeDur) * Time.deltaTime;

                if(m_masterSkeleton)
                {
                    // rotate about skeleton pivot
                    Briteto.Helper.RotateAroundPoint(ref m_myTransform, m_masterSkeleton.m_pivot.position, rotToApply);
                }
                else // rotate about unit root
                { 
                    m_myTransform.Rotate(Vector3.forward, rotToApply);
                }
            }

            if (m_shadowTransform)
                UpdateAirborneShadow(m_shadowYValue, m_newPosition);

            // Clearing marks the position as consumed, so it is applied only once.
            m_newPosition = Vector3.zero;
		}

		// These checks do not depend on an explode, so several movement effects can move the
		// transform in the same frame.
		if ( Sucked )
			UpdateSuck();
		if ( Gravity )
			UpdateGravity();
		if ( PushBack )
			UpdatePushback();
    }

	/// <summary>
	/// Quadratic Bezier built from nested lerps: s runs from the start to the apex, e runs from the
	/// apex to the destination, and the result lerps between them. So t 0 gives c_position, t 1
	/// gives Destination, and t 0.5 gives 0.25·start + 0.5·apex + 0.25·destination. Z is dropped,
	/// so the arc runs at z 0.
	/// </summary>
	void UpdateExplodeTranslation(float t)
	{
		Vector3 s = Vector3.Lerp(c_position, m_up, t);
		Vector3 e = Vector3.Lerp(m_up, m_master.Destination, t);
		Vector3 translation = Vector3.Lerp(s, e, t);
		m_newPosition = new Vector3(translation.x, translation.y);

		// The shadow's ground Y moves in a straight line from the start to the landing while the
		// body follows the curve; a zero Destination leaves it unchanged.
		if(m_shadowTransform && m_master.Destination != Vector2.zero)
		{
			m_shadowYValue = Mathf.Lerp(c_position.y, m_master.Destination.y, t);
		}
	}

	/// <summary>
	/// Linear search that returns the first entry of the given kind, even one already marked for
	/// removal; when none is present it logs a warning and returns null.
	/// </summary>
	private Effect GetEffect(eEffect in_e)
	{
		foreach (Effect e in m_effectList)
		{
			if (e.effect == in_e)
			{
				return e;
			}
		}
		TDebug.LogWarning("You are searching for an effect that is not in the list... " + in_e);
		return null;
	}
	
	/// <summary>
	/// Entry point for every effect. The incoming Effect is copied, so the caller's instance is
	/// never stored. A positive duration becomes an absolute expiry of Time.time + duration, so 3 s
	/// applied at time 10 expires at 13. While the entity cannot be conditioned, only Damage and
	/// Rage get through.
	/// </summary>
	public void ApplyEffect(Effect eIn, Vector3 ePos)
    {
		if (!m_master.CanCondition())
        {
			if (eIn.effect != eEffect.Damage && eIn.effect != eEffect.Rage)
            {
				return;
			}
		}
		Effect e = new Effect();

		e.effect = eIn.effect;
		e.m_potency = eIn.m_potency;
		e.m_dimentions = eIn.m_dimentions;
		// A non-positive duration leaves the copy's default m_duration in place; AddDamage treats
		// such damage as an instant hit.
		if(eIn.m_duration > 0)
			e.m_duration = Time.time + eIn.m_duration;
		
		switch (e.effect)
		{
		case eEffect.Zap:
			AddZap(e);
			break;
		case eEffect.Stun:
			AddStun(e);
			break;
		case eEffect.Damage:
			AddDamage(e);
			break;
		case eEffect.Suck:
			AddSuck(e, ePos);
			break;
		case eEffect.Fear:
			AddFear(e);
			break;
		case eEffect.Burn:
			AddBurn(e);
			break;
		case eEffect.Freeze:
			AddFreeze(e);
			break;
		case eEffect.Gravity:
			AddGravity(e);
			break;
		case eEffect.Pushback:
			AddPushback(e);
			break;
		case eEffect.Pickup:
			AddPickup();
			break;
        case eEffect.Rage:
            // Rage also receives the relative duration, because an existing rage is extended by
            // adding it to the stored expiry.
            AddRage(e, eIn.m_duration);
            break;
		// Putdown is only honoured while the unit is picked up.
		case eEffect.Putdown:
			if ( Airborne )
				Putdown();
			break;
		// Explode, WWExplode and Knockback are refused while any disabling effect is active, and a
		// unit already in an arc is not restarted.
		case eEffect.Explode:
			// Check to see if we are airborne or frozen
			if ((m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0)
				return;
			
			if( !Exploded )
				Explode(eIn, ePos);
				 
			break;
		case eEffect.WWExplode:
			// Check to see if we are airborne or frozen
			if ((m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0)
				return;
			
			if( !Exploded )
				WWExplode(eIn, ePos);
			break;

		case eEffect.Knockback:
			// Check to see if we are airborne or frozen
			if ((m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0)
				return;
			
			if( !Exploded )
				Knockback(eIn, ePos);
			
			break;
		}
	}

	/// <summary>
	/// Marks every entry of the given kind and undoes its effects but leaves the entries in the
	/// list; they are dropped at the next UpdateConditions sweep. Does nothing when no entry
	/// matches.
	/// </summary>
	public void RemoveEffect(eEffect effectToRemove)
	{
		for(int i=0; i < m_effectList.Count; i++)
		{
			if(m_effectList[i].effect == effectToRemove)
			{
				RemoveEffect(m_effectList[i]);
			}
		}
	}

	/// <summary>
	/// Marks the entry for removal and undoes its side effects, once: an entry already marked is
	/// left alone. List removal is left to the caller, so this is safe to call while iterating.
	/// </summary>
	private void RemoveEffect(Effect e)
    {
        if (e.m_flagged)
            return;
        e.m_flagged = true;

		switch (e.effect)
		{
		case eEffect.Stun:
			Stunned = false;
            if (m_master.Unit)
			    m_master.Unit.Stats.m_moveSpeed.ResetValue();
			break;

		// Removing timed damage applies one last frame's tick of potency × deltaTime.
		case eEffect.Damage:
			Damage d = new Damage(e.m_potency * Time.deltaTime, 100.0f, DamageSource.Spell, null);
            if (m_master.Unit)
                m_master.Unit.Damage(d);
			break;
		
		case eEffect.Fear:
			Feared = false;
			break;
		
		// Burn ends by snapping the sprites to dark grey and fading them back to the default
		// colour over one second through FadeSR.
		case eEffect.Burn:
			Burning = false;
			
			m_poolManager.Return(m_efxFire);
			m_efxFire = null;

			if (m_masterSkeleton == null)
            {
                TDebug.LogError("We should really never hit this point, Our master Skeleton should ALWAYS be connected.");
                SpriteRenderer[] srs = m_master.m_entity.transform.AllRenderers();
				foreach (SpriteRenderer sr in srs)
                {
					sr.color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
					StartCoroutine(FadeSR(m_master.DefaultColor, sr));
				}
			}
			else
            {
				SpriteRenderer[] renderers = m_masterSkeleton.GetRenderers();
                for (int i = 0; i < renderers.Length - 1; i++)
                {
                    renderers[i].color = new Color(0.2f, 0.2f, 0.2f, 1.0f);
                    StartCoroutine(FadeSR(m_master.DefaultColor, renderers[i]));
                }
			}
			break;
		
		// The entity object that Zap hid is shown again, and the zap's potency is dealt as a
		// single hit on release.
		case eEffect.Zap:
			m_master.m_entity.SetActive(true);

			m_poolManager.Return(m_efxZap);
			Zapped = false;
			m_efxZap = null;

			d = new Damage(e.m_potency, 100.0f, DamageSource.Spell, null);
            if (m_master.Unit)
            {
			    m_master.Unit.Damage(d);
			    m_master.Unit.ChangeState(Unit.State.Searching);
            }
			break;
		
		// Freeze likewise deals its potency once on thaw, fades a blue tint back to the default
		// colour, and restarts the animator that Freeze set to speed 0.
		case eEffect.Freeze:
			Frozen = false;

			m_poolManager.Return(m_efxFreeze);
			m_efxFreeze = null;

			d = new Damage(e.m_potency, 100.0f, DamageSource.Spell, null);
            if (m_master.Unit)
			    m_master.Unit.Damage(d);

            if (!m_masterSkeleton)
            {
                SpriteRenderer[] srs = m_master.m_entity.transform.AllRenderers();
                foreach (SpriteRenderer sr in srs )
                {
                    sr.color = new Color(0.4f, 0.4f, 0.8f, 1.0f);
                    StartCoroutine(FadeSR(m_master.DefaultColor, sr));
                }
            }
            else
            {
				SpriteRenderer[] renderers = m_masterSkeleton.GetRenderers();
                for (int i = 0; i < renderers.Length - 1; i++)
                {
                    renderers[i].color = new Color(0.4f, 0.4f, 0.8f, 1.0f);
                    StartCoroutine(FadeSR(m_master.DefaultColor, renderers[i]));
                }
            }

			if(m_master.Animator)
				m_master.Animator.speed = 1.0f;
            if (m_master.Unit)
			    m_master.Unit.ChangeState(Unit.State.Attacking);
			break;
		
		case eEffect.Suck:
			Sucked = false;
            if (m_master.Unit)
                m_master.Unit.ChangeState(Unit.State.Attacking);
			break;
		
		// Clears the roll about Z that the lift applied, keeping the X and Y rotation.
		case eEffect.Gravity:
			Gravity = false;

            if (m_masterSkeleton)
                m_masterSkeleton.ResetShadow(m_master.m_direction);

            if(m_master.m_spriteOrderer)
                m_master.m_spriteOrderer.PositionOffset = 0;

			Vector3 euler = m_myTransform.eulerAngles;
			m_myTransform.eulerAngles = new Vector3(euler.x, euler.y, 0);
            if(m_master.Unit)
			    m_master.Unit.ChangeState(Unit.State.Attacking);
			break;
		
		case eEffect.Pushback:
			PushBack = false;
			break;
			
		// Undoes the 0.2 buff that Rage applied by buffing with the opposite amount.
		case eEffect.Rage:
			Raged = false;
            m_master.Unit.Stats.Buff(Stats.Stat.All, -0.2f, 0.0f);
            m_master.ChangeColour( m_master.DefaultColor );
			break;
		}
	}

	/// <summary>
	/// Ticks the list entries and expires them. Gravity entries are skipped because UpdateGravity
	/// handles how they end. While the entity cannot be conditioned, this returns early with no
	/// expiry and no sweep.
	/// </summary>
	void UpdateConditions()
    {
        if (!m_master.CanCondition())
            return;

        for (int i = 0; i < m_effectList.Count; i++)
        {
            Effect e = m_effectList[i];

            if (e.effect == eEffect.Gravity)
                continue;

            switch (e.effect)
            {
                case eEffect.Stun:
                    break;
                case eEffect.Damage:
                    // Timed damage is spread over frames: potency 30 with a deltaTime of 0.02
                    // deals 0.6 this frame, which comes to about the potency per second.
                    Damage d = new Damage(e.m_potency * Time.deltaTime, 100.0f, DamageSource.Spell, null);
                    if (m_master.Unit)
                        m_master.Unit.Damage(d);
                    break;
                case eEffect.Fear:
                    break;
                case eEffect.Burn:
                    break;
                case eEffect.Freeze:
                    // With one second or less of freeze left, starts the shake that runs until
                    // expiry. Example: expiry 13 at time 12.2 leaves 0.8, so the shake starts.
                    if (e.m_duration - Time.time <= EXPLODE_TIME_TO_DAZE && !m_shaking)
                    {
                        StartCoroutine(IceShake(e.m_duration));
                    }
                    break;
            }
			// Entries whose m_duration is -1 never expire here.
			if(e.m_duration != -1)
            	if (Time.time >= e.m_duration)
            	{
					RemoveEffect(e);
    	        }
        }

        // Sweeps backward so that RemoveAt does not shift indices still to be visited; entries
        // marked during this pass, or earlier by RemoveEffect(eEffect), leave the list now.
        for(int i=m_effectList.Count-1; i>=0; i--)
        {
            if (m_effectList[i].m_flagged)
                m_effectList.RemoveAt(i);
        }
	}

	/// <summary>
	/// Undoes every entry from the end of the list back to the start, then Reset clears the flags
	/// and pooled visuals that have no entry, such as an explode.
	/// </summary>
	public void RemoveAllEffects()
    {
		if (m_effectList == null || m_effectList.Count == 0)
        {
			return;
		}
		int count = m_effectList.Count;
		Effect e = null;
		
		for (int i = count - 1; i >= 0; i--)
        {
			e = m_effectList[i];
			RemoveEffect(e);
			m_effectList.RemoveAt(i);
		}
		
		Reset();
	}
	
	/// <summary>
	/// Clears everything without undoing the entries' side effects. With finishExplode false, an
	/// ongoing arc survives: the list is emptied but the explode bit is kept, so the arc can still
	/// finish in NewUpdate.
	/// </summary>
	public void Reset(bool finishExplode = true)
    {
		m_effectList.Clear();
		if (Exploded && finishExplode)
        {
			FinishExplode();
		}
		
		m_effectFlags = Exploded ? BITMASK_EXPLODE : 0;

		if(m_efxZap != null)
        {
			m_poolManager.Return(m_efxZap);
            m_efxZap = null;
		}
		if(m_efxFire != null)
        {
			m_poolManager.Return(m_efxFire);
			m_efxFire = null;
		}
		if(m_efxFreeze != null)
        {
			m_poolManager.Return(m_efxFreeze);
			m_efxFreeze = null;
		}

        if (m_master.m_spriteOrderer)
            m_master.m_spriteOrderer.PositionOffset = 0;
	}

	/// <summary>
	/// Snapshots the ground Y, position, rotation and shadow scale at the moment the unit leaves
	/// the ground; the shadow is taken from the skeleton the first time it is needed.
	/// </summary>
	private void GetUnitShadowTransformAndScale()
    {
        m_shadowYValue = m_myTransform.position.y;

		m_originalPosition = m_myTransform.position;
		m_originalRotation = m_myTransform.rotation;
		
		if(m_shadowTransform == null && m_masterSkeleton != null)
        {
            m_shadowTransform = m_masterSkeleton.m_shadow;
        }
		if(m_shadowTransform)
			m_originalShadowScale = m_shadowTransform.localScale;
	}

	#endregion // Unity Callbacks
	#region Effect Methods

    /// <summary>
    /// A second rage while already raged adds in_dur seconds to the existing expiry instead of
    /// stacking the buff: an expiry of 13 plus 5 gives 18.
    /// </summary>
    private void AddRage(Effect in_e, float in_dur)
    {
        if (Raged)
        {
            Effect e = GetEffect(eEffect.Rage);
            e.m_duration += in_dur;
            return;
        }

        m_effectList.Add(in_e);
        Rage();
    }

	/// <summary>
	/// A repeated stun is ignored, not extended.
	/// </summary>
	private void AddStun(Effect in_e)
    {
        if (Stunned)
            return;
		m_effectList.Add(in_e);
		Stunned = true;
        if (m_master.Unit)
		    m_master.Unit.Stats.m_moveSpeed.value = 0;
	}
	
	private void AddDamage(Effect in_e)
    {
        // Damage is ignored while the unit is zapped, frozen, airborne or lifted by gravity.
        if ((m_effectFlags & (BITMASK_ZAPFREEZEAIRBORNE | BITMASK_GRAVITY)) != 0)
            return;

        // With no duration the full potency lands as one instant hit; otherwise UpdateConditions
        // ticks the entry every frame.
        if (in_e.m_duration <= 0)
        {
            Damage d = new Damage(in_e.m_potency, 100.0f, DamageSource.Spell, null);
            if(m_master.Unit)
                m_master.Unit.Damage(d);
        }
        else
        {
            m_effectList.Add(in_e);
        }
	}
	
	private void AddZap(Effect in_e)
    {
        // Zap is also refused while the unit is burning.
        int BITMASK_ZAPREJECT = BITMASK_DISABLINGEFFECTS | BITMASK_BURN;

        // Check to see if we are airborne or frozen
        if ((m_effectFlags & BITMASK_ZAPREJECT) != 0)
			return;

		m_effectList.Add(in_e);
		Zap();
	}

	private void AddPickup()
    {
        int BITMASK_PICKUPREJECT = BITMASK_DISABLINGEFFECTS | BITMASK_BURN;

        // Check to see if we are airborne or frozen
        if ((m_effectFlags & BITMASK_PICKUPREJECT) != 0)
			return;

		// Pickup adds no list entry; only the airborne bit tracks it until Putdown.
		m_rockTimer = Mathf.PI/2;
        Pickup();
	}
	
	private void AddFear(Effect in_e)
    {
        // Check to see if we are airborne or frozen
        if ((m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0)
            return;
		
        if (Feared)
        {
            Effect eFear = GetEffect(eEffect.Fear);

            // A repeat fear keeps the later of the two absolute expiries rather than adding them
            // together.
            eFear.m_duration = Mathf.Max(in_e.m_duration, eFear.m_duration);
        }
        else
        {
            m_effectList.Add(in_e);
            Feared = true;
            
            if(m_master.Unit)
                m_master.Unit.ChangeState(Unit.State.Panic);
        }
	}
	
	private void AddBurn(Effect in_e)
    {
        // Check to see if we are airborne or frozen
        if ((m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0)
			return;
		
		if (Burning)
        {
			Effect eBurn = GetEffect(eEffect.Burn);
			eBurn.m_duration = Mathf.Max(in_e.m_duration, eBurn.m_duration);
		}
		else {
			Burn();
			m_master.ChangeColour( new Color( 0.8f, 0.4f, 0.4f, 1.0f  ) );
			m_effectList.Add(in_e);
		}
	}
    
	/// <summary>
	/// Freeze is refused while zapped, airborne, exploding or lifted, but not while already frozen,
	/// so a repeat freeze extends the entry to the later expiry.
	/// </summary>
	private void AddFreeze(Effect in_e)
    {
        // Check to see if we are airborne or frozen
        if ((m_effectFlags & (BITMASK_ZAP | BITMASK_AIRBORNE | BITMASK_EXPLODE | BITMASK_GRAVITY)) != 0)
			return;

		if (Frozen)
        {
			Effect eFreeze = GetEffect(eEffect.Freeze);
			eFreeze.m_duration = Mathf.Max(in_e.m_duration ,eFreeze.m_duration);
		}
		else
        {
			m_effectList.Add(in_e);
			Freeze();
		}
	}

	void SuckToTarget(Effect in_e, Vector3 ePos) 
	{
        if ((m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0)
			return;

        if(m_master.Unit && m_master.Unit.m_curState != Unit.State.Panic)
			m_master.Unit.ChangeState(Unit.State.Panic);

        if (m_settings.m_debugDraw)
            m_master.ChangeColour(new Color(0.4f, 0.8f, 0.8f, 1.0f));
        Vector3 dist = ePos - m_myTransform.position;
        // Z is dropped before the magnitude is taken, so the 0.5 threshold is on the ground plane.
        dist = new Vector3(dist.x, dist.y, 0);
        if (dist.magnitude > 0.50f)
		{
            Vector3 direction = dist.normalized;
            
			m_myTransform.position += direction * (in_e.m_potency * Time.deltaTime);
		}
	}

	private void AddSuck(Effect in_e, Vector3 ePos)
	{
		// Check to see if we are airborne or frozen
		if ((m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0)
			return;
		// A repeat suck keeps the later expiry, and in both cases the target moves to the latest
		// ePos.
		if (Sucked)
			GetEffect(eEffect.Suck).m_duration = Mathf.Max(in_e.m_duration, GetEffect(eEffect.Suck).m_duration);
		else
		{
			m_effectList.Add(in_e);
			Sucked = true;
			
            if(m_master.Unit)
                m_master.Unit.ChangeState(Unit.State.Panic);
		}
		
		if(m_settings.m_debugDraw)
			m_master.ChangeColour(new Color(0.4f, 0.8f, 0.8f, 1.0f));
        
		m_suckTarget = ePos;
	}

	/// <summary>
	/// Lifts the unit; StopAllCoroutines first cancels any running fades and shakes.
	/// </summary>
	private void AddGravity(Effect eIn)
    {
        if( (m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0 )
			return;
		StopAllCoroutines();
        // Range(0, 100) gives 0 to 99, so with m_gravityBlastOffChance at 10, about one lift in
        // ten becomes a blast-off for an eligible unit; only one unit at a time can hold that
        // slot.
        int chance = UnityEngine.Random.Range(0, 100);
		if (!m_master.IsHero &&
            !(m_master.Boss) &&
		    chance < m_settings.m_gravityBlastOffChance &&
		    ArmyManager.Instance.m_gravityBlastOffUnit == null)
		{
			// Gravity Blast Off
			ArmyManager.Instance.m_gravityBlastOffUnit = m_master.Unit;

			// A blast-off rises at 20 per second, up to 100 above the ground, and is taken out of
			// its army list.
			eIn.m_potency = 20.0f;
            		m_maxGravityHeight = 100f;
			if(m_master.Unit.Controller == UnitControl.Player)
				ArmyManager.Instance.m_army.Remove(m_master.Unit);
			else
				ArmyManager.Instance.m_enemyArmy.Remove(m_master.Unit);
		}
		else
		{
			// Otherwise the rise speed is drawn between half and one and a half times the potency:
			// a potency of 4 gives 2 to 6.
			float range = eIn.m_potency;
			float potencyRange = range/2.0f;
			eIn.m_potency = UnityEngine.Random.Range(range-potencyRange, range+potencyRange);
            // Really high gravity so shadow is off screen
            m_maxGravityHeight = m_settings.m_maxShadowScaleHeight;
		}

		m_rockTimer = Mathf.PI/2;
		m_effectList.Add(eIn);
		Gravity = true;
        // eIn.m_duration is already absolute here, so the descent starts at the expiry time;
        // UpdateConditions skips gravity entries and leaves their ending to UpdateGravity.
        t_gravitySlam = eIn.m_duration;
        m_master.Destination = Vector3.zero;

		GetUnitShadowTransformAndScale();
		
        if(m_master.Unit)
	        m_master.Unit.ChangeState(Unit.State.Panic);
	}
	
	private void AddPushback(Effect eIn)
    {
        if ((m_effectFlags & BITMASK_DISABLINGEFFECTS) != 0)
            return;

        if (PushBack)
        {
            Effect pushback = GetEffect(eEffect.Pushback);
            pushback.m_duration = Mathf.Max(eIn.m_duration, pushback.m_duration);
        }
        else
        {
            m_effectList.Add(eIn);
            PushBack = true;
        }
    }

    /// <summary>
    /// Tints the unit and raises all stats by 0.2; RemoveEffect applies -0.2 to undo it.
    /// </summary>
    private void Rage()
    {
        Raged = true;
        m_master.ChangeColour( new Color( 0.56f, 0.36f, 0.8f,1));
        m_master.Unit.Stats.Buff(Stats.Stat.All, 0.2f, 0.0f);
    }

	/// <summary>
	/// Stops animation by setting the animator speed to 0 and places a pooled ice visual chosen by
	/// class: heavy units get the big one, bosses the boss one, and all others one of two small
	/// ones at random.
	/// </summary>
	private void Freeze()
    {
        Frozen = true;

        m_master.ChangeColour( new Color( 0.4f, 0.4f, 0.8f, 1.0f ) );
        if(m_master.Animator != null) 
        	m_master.Animator.speed = 0.0f;

        if (m_master.Unit.Class == UnitClass.Heavy)
        {
            m_efxFreeze = m_poolManager.Get("Effect_FrozenBig_01");
            if (m_efxFreeze)
            {
                m_efxFreeze.SetActive(true);
                m_efxFreeze.transform.position = m_master.m_entity.transform.position;
            }
        }
        else
        {
			if (m_master.Boss)
			{
				m_efxFreeze = m_poolManager.Get("Effect_FreezeBoss");
			}
			else
			{
				// Range(0, 2) on ints returns 0 or 1.
				int r = UnityEngine.Random.Range(0, 2);
				if (r == 0)
					m_efxFreeze = m_poolManager.Get("Effect_FrozenSmall_01");
				else
					m_efxFreeze = m_poolManager.Get("Effect_FrozenSmall_02");

			}

            if (m_efxFreeze)
            {
                m_efxFreeze.SetActive(true);
                m_efxFreeze.transform.position = m_master.m_entity.transform.position;
            }
        }

        // The ice visual copies the unit's sorting order so both draw in the same layer.
        if (m_efxFreeze != null && m_master.m_spriteOrderer != null)
        {
            RenderLayerOrdererTK2D effectOrder = m_efxFreeze.GetComponent<RenderLayerOrdererTK2D>();
            if (effectOrder)
            {
                effectOrder.SortingOrder = m_master.m_spriteOrderer.SortingOrder;
            }
            else
            {
                TDebug.LogWarning("Can't find RenderLayerOrdererTK2D on Freeze Effect " + m_efxFreeze.name);
            }
        }

		StopAllCoroutines();
		
		m_master.Destination = Vector3.zero;

		if(m_master.Unit)
			m_master.Unit.ChangeState(Unit.State.Idle);
	}

	/// <summary>
	/// Hides a non-boss entity's object and shows a pooled zap visual in its place; a boss stays
	/// visible, panics and gets the boss visual instead.
	/// </summary>
	private void Zap()
    {
        StopAllCoroutines();
		
		Zapped = true;
		m_master.Destination = Vector3.zero;
		
		string effectName = "Effect_Zap_01";

        if(m_master.Boss)
        {
            m_master.Boss.ChangeState(Unit.State.Panic);
            effectName = "Effect_ZapBoss";
        }
        else
        {
            m_master.Unit.Stats.m_colour = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            if (m_master.Unit)
                m_master.Unit.ChangeState(Unit.State.Idle);
            m_master.m_entity.SetActive(false);
        }
        
        m_efxZap = m_poolManager.Get(effectName);
		// A boss visual is parented to the skeleton pivot at the pivot's world position. Otherwise
		// the visual is parented to this transform at the pivot's local XY and then moved to
		// GameManager.EffectsZ in world space.
		if(m_efxZap)
		{
			Transform parentTransform = m_masterSkeleton.m_pivot;
            if (m_master.Boss != null)
            {
                m_efxZap.transform.parent = parentTransform;
                Vector3 pos = parentTransform.position;
                pos.z = GameManager.EffectsZ;
                m_efxZap.transform.position = pos;
            }
			else
			{
				// Reposition based off the main unit transform
				m_efxZap.transform.parent = m_myTransform;

				Vector3 position = parentTransform.localPosition;
				m_efxZap.transform.localPosition = new Vector3(position.x, position.y, -0.1f);

                Vector3 pos = m_efxZap.transform.position;
                pos.z = GameManager.EffectsZ;
                m_efxZap.transform.position = pos;
            }
		    
			m_efxZap.SetActive(true);
		}
	}

	/// <summary>
	/// Burning is set before the check for an existing fire object, so the flag is on even when no
	/// new fire is spawned.
	/// </summary>
	private void Burn()
    {
		if(Burning)
			return;
		
		Burning = true;

		if(m_efxFire != null)
			return;

        if (m_master.Unit)
        {
            m_master.Unit.Stats.m_colour = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            m_master.Unit.ChangeState(Unit.State.Panic);
        }
        
		if(m_master.Boss)
			m_efxFire = m_poolManager.Get("Effect_BurnBoss");
		else
			m_efxFire = m_poolManager.Get("Effect_Burning");
		
        if (m_efxFire == null)
            return;

        // The fire follows the unit as a child, placed at the skeleton pivot's local XY with Z set
        // to GameManager.EffectsZ.
        m_efxFire.transform.parent = m_master.transform;
        Vector3 localPosition = new Vector3(m_masterSkeleton.m_pivot.localPosition.x, m_masterSkeleton.m_pivot.localPosition.y, GameManager.EffectsZ);
        m_efxFire.transform.localPosition = localPosition;

        m_efxFire.SetActive(true);
	}

	/// <summary>
	/// Starts a flung arc away from ePos by choosing the landing point, the apex m_up, the duration
	/// and the number of flips, which NewUpdate then plays out.
	/// </summary>
	private void Explode(Effect eIn, Vector3 ePos)
    {
		StopAllCoroutines();
        
        Exploded = true;
        t_explode = 0;

		c_position = m_myTransform.position;
		
		GetUnitShadowTransformAndScale();

        if (m_master.Unit)
        {
            m_master.Unit.ChangeState(Unit.State.Idle);
            if (m_master.AnimatorOnline && !m_master.Boss)
            {
                m_master.Animator.SetBool("Exploded", true);
            }
        }

        if (m_settings.m_debugDraw)
            m_master.ChangeColour(new Color(0.4f, 0.8f, 0.4f, 1.0f));

		// castPos is the flat offset from the blast to the unit, so the unit travels away from
		// ePos.
		Vector3 curPos = m_myTransform.position;
		Vector3 castPos = curPos - ePos;
		float d = 0.0f;
		castPos.z = 0.0f;
		if(eIn.c_dimentions.x > 0 && eIn.c_dimentions.y > 0)
		{
			// Scaled by the area's dimensions, the offset becomes a fraction d of the area, and
			// each axis is remapped so that a unit near the centre is pushed by nearly 1 and one
			// at the edge by nearly 0. Example: dimensions (4, 2) and offset (2, 1) give x 0.5, y
			// 0.5, d about 0.71, and a direction of (0.5, 0.5).
			float x = castPos.x / eIn.m_dimentions.x;
			float y = castPos.y / eIn.m_dimentions.y;

			castPos = new Vector3(x, y, 0);
			d = castPos.magnitude;

			x = (x >= 0) ? 1 - x : -1 - x;
			y = (y >= 0) ? 1 - y : -1 - y;
			castPos = new Vector3(x, y, 0);
			
		}
		else
		{
			// Without dimensions, the push is a unit-length direction and d stays 0.
			castPos.Normalize();
		}

        float insetHeight = 0.5f;
        float insetWidth = 0.5f;

        if (m_master.Unit != null)
		{
			Vector3 colliderExtents = m_master.Unit.ColliderExtents;
			insetWidth = colliderExtents.x;
			// These insets keep the landing point inside the unit bounds by the collider's width
			// and by twice its half height.
			insetHeight = colliderExtents.y * 2;

            EventManager.Instance.AddEvent(new EventAudio("Dialog/Battle/" + ((m_master.Unit.Controller == UnitControl.Player) ? "Human/" : "Troll/") + "Hurt", m_master.m_entity.transform));
		}

		// A potency of 4 with d 0.71 gives a distance of 4 × 0.79 ≈ 3.17, so the landing offset is
		// about (1.59, 1.59); with d 0 the distance is 1.5 × potency.
		float distanceToTravel = eIn.m_potency * (1.5f - d);

		float landingX = curPos.x + castPos.x * distanceToTravel;
		float landingY = curPos.y + castPos.y * distanceToTravel;

        // Z comes from the sort layer for the landing Y.
        Vector3 unclampedDirectionPos = new Vector3(landingX, landingY, m_settings.SortLayer(landingY));

        UnitManager um = UnitManager.Instance;
		unclampedDirectionPos.x = Mathf.Clamp(unclampedDirectionPos.x, um.m_minX + insetWidth, um.m_maxX - insetWidth );
		unclampedDirectionPos.y = Mathf.Clamp(unclampedDirectionPos.y, um.m_minY + 0.5f, um.m_maxY - insetHeight );

		m_master.Destination = unclampedDirectionPos;
		
		// Height
		
		Vector3 distanceToTarget = (curPos - unclampedDirectionPos);
		float distance = distanceToTarget.magnitude;


		float xMidPoint = curPos.x + (m_master.Destination.x - curPos.x)/2;

		// The apex sits halfway along X and above the landing Y by m_explodePeak times the flight
		// distance, so longer throws arc higher.
		m_up = new Vector3(xMidPoint, m_master.Destination.y + (m_settings.m_explodePeak * distance), 0);
		
		// The pickup of one of the units changes the orientation of the gun player are to make sure
		// that units ared flinged in the desired direction.
		float horDirection = Vector3.Dot(distanceToTarget, Vector3.right);

		// distanceToTarget points from the landing back to the start, so a horDirection of 0 or
		// more means the unit lands to its left; ChangeDirection is called when the unit faces the
		// way it is flung.
		if ((horDirection >= 0 && m_master.m_direction == eDirection.Left) || (horDirection < 0 && m_master.m_direction == eDirection.Right))
		{
			m_master.ChangeDirection();
		}
		
		t_explodeDur = GetExplodeTime(distance);
		
		// Two flips per second of flight, rounded down: 1.24 s gives 2.
		m_explodeFlips = Mathf.FloorToInt(t_explodeDur * 2);
	}

	/// <summary>
	/// Plays the same arc as Explode.
	/// </summary>
	private void WWExplode(Effect eIn, Vector3 ePos)
    {
		Explode(eIn, ePos);
	}

	/// <summary>
	/// Lifts the unit in place: snapshots the shadow, clears the destination and sets the panic
	/// animation; no timed entry is added.
	/// </summary>
	private void Pickup()
    {
		Airborne = true;
		GetUnitShadowTransformAndScale();
		m_master.Destination = Vector3.zero;

        if (m_master.Unit)
        {
            m_master.Unit.ChangeState(Unit.State.Idle);
		    if (m_master.AnimatorOnline)
            {
                m_master.Animator.SetBool("Panic", true);
                m_master.Animator.SetBool("Walking", false);
		    }
        }

		if(m_settings.m_debugDraw)
			m_master.ChangeColour (new Color(0.9f, 0.4f, 0.9f, 1.0f));
	}

	/// <summary>
	/// Ends a pickup; fetches the Skeleton from the entity if it is not cached yet, then resets the
	/// shadow and the sort offset.
	/// </summary>
	private void Putdown()
    {
		Airborne = false;
        if (m_master.AnimatorOnline && m_master.Unit != null)
            m_master.Animator.SetBool("Panic", false);

        if(m_settings.m_debugDraw)
        {
            m_master.ResetColour();
        }
        
		if(m_masterSkeleton)
        {
			m_masterSkeleton.ResetShadow(m_master.m_direction);
        }
	    else
        {
			m_masterSkeleton = m_master.m_entity.GetComponent<Skeleton>();
            if (m_masterSkeleton)
                m_masterSkeleton.ResetShadow(m_master.m_direction);
        }

        if (m_master.m_spriteOrderer)
            m_master.m_spriteOrderer.PositionOffset = 0;
    }

	/// <summary>
	/// A horizontal-only arc: the landing X is the start plus the raw X offset from ePos times the
	/// potency, and Y stays the same. Example: start X 0, source X -2 and potency 3 give a landing
	/// X of 6 before clamping.
	/// </summary>
	private void Knockback(Effect eIn, Vector3 ePos)
    {
		StopAllCoroutines();
		
		Exploded = true;
        t_explode = 0;
		
		c_position = m_myTransform.position;
		
		GetUnitShadowTransformAndScale();

        if (m_master.Unit)
        {
            m_master.Unit.ChangeState(Unit.State.Idle);

            if (m_master.AnimatorOnline && !m_master.Boss)
            {
                m_master.Animator.SetBool("Exploded", true);
            }
        }

		Vector3 curPos = m_myTransform.position;
		Vector3 castPos = curPos - ePos;
		float distanceToTravel = eIn.m_potency;
		
		UnitManager um = UnitManager.Instance;
		Vector3 unclampedDirectionPos = new Vector3(curPos.x + castPos.x * distanceToTravel, curPos.y , curPos.z);
		
		unclampedDirectionPos.x = Mathf.Clamp(unclampedDirectionPos.x, um.m_minX + 0.5f, um.m_maxX - 0.5f);
		
		m_master.Destination= unclampedDirectionPos;
		
		// Height
		Vector3 distanceToTarget = curPos - (Vector3)m_master.Destination;
		distanceToTarget.z = 0; // just in case
		distanceToTarget.y = distanceToTarget.y / 2; // just in case
		// With Y unchanged, the distance is just the horizontal travel, 6 in the example, and the
		// apex rises potency × distance above the landing Y, which is 18 there.
		float distance = distanceToTarget.magnitude;
		float xMidPoint = curPos.x +(m_master.Destination.x - curPos.x)/2;

		m_up = new Vector3(xMidPoint, m_master.Destination.y + distanceToTravel * distance, 0);
		// The pickup of one of the units changes the orientation of the gun player are to make sure
		// that units ared flinged in the desired direction.
		float horDirection = Vector3.Dot(distanceToTarget, Vector3.right);
		if ((horDirection >= 0 && m_master.m_direction == eDirection.Left) || (horDirection < 0 && m_master.m_direction == eDirection.Right))
		{
			m_master.ChangeDirection();
		}
		
		// GetExplodeTime(6) is 0.97 s; knockback gets one flip per second, rounded down, so the
		// example has 0 flips and no spin.
		t_explodeDur = GetExplodeTime(distance);
		
		m_explodeFlips = Mathf.FloorToInt(t_explodeDur);
	}

	/// <summary>
	/// Moves toward m_suckTarget at potency units per second on the XY plane and stops within 0.5
	/// of it; Z is left out of the distance only.
	/// </summary>
	private void UpdateSuck()
	{
		Effect e = GetEffect(eEffect.Suck);

		if(e != null)
		{
            Vector3 dist = m_suckTarget - m_myTransform.position;
            dist = new Vector3(dist.x, dist.y, 0);
            if (dist.magnitude > 0.50f)
			{
                Vector3 direction = dist.normalized;
                
				m_myTransform.position += direction * (e.m_potency * Time.deltaTime);
			}
		}
	}	
	
	/// <summary>
	/// Works in two phases. Until t_gravitySlam the unit climbs at potency per second, capped at
	/// the ground Y plus m_maxGravityHeight, while it spins or rocks. After that it returns to the
	/// snapshot pose over 0.2 s, then takes 20 × potency damage, gets its shadow scale back, plays
	/// an impact sound chosen by class, and has its entry removed.
	/// </summary>
	private void UpdateGravity()
    {
		Effect e = GetEffect(eEffect.Gravity);
		if( e == null )
		{
			// With no entry, the flag is cleared so this method is not called again.
			Gravity = false;
			return;
		}

        if (Time.time < t_gravitySlam)
        {
            float rise = e.m_potency * Time.deltaTime;
            // Gradually climb up the screen (limited to a certain height)
            if (m_myTransform.position.y < m_shadowYValue + m_maxGravityHeight)
            {
                m_myTransform.position += Vector3.up * rise;
            }

            if (m_applyAirborneRotation)
				{
                // Spins 20 times the rise in degrees, converted to radians, toward the side the
                // unit faces.
                int direction = (m_master.m_direction == eDirection.Right) ? 1 : -1;
					Briteto.Helper.RotateAroundPoint( ref m_myTransform, m_masterSkeleton.m_pivot.position,
                                                    direction *(rise * 20) * Mathf.Deg2Rad ); // go faster than ascent
				}
				else
				{
				// Rocking: the phase advances slowly and the sign of its sine flips the rotation,
				// so the unit swings back and forth at 15 degrees per second.
				m_rockTimer += (rise / AIRBORNE_ROCKING_DAMPENING) * Time.deltaTime;
                float rotToApply = AIRBORNE_ROCKING_TARGET_ANGLE * Time.deltaTime;
                rotToApply *= ((Mathf.Sin(m_rockTimer) > 0 ? 1 : -1));
				m_myTransform.Rotate(Vector3.forward, rotToApply);
			}
        }
        else
        {
            Unit unit = m_master.Unit;
			
			// A blast-off unit never comes back down: its entry is removed, it leaves battle and
			// its object is disabled.
			if ( ArmyManager.Instance.m_gravityBlastOffUnit == unit)
			{
				RemoveEffect(e);
				unit.ChangeState(Unit.State.OutOfBattle);
                unit.gameObject.SetActive(false);
				if(m_shadowTransform)
					m_shadowTransform.localScale = Vector3.zero;
				return;
			}
			// t reaches 1 at 0.2 s after the slam time, so 0.1 s in gives 0.5. Lerping from the
			// current pose every frame eases the motion in, and at t 1 the pose matches the
			// snapshot exactly.
			float t = Time.time - t_gravitySlam;
            t /= 0.2f;
            t = Mathf.Clamp01(t);
            

            m_myTransform.position = Vector3.Lerp(m_myTransform.position, m_originalPosition, t);
            m_myTransform.rotation = Quaternion.Slerp(m_myTransform.rotation, m_originalRotation, t);

            m_shadowTransform.eulerAngles = Vector3.zero;

            if (t >= 1)
            {
                if(m_master.Unit)
                {
                    // Impact damage is 20 times the rise speed, for example 80 for a rise of 4.
                    Damage d = new Damage(20 * e.m_potency, 100.0f, DamageSource.Spell, null);
                    unit.Damage(d);
                }
				
				if(m_shadowTransform)
					m_shadowTransform.localScale = m_originalShadowScale;
                switch (m_master.Unit.Class)
                {
					case UnitClass.Mounted:		
					case UnitClass.Siege:					
                    case UnitClass.Dreadnought:
                        EventManager.Instance.AddEvent(new EventAudio("SFX/Spells/Gravity/ImpactHeavy", m_myTransform));
                        break;
                    case UnitClass.Heavy:
                        EventManager.Instance.AddEvent(new EventAudio("SFX/Spells/Gravity/ImpactMedium", m_myTransform));
						break;
					default:
						EventManager.Instance.AddEvent(new EventAudio("SFX/Spells/Gravity/ImpactLight", m_myTransform));
						break;
				}

                RemoveEffect(e);
            }
			
        }
	}

	/// <summary>
	/// Pushes along the transform's local X at potency units per second, toward negative X for
	/// player-controlled units and positive X for others; the push is skipped for a dead boss.
	/// </summary>
	private void UpdatePushback()
	{
		Effect e = GetEffect(eEffect.Pushback);
		if( e == null ) return;

        Vector3 pushBackDirection = Vector3.right;

        if (m_master.Unit.Controller == UnitControl.Player)
			pushBackDirection = -pushBackDirection;
		Vector3 toApply = pushBackDirection * (e.m_potency * Time.deltaTime);

		if(m_master.Boss && !m_master.Boss.Alive) return;
		transform.Translate(toApply);

		// update the unit's x bounds here
        if(m_master.Unit)
		    m_master.Unit.UpdateBounds();
	}

	/// <summary>
	/// Updates the airborne shadow.
	/// </summary>
	/// <param name="groundYValue">Ground Unable Y value.</param>
	/// <param name="unitPosition">Unit transfrom position.</param>
	public void UpdateAirborneShadow( float groundYValue, Vector3 unitPosition)
	{
		float unitHeightFromGround = unitPosition.y - groundYValue; //calculate the new shadow size
		if(m_shadowTransform)
		{
			// The shadow shrinks linearly with height and never below 10 percent of the snapshot
			// scale: with m_maxShadowScaleHeight at 10, a height of 4 gives 0.6 and a height of 12
			// gives 0.1.
			float scaleValue = unitHeightFromGround / Settings.Instance.m_maxShadowScaleHeight;
			Vector3 scaleV = m_originalShadowScale;
            scaleV *= Mathf.Max(1f - scaleValue, 0.1f);

			m_shadowTransform.position = new Vector3(unitPosition.x, groundYValue, m_shadowTransform.position.z);
			m_shadowTransform.localScale = scaleV;
			m_shadowTransform.eulerAngles = Vector3.zero;
		}

        // The sprite orderer's offset is set to minus the height above ground.
        if (m_master.m_spriteOrderer)
            m_master.m_spriteOrderer.m_positionOffset = -unitHeightFromGround;
    }

	/// <summary>
	/// A cubic in distance centred on 10: distance 10 gives 1 s, 18 gives 1.24 s, 2 gives 0.76 s,
	/// and 0 gives about 0.53 s, the shortest result for any non-negative distance.
	/// </summary>
	float GetExplodeTime(float distance)
	{
		return 0.03f * Mathf.Pow(((distance-10)/4), 3) + 1;
	}
	
	/// <summary>
	/// Lands the unit and clears the arc state, roll and animation. A surviving unit is dazed for
	/// EXPLODE_DAZE_DURATION if the arc lasted more than EXPLODE_TIME_TO_DAZE seconds and is sent
	/// to Searching otherwise, while a dead one finishes its death. A pooled dust object is placed
	/// at the shadow.
	/// </summary>
	private void FinishExplode() 
	{
	Exploded = false;
		
		m_master.Destination = Vector3.zero;

        m_explodeFlips = 0;

        if(m_master.m_spriteOrderer)
            m_master.m_spriteOrderer.PositionOffset = 0;
		
		if ( m_master.AnimatorOnline && m_master.Unit && !m_master.Boss )
		{
			m_master.Animator.SetBool("Exploded", false);
		}

		m_myTransform.eulerAngles = new Vector3( 0, m_myTransform.eulerAngles.y, 0 );

		if ( m_masterSkeleton )
		{
			m_masterSkeleton.ResetShadow(m_master.m_direction);
		}

		if ( m_master.Unit )
		{

			if (m_master.Unit.Alive)
			{
                if (t_explodeDur > EXPLODE_TIME_TO_DAZE )
				{
					// daze our unit
					m_master.Unit.DazeUnit(EXPLODE_DAZE_DURATION);
				}
				else 
				{
					m_master.Unit.ChangeState(Unit.State.Searching);
				}
			}
			else
			{
				m_master.Unit.OnDeathAnimEnd();
			}
			
			GameObject dust = m_poolManager.Get("Effect_AoEAttackDust");
			if( dust )
			{
				Vector3 hitpos = m_masterSkeleton.m_shadow.position;
				hitpos.z = GameManager.EffectsZ;
				dust.transform.position = hitpos;
			}
		}
	}

	#endregion // Effect Methods

	#region Coroutines /////////////////////////////////////////////////////////
	
	/// <summary>
	/// Lerps the renderer from its current colour to _col over one second of Time.time, stepping
	/// once per fixed update, and ends exactly on _col; the StopAllCoroutines calls in several
	/// effect starts can cancel a fade midway.
	/// </summary>
	private IEnumerator FadeSR(Color _col, SpriteRenderer sr)
    {
		float startTime = Time.time;
		bool loop = true;
		Color oColor = sr.color;
		
		while (loop)
        {
			float t = Time.time - startTime;
			sr.color = Color.Lerp(oColor, _col, t);
			if (t >= 1.0f)
				loop = false;
			yield return new WaitForFixedUpdate();
		}
		
		sr.color = _col;
	}

	/// <summary>
	/// Jitters X by up to 0.05 each fixed update until expire, then restores the position captured
	/// at the start, so any movement made during the shake is undone.
	/// </summary>
	IEnumerator IceShake(float expire)
	{
		if (!m_shaking)
        {
            Vector3 pos = transform.position;
            m_shaking = true;
            bool looping = true;

            while (looping)
            {
                if (Time.time >= expire)
                {
                    looping = false;
                }
                else
                {
                    transform.position = new Vector3(pos.x + Random.Range(-0.05f, 0.05f), pos.y, pos.z);
                    yield return new WaitForFixedUpdate();
                }
            }

            transform.position = pos;
            m_shaking    = false;
		}
	}
	#endregion // Coroutines
}

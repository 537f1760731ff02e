/*
 * Drives a boss unit on top of Unit: each NewUpdate runs the knockback check, the spell cooldown,
 * the health bar refresh and class-specific behaviour, in that order. Knockbacks, spell casts and
 * the spiky beast's charge each happen in two steps. The update loop only sets an animator bool. A
 * later call (DoKnockback, StartSpellCast then CastSpell, or BossSpikyBeastCharge) does the work
 * and clears the state. The flags m_knockbackStarted, m_castingSpell and m_charging stop a second
 * trigger from starting while one is under way, and spell choices come from a static table indexed
 * by boss class.
 */
using UnityEngine;
using System.Collections.Generic;
using Briteto;

public class Boss : Unit
{
    public BossHealthBar m_healthBar;
    /// <summary>
    /// Minimum (x) and maximum (y) seconds between spell casts; each reset draws a fresh random
    /// value in this range.
    /// </summary>
    public Vector2 m_spellCooldownSpread = new Vector2(2f, 5f);

	/// <summary>
	/// Percent of health between knockbacks; with the default 25 the thresholds fall to 75, 50, 25
	/// and then 0.
	/// </summary>
	public float m_healthPercentageLostBetweenKnockbacks = 25f;

    /// <summary>
    /// Counts down only while UpdateSpellAttacks passes its checks; reaching zero requests a cast
    /// from the animator.
    /// </summary>
    private float m_spellCooldownTimer;
    /// <summary>
    /// Seconds until the spiky beast may charge again; set to m_spikyBeastChargeCooldownTime
    /// whenever a charge ends.
    /// </summary>
    private float m_chargeCooldownTimer;
    
    private Spell[] m_spellsAvailable;
    
    private bool m_charging;
    private bool m_castingSpell;
    /// <summary>
    /// True from the moment a threshold is crossed until DoKnockback runs, so one crossing triggers
    /// one knockback.
    /// </summary>
    private bool m_knockbackStarted;
    
    private DamageVolume m_chargeDamageVolume;
    public float m_spikyBeastChargeCooldownTime = 5f;
    
    /// <summary>
    /// Pooled spell object prepared by StartSpellCast and released by CastSpell or Kill, or sent
    /// straight back to the pool when no target is found.
    /// </summary>
    private GameObject m_spell;
    
    // When HP falls to or below a set value, Boss knocks back all opposing units
    
    private float m_knockbackHealthValue = 100f;

    protected override void Awake()
    {
        Boss = this;

        base.Awake();

        // Computed after base.Awake; with the default 25 the first knockback fires at 75% health.
        m_knockbackHealthValue = 100f - m_healthPercentageLostBetweenKnockbacks;
    }

    protected override void Start()
    {
        base.Start();
        
        if (m_skeleton != null)
        {
            CenterPivot = m_skeleton.m_pivot;
        } 
        
        if (m_healthBar != null)
        {
            m_healthBar.Initialise(Unit.CurrentHealth);
            // The bar is parented to a screen anchor rather than to the boss, which is why
            // OnDestroy destroys it separately.
            m_healthBar.transform.parent = m_gameManager.Anchor(tk2dBaseSprite.Anchor.LowerCenter);
            m_healthBar.transform.localPosition = new Vector3(0.0f, 0.75f, 0.0f);

            Vector3 position =  m_healthBar.transform.position;
            // Set one unit below GameManager.EffectsZ so the bar doesn't share the effects depth.
            position.z = GameManager.EffectsZ - 1f;
            m_healthBar.transform.position = position;

            m_healthBar.SetVisible(false);
        }

        // Spells for this boss class from the static table; see GetSpells.
        m_spellsAvailable = GetSpells(Unit.Class);
        m_spellCooldownTimer = Random.Range(m_spellCooldownSpread.x, m_spellCooldownSpread.y);

        UpdateUnitFlip(false);

        if (Class == UnitClass.BossSpikyBeast)
        {
            // The charge damage volume stays off until BossSpikyBeastCharge and takes this boss's
            // controller.
            m_chargeDamageVolume = m_skeleton.m_damageVolume;
            
            if (m_chargeDamageVolume == null)
            {
                TDebug.LogWarning("Could not find Damage Volume for charging.");
            } else
            {
                m_chargeDamageVolume.SetVolumeEnabled(false);
                m_chargeDamageVolume.m_controller = Controller;
            }
        }
    }

    public override void NewUpdate()
    {
        base.NewUpdate();
        UpdateKnockbackAttack();
        UpdateSpellAttacks();

        UpdateHealthBar();
        BossUpdate();

        // Sorting layers are refreshed only every sixth frame, not on every update.
        if( Time.frameCount % 6 == 0 )
        {
            UpdateLayers();
        }
    }

    private void OnDestroy()
    {
        if (m_healthBar != null)
        {
            Destroy(m_healthBar.gameObject);
        }
    }

    public override void Spawn()
    {
        base.Spawn();

        // The pooled boss fights again from full health, so its knockbacks start over.
        m_knockbackHealthValue = 100f - m_healthPercentageLostBetweenKnockbacks;
        m_knockbackStarted = false;

        EventBossSpawned eventBossSpawned = new EventBossSpawned(this);
        m_eventManager.AddEvent(eventBossSpawned.AsEvent);
    }

    protected override void Kill()
    {
        base.Kill();

        EventBossDied eventBossDied = new EventBossDied(Controller);
        m_eventManager.AddEvent(eventBossDied.AsEvent);

        // A spell still held when the boss dies is never cast, so it goes back to the pool.
        if (m_spell)
        {
            m_poolManager.Return(m_spell);
            m_spell = null;
        }
    }

    protected override void UpdateStateCharge()
    {
        Vector3 direction = Vector3.zero;
        
        // Distance is measured in x and y only; once it is within 0.05 the charge ends.
        var distance = Vector2.Distance(new Vector2(Position.x, Position.y), Destination);

        if (distance <= 0.05f)
        {
            AtChargeEnd();
        } else
        {
            direction = Destination - new Vector2(Position.x, Position.y);
            // Moves Speed * deltaTime along the normalized direction, so the step size doesn't
            // depend on the distance left.
            myTransform.Translate( direction.normalized * (m_stats.Speed * Time.deltaTime) );

            // Bear removes Charging pose early
            if (distance <= 2f && AnimatorOnline)
            {
                Animator.SetBool("Charge", false);
            }
        }
    }

    protected override void AtChargeEnd()
    {
        // Restores the state lock that BossSpikyBeastCharge cleared, before switching to Idle.
        m_canChangeState = true;
        m_charging = false;
        // Only a spiky beast whose model has a damage volume has one to turn off.
        if (m_chargeDamageVolume != null)
        {
            m_chargeDamageVolume.SetVolumeEnabled(false);
        }

        // The cooldown restarts only when a charge ends; BossSpikyBeastUpdate counts it down.
        m_chargeCooldownTimer = m_spikyBeastChargeCooldownTime;

        ChangeState(State.Idle);
    }

    public override bool CanCondition()
    {
        // No condition applies while the boss is charging or in the Charge state.
        return Alive && m_curState != State.Charge && !m_charging;
    }

    private void UpdateKnockbackAttack()
    {
		// A crossing starts the knockback once; the Attack02 animation's DoKnockback then lowers
		// the threshold and lets the next crossing start another.
		if (Unit.Alive && !m_knockbackStarted && Unit.CurrentHealthPercent * 100f <= m_knockbackHealthValue)
		{
            m_knockbackStarted = true;
            m_effectable.RemoveAllEffects();

            if (AnimatorOnline)
            {
                m_animator.SetBool("Attack02", true);
            }

            // The high shaman and the warlord use the troll battle cry; every other boss growls.
            var growlPath = Class == UnitClass.BossHighShaman || Class == UnitClass.BossWarlord ? "Dialog/Battle/Troll/BattleCry" : "Dialog/Battle/Boss/Growl";
            var eventAudio = new EventAudio(growlPath, transform);
            m_eventManager.AddEvent(eventAudio.AsEvent);
		}
    }

    private void UpdateSpellAttacks()
    {
        // The cooldown pauses without resetting outside war, while disabled, while idle or
        // charging, and while a Cast request is already pending.
        if (!m_armyManager.InWar || m_effectable.Disabled || m_curState == State.Idle || m_curState == State.Charge || AnimatorOnline && Animator.GetBool("Cast"))
        {
            return;
        }

        m_spellCooldownTimer -= Time.deltaTime;
        if (m_spellCooldownTimer <= 0)
        {
            if (AnimatorOnline)
            {
                // StartSpellCast goes ahead only while this bool is set; CastSpell clears it.
                Animator.SetBool("Cast", true);
            }
            m_spellCooldownTimer = Random.Range(m_spellCooldownSpread.x, m_spellCooldownSpread.y);
        }
    }

    private void UpdateHealthBar()
    {
        if (m_healthBar != null)
        {
            m_healthBar.SetNewValue(Unit.CurrentHealth);
        }
    }

    private void BossUpdate()
    {
        // BossUpdate does nothing while Idle, so a spiky beast in Idle stops counting its charge
        // cooldown until its state changes.
        if (m_curState == State.Idle)
        {
            return;
        }

        switch (Class)
        {
            case UnitClass.BossSpikyBeast:
                BossSpikyBeastUpdate();
                break;
        }
    }

    public void DoKnockback(float knockbackPotency)
    {
        // Opposing side: a player-controlled boss hits m_enemyArmy, otherwise m_army.
        var enemies = Controller == UnitControl.Player ? m_armyManager.m_enemyArmy : m_armyManager.m_army;

		Effect knockbackEffect = new Effect();
		knockbackEffect.effect = eEffect.Knockback;
		// One effect with a 20x20 area and zero duration goes to every enemy, applied from the
		// boss's position.
		knockbackEffect.m_dimentions = new Vector2(20f, 20f);
		knockbackEffect.m_duration = 0f;
		knockbackEffect.m_potency = knockbackPotency;

        foreach (var enemy in enemies)
        {
            enemy.Effectable.ApplyEffect(knockbackEffect, transform.position);
        }

		// Lowers the next threshold, e.g. with 25 a threshold of 75 becomes 50; clamped so it
		// never drops below 0.
		m_knockbackHealthValue = Mathf.Max(m_knockbackHealthValue - m_healthPercentageLostBetweenKnockbacks, 0);
		m_knockbackStarted = false;

        var knockbackDust = m_poolManager.Get("Effect_BossKnockbackDust");
        // Dust appears at the feet pivot's local offset from the boss, on the effects layer.
        var dustPosition = transform.position + m_pivotFeet.localPosition;
        dustPosition.z = GameManager.EffectsZ;
        knockbackDust.transform.position = dustPosition;

        if (AnimatorOnline)
        {
            Animator.SetBool("Attack02", false);
        }
    }

    public override void CastSpell()
    {
        // With no prepared spell this still resets the cooldown and clears both Cast flags, which
        // ends the cast cycle.
        if (m_spell)
        {
            Skill skill = m_spell.GetComponent<Skill>();
            skill.UpdateCastPositioning(m_spell.transform.position);
            skill.ApplyWisdomToSpellEffects(Stats.Wisdom);
            skill.Cast(Controller);

            m_spell = null;
        }

        m_spellCooldownTimer = Random.Range(m_spellCooldownSpread.x, m_spellCooldownSpread.y);

        if (AnimatorOnline)
        {
            Animator.SetBool("Cast", false);
        }

        m_castingSpell = false;
    }


    public void StartSpellCast()
    {
        // Runs at most once per Cast request: it needs the Cast bool set and no cast under way,
        // and m_castingSpell is cleared only in CastSpell.
        if (m_castingSpell || !AnimatorOnline || !Animator.GetBool("Cast"))
        {
            return;
        }

        m_castingSpell = true;

        StartCoroutine(SkillManager.Instance.FadeScreenObjectsInFront(new GameObject[] { m_entity }, new RenderLayerOrderer[] { m_spriteOrderer }, 0.1f, 0.3f, 0.5f));

        GameObject spellCastingIcon = m_poolManager.Get("Effect_Casting_Icon");

        if (spellCastingIcon)
        {
            // The casting icon is parented to the skeleton's spell cast pivot, so it follows that
            // pivot.
            spellCastingIcon.transform.parent = m_skeleton.m_spellCastIconPivot;
            Vector3 position = m_skeleton.m_spellCastIconPivot.position;
            position.z = GameManager.EffectsZ;
            spellCastingIcon.transform.position = position;
        }

        // Integer Random.Range excludes the upper bound, so the index runs from 0 to Length-1; a
        // boss with no table row has only Spell.None.
        int spellIndex = Random.Range(0, m_spellsAvailable.Length);

        m_spell = m_poolManager.Get(m_spellsAvailable[spellIndex].AsPoolName());

        bool spellCanBeCast = true;

        if (m_spell)
        {
            Vector3 castPosition = Vector3.zero;

            // Get the target position, OR, when there is no target unit, get a random unit on the field
            
            // If target is dead, find another unit to cast at
            if (Target == null || !Target.Alive)
            {
                // Picks from the opposing army, as DoKnockback does.
                Unit[] units = Controller == UnitControl.Player ? m_armyManager.m_enemyArmy.ToArray() : m_armyManager.m_army.ToArray();
                int numUnits = units.Length;
                GameObject targetObject = null;

                if (numUnits > 0)
                {
                    // Keep looking for a valid target until one is found, or one is not found after 5 attempts
                    Unit unit = null;
                    int attemptCount = 0;
                    // Picks at random with replacement, at most five times, so a living unit that
                    // isn't disabled can still be missed; the spell is then returned and not cast.
                    do
                    {
                        unit = units[Random.Range(0, numUnits)];
                        if(unit.Alive && !unit.Effectable.Disabled)
                        {
                            targetObject = unit.gameObject;
                        }
                        attemptCount++;
                    }
                    while (targetObject == null && attemptCount < 5);
                }

                if (targetObject == null)
                {
                    spellCanBeCast = false;
                }
                else
                {
                    castPosition = targetObject.transform.position;
                }
            } else
            {
                castPosition = Target.transform.position;
            }

            if (spellCanBeCast)
            {
                if (m_spellsAvailable[spellIndex] == Spell.Snowball)
                {
                    // Offset to the right a bit
                    m_spell.transform.position = castPosition + new Vector3(2.0f, 0.0f, 0.0f);
                } else
                {
                    m_spell.transform.position = castPosition;
                }

                m_spell.SetActive(true);

                Skill skill = m_spell.GetComponent<Skill>();
                // The prepared skill is marked AI-controlled and its AOE marker hidden; CastSpell
                // later casts it for this boss's Controller.
                skill.m_controller = UnitControl.AI;

                if (skill.m_AOESprite)
                {
                    skill.m_AOESprite.gameObject.SetActive(false);
                }
            } else
            {
                m_poolManager.Return(m_spell);
                m_spell = null;
            }
        }
    }

    public void BossHighShamanAttack()
    {
        // Pick a target and turn on the Lightning Strike AOE
        if (!Target)
        {
            return;
        }

        // Unlike the cast cycle, this lightning is placed on Target and cast at once, with no Cast
        // animator step.
        GameObject spell = m_poolManager.Get("Spell_HighShamanLightning");

        if (spell)
        {
            Vector3 spellPosition = Target.transform.position;
            spell.transform.position = spellPosition;

            spell.SetActive(true);

            Skill skill = spell.GetComponent<Skill>();
            skill.Cast(Controller);
        } else
        {
            TDebug.LogWarning("Unable to get Spell_HighShamanLightning for HighShamanAttack()");
        }


    }

    private void BossSpikyBeastUpdate()
    {
        if (!m_charging && m_armyManager.InWar)
        {
            // While the boss is disabled the cooldown is held at 1 second or more, e.g. 0.3 left
            // when stunned becomes 1, so a charge can't start the moment it recovers.
            if(this.Effectable.Disabled)
			{
				m_chargeCooldownTimer = Mathf.Max(m_chargeCooldownTimer, 1);
            }
            else
			{
                m_chargeCooldownTimer -= Time.deltaTime;
            }

            if (m_chargeCooldownTimer <= 0 && !this.Effectable.Disabled)
            {
                // A charge starts by dropping the target and destination, clearing effects and
                // setting the Charge animator bool; the movement itself begins in
                // BossSpikyBeastCharge.
                ChangeState(State.Idle);

                Target = null;
                Destination = Vector2.zero;

                m_effectable.RemoveAllEffects();

                if (AnimatorOnline)
                {
                    Animator.SetBool("Charge", true);
                }
            }
        }
    }
    
    // Anim Event Call
    public void BossSpikyBeastCharge()
    {
        int anchorNum = 0;
        
        // On the player's left side of the screen
        if (Position.x > 0)
        {
            int[] anchors = {
                            1,
                            3,
                            5
                        };

            // Random.Range(0, 3) yields 0, 1 or 2, so each of the three anchors can be picked.
            anchorNum = anchors[Random.Range(0, 3)];
        }
        
        // On the player's right side of the screen
        else {
            int[] anchors = {
                            2,
                            4,
                            6
                        };

            anchorNum = anchors[Random.Range(0, 3)];
        }

        // Turns the screen anchor point to world position
        Vector3 screenAnchorTarget = Vector3.zero;
        Camera cam = Camera.main;
        
        // Anchors 1-2, 3-4 and 5-6 sit at 70%, 45% and 20% of screen height, projected to the
        // world at the camera's near clip plane.
        switch (anchorNum)
        {
            case 1:
            {
                screenAnchorTarget = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.12f, Screen.height * 0.7f, cam.nearClipPlane));
                break;
            }
                
            case 2:
            {
                screenAnchorTarget = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.88f, Screen.height * 0.7f, cam.nearClipPlane));
                break;
            }
                
            case 3:
            {
                screenAnchorTarget = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.12f, Screen.height * 0.45f, cam.nearClipPlane));
                break;
            }
                
            case 4:
            {
                screenAnchorTarget = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.88f, Screen.height * 0.45f, cam.nearClipPlane));
                break;
            }
                
            case 5:
            {
                screenAnchorTarget = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.12f, Screen.height * 0.2f, cam.nearClipPlane));
                break;
            }
                
            case 6:
            {
                screenAnchorTarget = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.88f, Screen.height * 0.2f, cam.nearClipPlane));
                break;
            }
                
            default:
            {
                // anchorNum is always 1 to 6 here, so the zero vector is never used.
                TDebug.LogWarning("Wrong anchor number");
                break;
            }
        }

        Target = null;
        // With Target cleared, Destination is the charge goal that UpdateStateCharge moves toward.
        Destination = screenAnchorTarget;
        
        m_charging = true;
        if (m_chargeDamageVolume != null)
        {
            m_chargeDamageVolume.SetVolumeEnabled(true);
        }

        ChangeState(State.Charge);
        // Set after ChangeState so the Charge state holds until AtChargeEnd restores the lock.
        m_canChangeState = false;
    }

    /// <summary>
    /// Number of columns in each row of m_bossSpells.
    /// </summary>
    private static int m_numSpellsPerBoss = 3;
    private static Spell[,] m_bossSpells =
    {
        {Spell.Whirlwind, Spell.Meteor, Spell.FireRain},
        {Spell.Gravity, Spell.BlackHole, Spell.SummonSkeletons},
        {Spell.Fire, Spell.Fire, Spell.Fire},
        {Spell.ChainLightning, Spell.Lightning, Spell.Lightning},
        {Spell.GaleForceWinds, Spell.Freeze, Spell.Snowball}
    };

    public static Spell[] GetSpells(UnitClass bossClass)
    {
        List<Spell> spells = new List<Spell>();
        // The row index is the class's offset from BossHammerHead: BossHammerHead maps to row 0
        // (Whirlwind, Meteor, FireRain), and a class before it gets only Spell.None.
        int realClass = ((int)bossClass - (int)UnitClass.BossHammerHead);

        if (realClass >= 0)
        {
            for (int i = 0; i < m_numSpellsPerBoss; ++i)
            {
                spells.Add(m_bossSpells[realClass, i]);
            }
        }
        else
        {
            spells.Add(Spell.None);
        }

        return spells.ToArray();
    }
}

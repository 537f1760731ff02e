// Magical hero unit which can cast spells and has the ability to stay alive when health reaches 0.

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Briteto;

public class Hero : Unit
{
	#region Variables
	
	#region – Inspector –
	
	#endregion
	
	#region – Serializable –

	public GemSkill m_gemSkill = new GemSkill();
	public CombatSkill m_combatSkill = new CombatSkill();

	#endregion
	
	#region – Public –

	/// <summary>
	/// Buff multiplies stats by one plus this value; with 2, an attack of 10 becomes 10 + 20 = 30.
	/// </summary>
	private float m_heroBuff = 2.0f;
	private float m_enemyHeroCastTimer = 0.0f;
	
	#endregion
	
	#region – Protected –

	/// <summary>
	/// Filled by QueueHeroSpell and drained either by CastSpell or by Kill.
	/// </summary>
	private Queue<Skill> m_spellQueue = new Queue<Skill>();

	private float m_healthBarHeightOffset = 0.0f;

	/// <summary>
	/// Lets LateUpdate reposition the health bar for one more frame after the last effect ends, so
	/// it settles at its final spot.
	/// </summary>
	private bool m_lastFrameEffected = false;
	
	#endregion

	public bool m_combatSkillUsed = false;

	public tk2dUIItem m_button = null;

	public tk2dTextMesh m_hText = null;
	
	public ValueBar m_healthBar = null;

	#endregion
	
	#region Methods
	
	#region – Public –
	
	protected override void Awake()
	{
		// Hero is set before base.Awake, so Entity.Awake and IsHero already see this object as a
		// hero.
		Hero = this;
		
		base.Awake();
	}
	
	// Use this for initialization
	protected override void Start()
	{
		base.Start();
		
		if (m_skeleton != null)
		{
			// The skeleton's pivot replaces the CenterPivot that Entity.Awake set to m_entity.
			CenterPivot = m_skeleton.m_pivot;
		}

		m_gemSkill.Scramble();
		m_combatSkill.Scramble();

		// initialise health bar

		m_healthBarHeightOffset = m_healthBar.gameObject.transform.localPosition.y;
	}
	
	// Update is called once per frame
	public override void NewUpdate()
	{
		base.NewUpdate();
		// AI heroes with a target run the casting timer. All other heroes, including AI heroes
		// without a target, may pick up corpses when the settings allow it.
		if ((Controller == UnitControl.AI) && m_target)
		{
			UpdateEnemyHeroCastingAI();
		}
		else
		{
			if (m_settings.m_heroPickup)
			{
				UpdatePickup();
			}
		}
	}

	private void LateUpdate()
	{
		if (Effectable.Any || m_lastFrameEffected)
		{
			// Keeps the bar above the hero at the offset measured on spawn, with rotation reset so
			// a flipped hero does not flip it.
			Vector3 aboveMe = myTransform.position;
			aboveMe.y += m_healthBarHeightOffset;
			m_healthBar.gameObject.transform.position = aboveMe;
			m_healthBar.gameObject.transform.rotation = Quaternion.identity;

			m_lastFrameEffected = Effectable.Any;
		}
		else
		{
			m_lastFrameEffected = false;
		}
	}

	void OnEnable()
	{
		ChangeState(State.Idle);
		m_combatSkillUsed = false;
	}
	
	public override void Spawn()
	{
		base.Spawn();

		// hero spawn event
		EventHeroSpawned battleEvent = new EventHeroSpawned(this);
		m_eventManager.AddEvent(battleEvent.AsEvent);

		if (Controller == UnitControl.AI)
		{
			// The first AI cast waits a random 5 to 10 seconds after spawning.
			m_enemyHeroCastTimer = UnityEngine.Random.Range(5.0f, 10.0f);
		}

		// handle health bar behaviour

		// place the health bar above the spell icon pivot
		m_healthBar.transform.position = m_skeleton.m_spellCastIconPivot.transform.position;

		// adjust the bar style based on if we're friendly or enemy type unit
		m_healthBar.m_barValue.GetComponent<tk2dBaseSprite>().SetSprite(Controller == UnitControl.Player ? "Bar_ProgressionUnit" : "Bar_Boss");

		// initialise the bar
		m_healthBar.Initialise(m_stats.m_healthM);

		// heigt offset autoadjust
		m_healthBarHeightOffset = m_healthBar.gameObject.transform.localPosition.y;

		// guarantee this is on top
		Vector3 pos = m_healthBar.gameObject.transform.position;
		// One unit below the effects depth, so the bar sits in front of effects.
		pos.z = GameManager.EffectsZ - 1;
		m_healthBar.gameObject.transform.position = pos;
	}

	protected override void HeroSetup()
	{
          
	}

	protected override void Kill()
	{
		base.Kill();

		// hero death event
		EventHeroDied battleEvent = new EventHeroDied(Class, Controller, m_damageHistory[m_damageHistory.Count - 1]);
		// The death event reports the most recent entry in the damage history as the killing blow.
		m_eventManager.AddEvent(battleEvent.AsEvent);

		// hide any queued skills
		while (m_spellQueue.Count > 0)
		{
			Skill skill = m_spellQueue.Dequeue();
			Spell spell = skill.m_spell;

			// return if no other hero has this skill
			bool noOtherHeroHasSkill = true;
			// A queued skill goes back to the pool only if no other living player hero of a
			// different class has the same spell in its loadout.
			Hero[] playerHeroes = ArmyManager.Instance.m_playerHeroes.ToArray();
			for (int i = 0, l = playerHeroes.Length; i < l && noOtherHeroHasSkill; i++)
			{
				if (playerHeroes[i].Class == Class || !playerHeroes[i].Alive)
					continue;

				Spell[] otherHeroSpells = m_user.GetSpellLoadout(playerHeroes[i].Class);
				for (int j = 0, q = otherHeroSpells.Length; j < q && noOtherHeroHasSkill; j++)
				{
					if (otherHeroSpells[j] == spell)
					{
						noOtherHeroHasSkill = false;
					}
				}
			}

			if (noOtherHeroHasSkill)
			{
				m_poolManager.Return(skill.gameObject);
			}
		}
	}

	public override void Damage(Damage in_d)
	{
		base.Damage(in_d);
		m_healthBar.SetNewValue(CurrentHealth);
	}

	public void Buff()
	{
		// Power
		m_stats.m_attack += m_stats.m_attack * m_heroBuff;
		m_stats.m_healthM += m_stats.m_healthM * m_heroBuff;
		// Current health is refilled to the new maximum, so a buffed hero starts at full health.
		m_stats.m_health = m_stats.m_healthM;

		// Speed
		m_stats.m_attackSpeed.SetValue(0.15f);
		m_stats.m_moveSpeed.SetValue(0.55f);
	}

	public static Spell GetEnemyHeroSpellForClass(UnitClass heroClass, int spellIndex = 0)
	{
		Spell selectedSpell = Spell.None;

		switch (heroClass)
		{
		case UnitClass.Swordman:
			// The listed classes have one spell each, so any index above 0 gives Spell.None. Other
			// classes use the Boss spell list at that index.
			selectedSpell = (spellIndex > 0) ? Spell.None : Spell.Ritual;
			break;
		case UnitClass.Archer:
			selectedSpell = (spellIndex > 0) ? Spell.None : Spell.ArrowRain;
			break;
		case UnitClass.Infantry:
			selectedSpell = (spellIndex > 0) ? Spell.None : Spell.RockSlide;
			break;
		case UnitClass.Heavy:
			selectedSpell = (spellIndex > 0) ? Spell.None : Spell.Absorb;
			break;
		case UnitClass.Lancer:
			selectedSpell = (spellIndex > 0) ? Spell.None : Spell.FireBomb;
			break;
		case UnitClass.Thrower:
			selectedSpell = (spellIndex > 0) ? Spell.None : Spell.Meteor;
			break;
		default:
			selectedSpell = Boss.GetSpells(heroClass)[spellIndex];
			break;
		}
		return selectedSpell;
	}
	
	#endregion
	
	#region – Protected –
	
	#endregion
	
	#region – Private –

	private void UpdatePickup()
	{
		if (!Alive)
			return;

		foreach(Corpse corpse in m_armyManager.m_corpses)
		{
			ICollectible collectible = corpse as ICollectible;

			if (collectible != null)
			{
				// check distance
				float dist = Vector2.Distance(m_pivotFeet.position, corpse.transform.position);

				// A corpse is collected when it lies within 0.5 world units of the hero's feet.
				if (dist <= 0.5f)
				{
					collectible.Collect();
				}
			}
		}
	}

	private void UpdateEnemyHeroCastingAI()
	{
		// The timer fires once when it crosses zero. After that it stays at or below zero until
		// CastSpell sets it again.
		if (m_enemyHeroCastTimer > 0.0f)
		{
			m_enemyHeroCastTimer -= Time.deltaTime;

			if (m_enemyHeroCastTimer <= 0.0f)
			{
				GameObject skillObject = m_poolManager.Get(GetEnemyHeroSpellForClass(m_stats.m_class).AsPoolName());

				if (skillObject)
				{
					Vector3 targetPos = m_target.transform.position;

					if (GetEnemyHeroSpellForClass(m_stats.m_class) == Spell.Snowball)
					{
						// Snowball is placed 2 units to the right of the target instead of on it.
						skillObject.transform.position = targetPos + new Vector3(2.0f, 0.0f, 0.0f);
					}
					else
					{
						skillObject.transform.position = targetPos;
					}
					skillObject.SetActive(true);

					Skill skill = skillObject.GetComponent<Skill>();
					skill.m_controller = UnitControl.AI;
					skill.UpdateCastPositioning(skillObject.transform.position);
					QueueHeroSpell(skillObject);

					if (skill.m_AOESprite)
					{
						skill.m_AOESprite.gameObject.SetActive(false);
					}

					GameObject[] thisObject = new GameObject[] { m_entity };
					// Starts a timed fade of on-screen objects, passing this hero's entity and
					// sprite orderer.
					StartCoroutine(SkillManager.Instance.FadeScreenObjectsInFront(thisObject, new RenderLayerOrderer[] { m_spriteOrderer }, 0.1f, 0.3f, 0.5f));
				}
			}
		}
	}

	public void QueueHeroSpell(GameObject spellObject)
	{
		if ((spellObject == null) || (spellObject.GetComponent<Skill>() == null))
			return;
		
		// When an animator is found, a Zap effect is removed, the Cast animation flag is set, and
		// a casting icon is attached at the cast pivot. The skill is queued whether or not an
		// animator exists.
		if (AnimatorOnline)
		{
			if (m_effectable.Zapped)
			{
				m_effectable.RemoveEffect(eEffect.Zap);
			}
			
			m_animator.SetBool("Cast", true);
			
			GameObject castIcon = m_poolManager.Get("Effect_Casting_Icon");
			if (castIcon)
			{
				castIcon.transform.parent = m_skeleton.m_spellCastIconPivot;

				Vector3 pos = m_skeleton.m_spellCastIconPivot.position;
				pos.z = GameManager.EffectsZ;
				castIcon.transform.position = pos;
			}
		}
		
		m_spellQueue.Enqueue(spellObject.GetComponent<Skill>());
	}

	public override void CastSpell()
	{
		Skill skill = null;

		// Every queued skill is cast in order, not just the first one.
		while (m_spellQueue.Count > 0)
		{
			skill = m_spellQueue.Dequeue();

			if (Controller == UnitControl.AI)
			{
				skill.ApplyWisdomToSpellEffects(Stats.Wisdom);
				// For AI heroes, the next cast waits 2 to 6 seconds plus this skill's cooldown.
				m_enemyHeroCastTimer = Random.Range(2.0f, 6.0f) + skill.m_cooldownTime;
			}

			// calls Cast()
			skill.Cast(Controller);

			EventSpellCast battleEvent = new EventSpellCast(skill.m_spell, skill.m_controller, skill.m_cooldownTime);
			m_eventManager.AddEvent(battleEvent.AsEvent);

			skill = null;
		}
		if (AnimatorOnline)
		{
			// The Cast flag is cleared only after the queue is empty.
			m_animator.SetBool("Cast", false);
		}
	}
	
	#endregion
	
	#endregion
}

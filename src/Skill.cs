using UnityEngine;
using System.Collections.Generic;
using Briteto;

/// <summary>
/// Base of every spell prefab (the Skill*.cs classes). A pooled spell is taken from the pool,
/// placed, and cast by a hero or a boss:
/// Targetting (follows the pointer for the player, or casts itself when m_autoCast) -> Cast ->
/// Star (the intro star plays until it deactivates itself) -> Casted (the animation shows, the
/// effects apply, and after m_duration the spell finishes) -> back to the pool, or it stays on
/// the ground when m_persists.
/// The subclasses override the hooks below; some replace SkillUpdate entirely.
/// </summary>
public class Skill : MonoBehaviour
{
	public enum State
	{
		Ready,
		Targetting,
		Star,
		Casted
	}

	public enum eShape
	{
		Circle,
		Square
	}

	// Depth of a skill left on the ground, and of the debris it drops: behind the units.
	public const float Z_POS_PERSIST = 1.0f;
	public const float Z_POS_DEBRIS = 1.1f;

	// Depth of a skill while it is placed and cast, in front of the units.
	protected const float Z_POS_CAST = -9.0f;

	public Spell m_spell = Spell.None;
	public UnitControl m_controller = UnitControl.Player;

	public Effect[] m_effect = new Effect[0];

	public eShape m_shape = eShape.Circle;
	// Circle: x and y radii. Square: width and height.
	public Vector2 m_dimentions = Vector2.one;
	// Half of the dimensions, used to keep the skill inside the play area.
	public Vector2 m_extents = Vector2.one * 0.5f;

	public bool m_autoCast = false;
	public bool m_lockPos = false;
	public bool m_autoApply = true;
	public bool m_persists = false;
	public bool m_persisting = false;
	public bool m_layering = false;

	public float m_duration = 1.0f;
	public float m_timer = 0.0f;
	public float m_cooldownTime = 5.0f;

	// Child objects: the spell's own animation and the intro star.
	public GameObject m_animation;
	public GameObject m_star;
	// The area marker shown while the skill is placed.
	public Renderer m_AOESprite;

	// Pool name of the debris left when the skill lands, and the audio event played on cast.
	public string m_debris = string.Empty;
	public string m_onCastSoundEventName = string.Empty;

	public State m_curState = State.Targetting;

	protected Transform m_transform;
	protected Settings m_settings;
	protected PoolManager m_poolManager;
	protected ArmyManager m_armyManager;
	protected UnitManager m_unitManager;
	protected EventManager m_eventManager;

	// The potencies as set on the prefab, so wisdom is applied to them afresh on every cast.
	private float[] c_potency;
	private bool m_started = false;
	private bool m_finished = false;

	#region Unity

	void Awake()
	{
		m_transform = transform;
		m_extents = m_dimentions / 2.0f;

		c_potency = new float[m_effect.Length];
		for (int i = 0; i < m_effect.Length; i++)
			c_potency[i] = m_effect[i].m_potency;

		CacheManagers();
		SkillAwake();
	}

	void OnEnable()
	{
		m_started = false;
	}

	void Update()
	{
		StartIfNeeded();
		SkillUpdate();
	}

	#endregion

	#region Hooks

	protected virtual void SkillAwake()
	{
	}

	/// <summary>
	/// Runs once each time the skill is taken into use, on its first cast or update, so it sees
	/// the controller its caster has set.
	/// </summary>
	public virtual void SkillStart()
	{
		m_extents = m_dimentions / 2.0f;

		// The area marker is left as the caster set it (bosses and AI heroes hide it).
		if (m_animation)
			m_animation.SetActive(false);
		if (m_star)
			m_star.SetActive(false);
	}

	public virtual void SkillUpdate()
	{
		switch (m_curState)
		{
			case State.Targetting:
				if (m_autoCast)
				{
					Cast(m_controller);
				}
				else if (!m_lockPos && m_controller == UnitControl.Player)
				{
					Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					UpdateCastPositioning(mousePos);
				}
				break;

			case State.Star:
				// The star intro ends when the star has turned itself off.
				if (m_star == null || m_star.activeSelf == false)
				{
					m_curState = State.Casted;

					if (m_spell != Spell.None)
						Time.timeScale = SkillManager.Instance.TimeScale;

					UpdateLayer();

					if (m_AOESprite)
						m_AOESprite.gameObject.SetActive(false);

					if (m_animation)
						m_animation.SetActive(true);

					m_timer = Time.time + m_duration;

					PostCastAnimation();
				}
				break;

			case State.Casted:
				if (m_finished)
					break;

				UpdateLayer();
				UpdateSkillEffectsOverTime();

				if (Time.time >= m_timer)
				{
					m_finished = true;
					PreSkillFinish();

					if (m_star)
						m_star.GetComponent<Animator>().speed = 1.0f;

					if (m_persists)
					{
						if (m_animation)
							m_animation.SetActive(false);

						m_persisting = true;
						Vector3 pos = m_transform.position;
						m_transform.position = new Vector3(pos.x, pos.y, Z_POS_PERSIST);
					}
					else if (GetComponent<PoolObject>())
					{
						m_poolManager.Return(gameObject);
					}
				}
				break;
		}
	}

	/// <summary>
	/// Starts the cast for the given side: the star intro plays first, when there is one.
	/// </summary>
	public virtual void Cast(UnitControl skillControl = UnitControl.Player)
	{
		StartIfNeeded();

		m_controller = skillControl;
		m_curState = State.Star;

		if (m_star)
			m_star.SetActive(true);
	}

	/// <summary>
	/// Places the skill at the point, keeping its top below the skill line.
	/// </summary>
	public virtual void UpdateCastPositioning(Vector3 newPos)
	{
		if (newPos.y + m_extents.y >= m_settings.m_ySkill)
			newPos = new Vector3(newPos.x, m_settings.m_ySkill - m_extents.y, newPos.z);

		m_transform.position = new Vector3(newPos.x, newPos.y, Z_POS_CAST);
	}

	/// <summary>
	/// Lays every effect on the target; only once the skill is cast.
	/// </summary>
	public virtual void ApplySkillToUnit(Entity target)
	{
		if (m_curState != State.Casted)
			return;

		for (int i = 0; i < m_effect.Length; ++i)
			target.Effectable.ApplyEffect(m_effect[i], m_transform.position);
	}

	/// <summary>
	/// Applies the skill to every unit in its area: the caster's opposing army, or both armies
	/// with friendly fire.
	/// </summary>
	protected virtual void ApplySkillToUnits()
	{
		List<Unit> targets = new List<Unit>();

		if (m_settings.m_friendlyFire)
		{
			targets.AddRange(m_armyManager.m_army);
			targets.AddRange(m_armyManager.m_enemyArmy);
		}
		else
		{
			targets.AddRange(m_controller == UnitControl.Player ? m_armyManager.m_enemyArmy : m_armyManager.m_army);
		}

		for (int i = 0; i < targets.Count; ++i)
		{
			if (InSkill(targets[i]))
				ApplySkillToUnit(targets[i]);
		}
	}

	/// <summary>
	/// Called every frame while the skill is cast, for skills that keep acting over their duration.
	/// </summary>
	protected virtual void UpdateSkillEffectsOverTime()
	{
	}

	/// <summary>
	/// Runs when the star intro is over: an auto-applied skill hits everything in its area, drops
	/// its debris and plays its cast sound.
	/// </summary>
	public virtual void PostCastAnimation()
	{
		if (!m_autoApply)
			return;

		ApplySkillToUnits();

		if (m_debris != string.Empty)
		{
			GameObject debris = m_poolManager.Get(m_debris);
			if (debris)
			{
				debris.SetActive(true);
				debris.transform.position = new Vector3(m_transform.position.x, m_transform.position.y + .2f, Z_POS_DEBRIS);
			}
		}

		if (m_onCastSoundEventName != string.Empty)
		{
			EventAudio e = new EventAudio(m_onCastSoundEventName, m_transform);
			EventManager.Instance.AddEvent(e.AsEvent);
		}
	}

	/// <summary>
	/// Called once when the duration is over, before the skill leaves.
	/// </summary>
	public virtual void PreSkillFinish()
	{
	}

	/// <summary>
	/// Called by the pool when the skill comes back: it is ready to be placed again. The
	/// controller is kept, so subclasses can undo what they did for it.
	/// </summary>
	public virtual void Reset()
	{
		m_curState = State.Targetting;
		m_timer = 0.0f;
		m_persisting = false;
		m_finished = false;
		m_started = false;

		for (int i = 0; i < m_effect.Length && i < c_potency.Length; i++)
			m_effect[i].m_potency = c_potency[i];

		if (m_animation)
			m_animation.SetActive(false);
		if (m_star)
			m_star.SetActive(false);
		if (m_AOESprite)
			m_AOESprite.gameObject.SetActive(true);
	}

	/// <summary>
	/// Sorts a layering skill in depth by its height on the field.
	/// </summary>
	public virtual void UpdateLayer()
	{
		if (!m_layering)
			return;

		Vector3 pos = m_transform.position;
		m_transform.position = new Vector3(pos.x, pos.y, m_settings.SortLayer(pos));
	}

	public virtual bool InSkill(Vector3 pos)
	{
		Vector3 center = m_transform.position;

		switch (m_shape)
		{
			case eShape.Circle:
				return InZone(pos, center, m_dimentions);
			case eShape.Square:
				float halfW = m_dimentions.x / 2.0f;
				float halfH = m_dimentions.y / 2.0f;
				return !(pos.x < (center.x - halfW) || pos.x > (center.x + halfW) || pos.y < (center.y - halfH) || pos.y > (center.y + halfH));
		}

		return false;
	}

	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;

		switch (m_shape)
		{
			case eShape.Circle:
				Helper.DrawCircle(transform.position, m_dimentions.x, m_dimentions.y, Color.red);
				break;
			case eShape.Square:
				Gizmos.DrawWireCube(transform.position, new Vector3(m_dimentions.x, m_dimentions.y, 0.0f));
				break;
		}

		if (m_effect == null)
			return;

		for (int i = 0; i < m_effect.Length; ++i)
			Helper.DrawCircle(transform.position, m_effect[i].m_dimentions.x, m_effect[i].m_dimentions.y, EffectColour(m_effect[i].effect));
	}

	#endregion

	#region Helpers

	public bool InSkill(Unit unit)
	{
		return InSkill(unit.transform.position);
	}

	/// <summary>
	/// Gizmo colour of an effect's area.
	/// </summary>
	public Color EffectColour(eEffect in_effect)
	{
		switch (in_effect)
		{
			case eEffect.Damage: return Color.red;
			case eEffect.Burn: return new Color(1.0f, 0.5f, 0.0f, 1.0f);
			case eEffect.Freeze: return Color.cyan;
			case eEffect.Zap: return Color.yellow;
			case eEffect.Stun: return Color.grey;
			case eEffect.Fear: return Color.magenta;
			case eEffect.Suck: return Color.blue;
			case eEffect.Gravity: return Color.black;
			case eEffect.Rage: return new Color(0.56f, 0.36f, 0.8f, 1.0f);
			default: return Color.white;
		}
	}

	/// <summary>
	/// The caster's wisdom (a percentage) strengthens the effects: 20 wisdom gives +20% potency.
	/// </summary>
	public void ApplyWisdomToSpellEffects(float wisdom)
	{
		for (int i = 0; i < m_effect.Length && i < c_potency.Length; i++)
			m_effect[i].m_potency = c_potency[i] * (1.0f + wisdom * 0.01f);
	}

	/// <summary>
	/// True when pos lies inside the ellipse around center with the x and y radii of dims.
	/// </summary>
	public static bool InZone(Vector3 pos, Vector3 center, Vector3 dims)
	{
		if (dims.x <= 0.0f || dims.y <= 0.0f)
			return false;

		float x = (pos.x - center.x) / dims.x;
		float y = (pos.y - center.y) / dims.y;
		return (x * x + y * y) <= 1.0f;
	}

	private void CacheManagers()
	{
		m_settings = Settings.Instance;
		m_poolManager = PoolManager.Instance;
		m_armyManager = ArmyManager.Instance;
		m_unitManager = UnitManager.Instance;
		m_eventManager = EventManager.Instance;
	}

	private void StartIfNeeded()
	{
		if (m_started)
			return;

		m_started = true;
		m_finished = false;
		if (m_settings == null)
			CacheManagers();

		// A skill inside another skill (the whirlwind of its parent) acts for the same side.
		Skill parentSkill = m_transform.parent != null ? m_transform.parent.gameObject.GetComponentInParent<Skill>() : null;
		if (parentSkill != null)
			m_controller = parentSkill.m_controller;

		SkillStart();
	}

	#endregion
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Briteto;

/// <summary>
/// Screen-wide spell presentation: darkens the battle screen behind a spell cast (or a gold rush)
/// and keeps the casters drawn in front of the dark, and holds the time scale the game runs at,
/// which spells restore once their intro is over.
/// In the war it offers the player the spells equipped by the living player heroes, one a button:
/// a tap takes the spell's skill from the pool to follow the pointer, the release queues it on a
/// hero that has the spell, and the button waits the skill's cooldown.
/// </summary>
public class SkillManager : MonoBehaviour
{
	public static SkillManager Instance { get; private set; }

	// A full-screen sprite faded in over the battle field.
	public SpriteRenderer m_screenFade;
	// Its darkest alpha.
	public float m_fadeAlpha = 0.6f;
	// The layer the casters are put on while the screen is dark (drawn by the front camera).
	public int m_frontLayer = 0;
	// The war's spell buttons and their icons (the scene's).
	public uiButton[] m_spellButtons = new uiButton[0];
	public tk2dSprite[] m_spellIcons = new tk2dSprite[0];

	// The spell on each shown button, and when each spell's cooldown ends.
	private List<Spell> m_offered = new List<Spell>();
	private Dictionary<Spell, float> m_readyTime = new Dictionary<Spell, float>();
	// The skill following the pointer from its button's tap to the release, and the tap's frame
	// (whose own release is not the aim's).
	private Skill m_aimed = null;
	private int m_aimedFrame = 0;
	// The released skills, by the hero they are queued on, until cast.
	private Dictionary<Skill, Hero> m_queued = new Dictionary<Skill, Hero>();

	/// <summary>
	/// The game's time scale outside spell targetting.
	/// </summary>
	public float TimeScale
	{
		get;
		private set;
	}

	void Awake()
	{
		Instance = this;
		TimeScale = Time.timeScale;

		if (m_screenFade)
			m_screenFade.gameObject.SetActive(false);
	}

	void Start()
	{
		for (int i = 0; i < m_spellButtons.Length; i++)
		{
			int index = i;
			m_spellButtons[i].GetComponent<tk2dUIItem>().OnClick += () => SpellTapped(index);
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	void Update()
	{
		// A skill whose hero died before casting it, and that Hero.Kill kept because another living
		// hero has the spell, is the player's to aim again.
		foreach (Skill skill in new List<Skill>(m_queued.Keys))
		{
			if (!skill.gameObject.activeSelf || skill.m_curState != Skill.State.Targetting)
			{
				m_queued.Remove(skill);
			}
			else if (!m_queued[skill].Alive && m_aimed == null)
			{
				m_queued.Remove(skill);
				m_aimed = skill;
				m_aimedFrame = Time.frameCount;
			}
		}

		ArmyManager army = ArmyManager.Instance;
		m_offered.Clear();
		if (army != null && army.InWar)
		{
			foreach (Hero hero in army.m_playerHeroes)
			{
				if (hero.Alive)
				{
					foreach (Spell spell in User.Instance.GetSpellLoadout(hero.Class))
					{
						if (spell != Spell.None && !m_offered.Contains(spell))
							m_offered.Add(spell);
					}
				}
			}
		}
		else if (m_aimed != null)
		{
			PoolManager.Instance.Return(m_aimed.gameObject);
			m_aimed = null;
		}

		for (int i = 0; i < m_spellButtons.Length; i++)
		{
			bool offered = i < m_offered.Count;
			if (m_spellButtons[i].gameObject.activeSelf != offered)
				m_spellButtons[i].gameObject.SetActive(offered);
			if (!offered)
				continue;

			// Set only when the button's spell changes: setting a sprite rebuilds its mesh.
			string icon = m_offered[i].AsSpriteName();
			if (m_spellIcons[i].CurrentSprite.name != icon)
				m_spellIcons[i].SetSprite(icon);
			bool ready = Ready(m_offered[i]);
			if (ready != m_spellButtons[i].GetComponent<Collider>().enabled)
			{
				if (ready)
					m_spellButtons[i].Enable();
				else
					m_spellButtons[i].DisableGreyOut();
			}
		}

		if (m_aimed != null && Time.frameCount > m_aimedFrame && Input.GetMouseButtonUp(0))
		{
			Hero caster = Caster(m_aimed.m_spell);
			if (caster != null)
			{
				// Skills that do not follow the pointer are put down where it let go.
				m_aimed.UpdateCastPositioning(Camera.main.ScreenToWorldPoint(Input.mousePosition));
				caster.QueueHeroSpell(m_aimed.gameObject);
				m_queued[m_aimed] = caster;
				m_readyTime[m_aimed.m_spell] = Time.time + m_aimed.m_cooldownTime;
			}
			else
			{
				PoolManager.Instance.Return(m_aimed.gameObject);
			}
			m_aimed = null;
		}
	}

	/// <summary>
	/// Darkens the screen over fadeIn seconds, holds it, and brightens it again over fadeOut.
	/// </summary>
	public IEnumerator FadeScreen(float fadeIn, float hold, float fadeOut)
	{
		m_screenFade.gameObject.SetActive(true);

		yield return StartCoroutine(FadeAlpha(0.0f, m_fadeAlpha, fadeIn));
		yield return new WaitForSeconds(hold);
		yield return StartCoroutine(FadeAlpha(m_fadeAlpha, 0.0f, fadeOut));

		m_screenFade.gameObject.SetActive(false);
	}

	/// <summary>
	/// As FadeScreen, with the given objects lifted in front of the dark for the whole fade. They
	/// go back to the default layer afterwards, and their orderers sort them again.
	/// </summary>
	public IEnumerator FadeScreenObjectsInFront(GameObject[] objects, RenderLayerOrderer[] orderers, float fadeIn, float hold, float fadeOut)
	{
		for (int i = 0; i < objects.Length; i++)
		{
			if (objects[i])
				Helper.SetLayerRecursively(objects[i], m_frontLayer);
		}

		yield return StartCoroutine(FadeScreen(fadeIn, hold, fadeOut));

		for (int i = 0; i < objects.Length; i++)
		{
			if (objects[i])
				Helper.SetLayerRecursively(objects[i], GameManager.LAYER_ID_DEFAULT);
		}

		for (int i = 0; i < orderers.Length; i++)
		{
			// Setting the offset again makes the orderer sort on its next update.
			if (orderers[i])
				orderers[i].PositionOffset = orderers[i].PositionOffset;
		}
	}

	private void SpellTapped(int index)
	{
		if (m_aimed != null || index >= m_offered.Count || !Ready(m_offered[index]))
			return;

		GameObject skillObject = PoolManager.Instance.Get(m_offered[index].AsPoolName());
		if (!skillObject)
			return;

		m_aimed = skillObject.GetComponent<Skill>();
		m_aimed.m_controller = UnitControl.Player;
		skillObject.SetActive(true);
		m_aimedFrame = Time.frameCount;
	}

	private bool Ready(Spell spell)
	{
		float readyTime;
		return !m_readyTime.TryGetValue(spell, out readyTime) || Time.time >= readyTime;
	}

	// The first living player hero with the spell in its loadout.
	private Hero Caster(Spell spell)
	{
		foreach (Hero hero in ArmyManager.Instance.m_playerHeroes)
		{
			if (hero.Alive && System.Array.IndexOf(User.Instance.GetSpellLoadout(hero.Class), spell) >= 0)
				return hero;
		}
		return null;
	}

	private IEnumerator FadeAlpha(float from, float to, float duration)
	{
		float t = 0.0f;
		Color c = m_screenFade.color;

		while (t < duration)
		{
			t += Time.deltaTime;
			c.a = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
			m_screenFade.color = c;
			yield return null;
		}

		c.a = to;
		m_screenFade.color = c;
	}
}

using UnityEngine;
using Briteto;

/// <summary>
/// The root of a unit's model (the pooled per-class prefab): its sprites, the pivots effects and
/// projectiles hang from, its animator, collider and shadow. SetupVisuals dresses the model for a
/// unit: sorting layer, colour, and the weapon art of the unit's level.
/// </summary>
public class Skeleton : MonoBehaviour
{
	// Pivots
	public Transform m_pivot;
	public Transform m_shadow;
	public Transform m_chatPivot;
	public Transform m_spellCastIconPivot;
	public Transform m_projectilePivot;

	// Renderers: all the model's sprites, and the ones whose art the code reads.
	public SpriteRenderer[] m_sprites;
	public SkinnedMeshRenderer[] m_skinnedMeshRenderers;
	public SpriteRenderer m_armL2;		// the archer's bow arm, whose sprite is its arrow
	public SpriteRenderer m_weapon1;	// the weapon (a thrower throws it)

	// Weapon art per tier (SpriteManager.WEAPON1LEVELS).
	public Sprite[] m_weapon1Levels;

	// What the unit's projectile looks like in flight and where it sticks.
	public Sprite m_projectile;
	public Sprite m_projectileHit;

	public Animator m_animator;
	public AnimationManager m_animationMan;
	public UnitCollider m_unitCollider;
	public DamageVolume m_damageVolume;

	public Vector3 OriginalScale
	{
		get;
		private set;
	}

	private Vector3 c_shadowPosition;
	private Vector3 c_shadowScale;
	private float[] c_spriteZ;

	void Awake()
	{
		OriginalScale = transform.localScale;

		if (m_animator == null)
			m_animator = GetComponent<Animator>();
		if (m_animationMan == null)
			m_animationMan = GetComponent<AnimationManager>();
		if (m_unitCollider == null)
			m_unitCollider = GetComponent<UnitCollider>();
		if (m_sprites == null || m_sprites.Length == 0)
			m_sprites = GetComponentsInChildren<SpriteRenderer>(true);

		if (m_shadow)
		{
			c_shadowPosition = m_shadow.localPosition;
			c_shadowScale = m_shadow.localScale;
		}

		CacheSpriteDepths();
	}

	/// <summary>
	/// Dresses the model (root) for the stats' unit: the renderers go on the sorting layer, the
	/// weapon shows the tier of the unit's level, and the colour is set. With
	/// flipped the sprites are ordered for a model turned around. Hero models carry their own art,
	/// so the same is done for them.
	/// </summary>
	public void SetupVisuals(Stats stats, Transform root, int sortingLayerID, bool isHero, bool flipped)
	{
		if (m_sprites == null || m_sprites.Length == 0)
		{
			m_sprites = root.GetComponentsInChildren<SpriteRenderer>(true);
			CacheSpriteDepths();
		}

		foreach (SpriteRenderer sprite in m_sprites)
			sprite.sortingLayerID = sortingLayerID;

		if (m_skinnedMeshRenderers != null)
		{
			foreach (SkinnedMeshRenderer mesh in m_skinnedMeshRenderers)
				mesh.sortingLayerID = sortingLayerID;
		}

		SetWeaponTier(stats);

		SetColour(stats.m_colour);
		SetSpritesEnabled(true);

		ResetSprites();
		if (flipped)
			FlipSprites();
	}

	public void SetColour(Color colour)
	{
		if (m_sprites == null)
			return;

		foreach (SpriteRenderer sprite in m_sprites)
			sprite.color = colour;
	}

	public void SetSpritesEnabled(bool enabled)
	{
		if (m_sprites != null)
		{
			foreach (SpriteRenderer sprite in m_sprites)
				sprite.enabled = enabled;
		}

		if (m_skinnedMeshRenderers != null)
		{
			foreach (SkinnedMeshRenderer mesh in m_skinnedMeshRenderers)
				mesh.enabled = enabled;
		}

		if (m_shadow)
		{
			Renderer shadow = m_shadow.GetComponent<Renderer>();
			if (shadow)
				shadow.enabled = enabled;
		}
	}

	/// <summary>
	/// Puts the shadow back under the feet at its own size, facing the unit's way.
	/// </summary>
	public void ResetShadow(eDirection direction)
	{
		if (m_shadow == null)
			return;

		m_shadow.localPosition = c_shadowPosition;
		m_shadow.localScale = c_shadowScale;
		m_shadow.eulerAngles = new Vector3(0.0f, direction == eDirection.Left ? 180.0f : 0.0f, 0.0f);
	}

	/// <summary>
	/// The model has been turned around (180 degrees about y): the sprites' depths are mirrored so
	/// they keep drawing in the same order.
	/// </summary>
	public void FlipSprites()
	{
		if (m_sprites == null)
			return;

		foreach (SpriteRenderer sprite in m_sprites)
		{
			Vector3 pos = sprite.transform.localPosition;
			sprite.transform.localPosition = new Vector3(pos.x, pos.y, -pos.z);
		}
	}

	/// <summary>
	/// Puts the sprites' depths back as they were made.
	/// </summary>
	public void ResetSprites()
	{
		if (m_sprites == null || c_spriteZ == null)
			return;

		for (int i = 0; i < m_sprites.Length && i < c_spriteZ.Length; i++)
		{
			Vector3 pos = m_sprites[i].transform.localPosition;
			m_sprites[i].transform.localPosition = new Vector3(pos.x, pos.y, c_spriteZ[i]);
		}
	}

	public SpriteRenderer[] GetRenderers()
	{
		return m_sprites;
	}

	private void SetWeaponTier(Stats stats)
	{
		int row = (int)stats.m_class;
		if (m_weapon1 == null || row < 0 || row >= SpriteManager.WEAPON1LEVELS.GetLength(0))
			return;

		Sprite[] tiers = m_weapon1Levels;
		if (tiers == null || tiers.Length == 0)
			return;

		int tier = 0;
		for (int n = 0; n < SpriteManager.WEAPON1LEVELS.GetLength(1); n++)
		{
			if (stats.m_level >= SpriteManager.WEAPON1LEVELS[row, n])
				tier = n;
		}

		m_weapon1.sprite = tiers[Mathf.Min(tier, tiers.Length - 1)];
	}

	private void CacheSpriteDepths()
	{
		if (m_sprites == null)
			return;

		c_spriteZ = new float[m_sprites.Length];
		for (int i = 0; i < m_sprites.Length; i++)
			c_spriteZ[i] = m_sprites[i].transform.localPosition.z;
	}
}

using UnityEngine;

/// <summary>
/// One status effect as set in the inspector (skills, damage volumes) or made in code (attacks,
/// fragments, bosses). Effectable.ApplyEffect copies it; on the copy m_duration becomes the
/// absolute expiry time, and -1 means it never expires.
/// </summary>
[System.Serializable]
public class Effect
{
	public eEffect effect = eEffect.Damage;
	public float m_potency = 0.0f;
	// Area of the effect as x and y radii (Explode scales the throw by them).
	public Vector3 m_dimentions = Vector3.zero;
	public float m_duration = -1.0f;
	// Set when the effect has been removed, so the owner's list drops it.
	public bool m_flagged = false;

	/// <summary>
	/// The area as set, read to see whether the effect has one at all before dividing by it.
	/// </summary>
	public Vector3 c_dimentions
	{
		get { return m_dimentions; }
	}

	public Effect()
	{
	}

	public Effect(eEffect in_effect, Vector3 in_dimentions, float in_potency)
	{
		effect = in_effect;
		m_dimentions = in_dimentions;
		m_potency = in_potency;
	}

	/// <summary>
	/// The controller names the side that made the effect; the effect itself acts on whoever it is
	/// applied to.
	/// </summary>
	public Effect(eEffect in_effect, Vector3 in_dimentions, float in_potency, float in_duration, UnitControl in_control)
		: this(in_effect, in_dimentions, in_potency)
	{
		m_duration = in_duration;
	}
}

using UnityEngine;

/// <summary>
/// A hero's combat skill: the attribute it raises in battle. Scramble deals the hero a new one.
/// </summary>
[System.Serializable]
public class CombatSkill
{
	// The attributes a combat skill can raise.
	private static readonly Fragment.Attribute[] s_attributes =
	{
		Fragment.Attribute.Speed,
		Fragment.Attribute.Strength,
		Fragment.Attribute.Range,
		Fragment.Attribute.Health,
		Fragment.Attribute.AttackSpeed
	};

	public Fragment.Attribute m_attribute = Fragment.Attribute.None;

	public void Scramble()
	{
		m_attribute = s_attributes[Random.Range(0, s_attributes.Length)];
	}
}

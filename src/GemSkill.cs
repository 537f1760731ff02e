using UnityEngine;

/// <summary>
/// A hero's gem skill: the gem colour it works with. Scramble deals the hero a new one.
/// </summary>
[System.Serializable]
public class GemSkill
{
	public GemType m_gemType = GemType.Count;

	public void Scramble()
	{
		m_gemType = (GemType)Random.Range(0, (int)GemType.Count);
	}
}

/*
 * Tints one sprite set and toggles sprites, renderers and an animation manager together.
 */
using UnityEngine;

public class ColourSetter : MonoBehaviour 
{
	public tk2dBaseSprite[] m_allTkSprites;
	public tk2dBaseSprite[] m_tkSprites;
	public Renderer[] m_renderers;
	public AnimationManager m_animManager;

	void Start () 
	{
	}

	public void SetColour (Color in_c)
	{
		if (m_tkSprites != null)
		{
			for (int i = 0; i < m_tkSprites.Length; i++)
			{
				m_tkSprites[i].color = in_c;
			}
		}
	}

	public void SetEnabled (bool e)
	{
		// m_renderers is indexed by sprite index, so it needs at least as many entries as
		// m_allTkSprites.
		for (int i = 0; i < m_allTkSprites.Length; i++)
		{
			m_allTkSprites[i].enabled = e;
			m_renderers[i].enabled = e;
			m_animManager.enabled = e;
		}
	}
}

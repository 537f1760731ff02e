/*
 * Keeps a child SkillWhirlwind inside this skill's rectangle. Each frame after the base update, it
 * clears whichever m_can flags point out of the box once the whirlwind reaches an edge, so its
 * UpdateMove stops there. It shows the whirlwind after casting, makes it explode on finish and
 * resets it along with itself.
 */
using UnityEngine;

public class SkillWhirlwindParent : Skill
{
	public SkillWhirlwind m_whirlwind;

	public override void SkillUpdate()
	{
		base.SkillUpdate();

		var parentPos = transform.position;
		var whirlwindPos = m_whirlwind.transform.position;

		if(whirlwindPos.x >= parentPos.x + (m_dimentions.x / 2.0f))
		{
			m_whirlwind.m_canRight = false;
			m_whirlwind.m_canLeft = true;
		}
		else if(whirlwindPos.x <= parentPos.x - (m_dimentions.x / 2.0f))
		{
			m_whirlwind.m_canRight = true;
			m_whirlwind.m_canLeft = false;
		}
		else
		{
			m_whirlwind.m_canRight = true;
			m_whirlwind.m_canLeft = true;
		}

		if(whirlwindPos.y <= parentPos.y - (m_dimentions.y / 2.0f))
		{
			m_whirlwind.m_canDown = false;
			m_whirlwind.m_canUp = true;
		}
		else if(whirlwindPos.y >= parentPos.y + (m_dimentions.y / 2.0f))
		{
			m_whirlwind.m_canDown = true;
			m_whirlwind.m_canUp = false;
		}
		else
		{
			m_whirlwind.m_canDown = true;
			m_whirlwind.m_canUp = true;
		}
	}

	public override void PostCastAnimation()
	{
		m_whirlwind.gameObject.SetActive(true);
	}

	public override void PreSkillFinish()
	{
		m_whirlwind.ExplodeAll();
	}

	public override void Reset()
	{
		base.Reset();
		m_whirlwind.Reset();
	}
}

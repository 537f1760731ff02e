/*
 * While Casted, spawns a pooled strike at a random point in the skill's rectangle, at most once
 * per m_timeBetweenAttacks seconds; the timer moves on only when the pool returns an object, so a
 * failed Get retries next frame.
 */
using UnityEngine;

public class SkillStorm : Skill {

	private float nextAttack;
	public float m_timeBetweenAttacks = .6f;
	public string m_attackPrefabName = "Spell_LightningHit";

	public override void SkillUpdate ()
	{
		base.SkillUpdate ();
		if (m_curState == State.Casted) {
			if (Time.time >= nextAttack) {
				GameObject hit = m_poolManager.Get (m_attackPrefabName);
				if (hit) {
					float posX = base.transform.position.x + Random.Range (-(m_dimentions.x/2), (m_dimentions.x/2));
					float posY = base.transform.position.y + Random.Range (-(m_dimentions.y/2), (m_dimentions.y/2));
					var pos = new Vector3 (posX, posY, base.transform.position.z - .1f);
					hit.transform.position = pos;
					nextAttack = Time.time + m_timeBetweenAttacks;
				}
			}
		}
	}
}

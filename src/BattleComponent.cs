/*
 * Lets a scene object hold its own Battle, created once per component.
 */
using UnityEngine;

public class BattleComponent : MonoBehaviour {
	public Battle m_battle = new Battle();
}

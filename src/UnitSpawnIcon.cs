/*
 * Holds a spawn icon's gem combo counts, move effect and class sprite.
 */
using UnityEngine;
using Briteto;

public class UnitSpawnIcon : MonoBehaviour
{
	public GemType comboType = GemType.Count;
	public int trueCombo;
	public int accumCombo;

	public Effect_Move moveEfx;

	public tk2dSprite classIcon;
}

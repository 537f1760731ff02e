using UnityEngine;

/// <summary>
/// One objective line of the battle inspect and results panels: the objective's icon, the star it
/// earns and its text. The panels set all three.
/// </summary>
public class UIObjective : MonoBehaviour
{
	public tk2dSprite m_icon;
	public tk2dSprite m_star;
	public tk2dTextMesh m_text;
}

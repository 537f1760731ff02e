// Stand-in for Unity 2D Toolkit (tk2d): tk2dBaseSprite, the base of its sprites.
// A plain holder of what the game sets (sprite name, colour, scale); nothing is drawn.
// No sprite collection is loaded, so every sprite name is taken and each sprite is one unit square.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	// The screen anchors, as GameManager.Anchor and uiObject use them.
	public enum Anchor
	{
		LowerLeft, LowerCenter, LowerRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		UpperLeft, UpperCenter, UpperRight
	}

	public Color color = Color.white;
	public Vector3 scale = Vector3.one;

	string m_spriteName = string.Empty;

	// The sprite shown now; its name is what SetSprite last set.
	public tk2dSpriteDefinition CurrentSprite
	{
		get { return new tk2dSpriteDefinition(m_spriteName); }
	}

	public void SetSprite(string name)
	{
		m_spriteName = name;
	}

	// Local bounds of the sprite: a unit square times its scale.
	public Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), 0f));
	}
}

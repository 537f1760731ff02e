// Stand-in for Unity 2D Toolkit (tk2d): tk2dSlicedSprite, a nine-sliced sprite with its size in pixels.
using UnityEngine;

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50f, 50f);
}

// Stand-in for Unity 2D Toolkit (tk2d): tk2dSpriteDefinition, what tk2dBaseSprite.CurrentSprite gives.
public class tk2dSpriteDefinition
{
	public string name;

	public tk2dSpriteDefinition(string name)
	{
		this.name = name;
	}
}

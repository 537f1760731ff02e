// Stand-in for Unity 2D Toolkit (tk2d): tk2dSprite, a plain sprite (see tk2dBaseSprite).
public class tk2dSprite : tk2dBaseSprite
{
}

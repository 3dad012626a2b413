// Stands in for the 2D Toolkit asset's tk2dSprite: a plain sprite (see tk2dBaseSprite).
public class tk2dSprite : tk2dBaseSprite
{
}

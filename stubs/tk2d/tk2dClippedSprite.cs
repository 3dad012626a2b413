// Stands in for the 2D Toolkit asset's tk2dClippedSprite: a sprite drawn only inside its clip rectangle
// (fractions of the sprite, bottom-left to top-right).
using UnityEngine;

public class tk2dClippedSprite : tk2dBaseSprite
{
	Vector2 _clipBottomLeft = Vector2.zero;
	Vector2 _clipTopRight = Vector2.one;

	public Vector2 clipBottomLeft
	{
		get { return _clipBottomLeft; }
		set { _clipBottomLeft = value; UpdateMesh(); }
	}

	public Vector2 clipTopRight
	{
		get { return _clipTopRight; }
		set { _clipTopRight = value; UpdateMesh(); }
	}

	protected override Rect LocalRect
	{
		get
		{
			Rect full = base.LocalRect;
			return Rect.MinMaxRect(full.xMin + full.width * _clipBottomLeft.x, full.yMin + full.height * _clipBottomLeft.y, full.xMin + full.width * _clipTopRight.x, full.yMin + full.height * _clipTopRight.y);
		}
	}
}

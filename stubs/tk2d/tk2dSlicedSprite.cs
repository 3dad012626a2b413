// Stands in for the 2D Toolkit asset's tk2dSlicedSprite: a nine-sliced sprite drawn at its own dimensions.
using UnityEngine;

public class tk2dSlicedSprite : tk2dBaseSprite
{
	Vector2 _dimensions = Vector2.one;

	public Vector2 dimensions
	{
		get { return _dimensions; }
		set { _dimensions = value; UpdateMesh(); }
	}

	protected override Rect LocalRect
	{
		get { return new Rect(-_dimensions.x * 0.5f, -_dimensions.y * 0.5f, _dimensions.x, _dimensions.y); }
	}
}

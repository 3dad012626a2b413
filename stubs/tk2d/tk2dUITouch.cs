// Stands in for the 2D Toolkit asset's tk2dUITouch: where the pointer touching a UI item is, in screen pixels.
using UnityEngine;

public struct tk2dUITouch
{
	public Vector2 position;
}

// Stands in for the 2D Toolkit asset's tk2dSpriteDefinition: one sprite of a collection (its name and size in
// local units; the art is not part of the project, so a sprite is 1 x 1 unless its definition says otherwise).
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name = "";
	public Vector2 size = Vector2.one;
}

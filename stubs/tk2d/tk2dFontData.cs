// Stands in for the 2D Toolkit asset's tk2dFontData: the font's metrics in local units (the glyph data is not part
// of the project, so every character is charWidth wide).
using UnityEngine;

public class tk2dFontData : MonoBehaviour
{
	public float lineHeight = 1f;
	public float charWidth = 0.5f;
}

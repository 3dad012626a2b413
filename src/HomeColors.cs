using UnityEngine;

/// <summary>
/// Colours of the game's texts, and the tk2d inline style that paints the text after it.
/// </summary>
public static class HomeColors
{
	public static readonly Color CoinsTop = new Color32(255, 236, 96, 255);
	public static readonly Color CoinsBottom = new Color32(255, 168, 0, 255);

	/// <summary>
	/// The tk2d gradient code ("^G" then top and bottom as RRGGBBAA) for a text mesh with inline styling on.
	/// </summary>
	public static string GetInlineStyleString(Color top, Color bottom)
	{
		return "^G" + ToHex(top) + ToHex(bottom);
	}

	private static string ToHex(Color color)
	{
		Color32 color32 = color;
		return color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2") + color32.a.ToString("X2");
	}
}

// Stands in for the 2D Toolkit asset's tk2dUILayoutItem: one entry of a layout container (the layout it places and
// that layout's object).
using System;
using UnityEngine;

[Serializable]
public class tk2dUILayoutItem
{
	public tk2dUILayout layout;
	public GameObject gameObj;
	public bool fixedSize;

	public static tk2dUILayoutItem FixedSizeLayoutItem()
	{
		return new tk2dUILayoutItem { fixedSize = true };
	}
}

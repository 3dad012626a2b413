// Stands in for the 2D Toolkit asset's tk2dUILayoutContainer: a layout that places a list of child layouts; Refresh
// places them again and raises OnChangeContent.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class tk2dUILayoutContainer : tk2dUILayout
{
	protected Vector2 innerSize = Vector2.zero;

	public List<tk2dUILayoutItem> layoutItems = new List<tk2dUILayoutItem>();

	public event Action OnChangeContent;

	public int ItemCount
	{
		get { return layoutItems.Count; }
	}

	public Vector2 GetInnerSize()
	{
		return innerSize;
	}

	public void AddLayout(tk2dUILayout layout, tk2dUILayoutItem item)
	{
		item.layout = layout;
		item.gameObj = layout.gameObject;
		layoutItems.Add(item);
	}

	public void Refresh()
	{
		DoLayout();
		if (OnChangeContent != null)
		{
			OnChangeContent();
		}
	}

	protected abstract void DoLayout();
}

// Stands in for the 2D Toolkit asset's tk2dUILayoutContainerSizer: places its items one after another, left to right
// from bMin.x (horizontal) or top to bottom from bMax.y, with spacing between them.
using UnityEngine;

public class tk2dUILayoutContainerSizer : tk2dUILayoutContainer
{
	public bool horizontal = true;
	public float spacing = 0f;

	protected override void DoLayout()
	{
		float start = horizontal ? bMin.x : bMax.y;
		float cursor = start;
		float across = 0f;
		int placed = 0;
		foreach (tk2dUILayoutItem item in layoutItems)
		{
			if (item.layout == null)
			{
				continue;
			}
			Vector3 size = item.layout.bMax - item.layout.bMin;
			Vector3 position = item.layout.transform.localPosition;
			if (horizontal)
			{
				position.x = cursor - item.layout.bMin.x;
				cursor += size.x + spacing;
				across = Mathf.Max(across, size.y);
			}
			else
			{
				position.y = cursor - item.layout.bMax.y;
				cursor -= size.y + spacing;
				across = Mathf.Max(across, size.x);
			}
			item.layout.transform.localPosition = position;
			placed++;
		}
		float length = placed > 0 ? Mathf.Abs(cursor - start) - spacing : 0f;
		innerSize = horizontal ? new Vector2(length, across) : new Vector2(across, length);
	}
}

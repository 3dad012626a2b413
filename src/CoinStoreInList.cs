/*
 * Lays out the coin store's slots as a list. Invalid slots are hidden, and valid ones move into
 * the first recorded positions, shifted to stay centred.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinStoreInList : CoinStore
{
	protected override void UpdateLayout(int validItemCount)
	{
		Vector3 originalTopPosition = _originalItemPositions[_originalItemPositions.Count - 1];
		float margin = originalTopPosition.y - _originalItemPositions[0].y;
		// Adds half a slot spacing for each missing item. With 5 slots at y 0 to 400 and 3 valid,
		// the spacing is 100 and the offset is 100, which gives y 100, 200 and 300.
		float offset = (_originalItemPositions.Count - validItemCount) * ((margin / (_originalItemPositions.Count - 1)) / 2.0f);

		int validItemIndex = 0;
		for (int i = 0; i < StoreItemUIs.Count; i++)
		{
			if (!StoreItemUIs[i].IsValid)
			{
				StoreItemUIs[i].gameObject.SetActive(false);
				continue;
			}

			Vector3 originalPosition = _originalItemPositions[validItemIndex];

			Vector3 newLocalPosition = new Vector3(originalPosition.x, originalPosition.y + offset, originalPosition.z);
			StoreItemUIs[i].gameObject.transform.localPosition = newLocalPosition;

			StoreItemUIs[i].gameObject.SetActive(true);

			validItemIndex++;
		}
	}
}

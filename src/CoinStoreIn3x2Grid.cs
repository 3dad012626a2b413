/*
 * Lays out up to six coin items over stored slots, treating slots 0 to 2 and 3 to 5 as two rows,
 * and formats quantities with a leading plus. UpdateLayout packs valid items onto slots in order
 * and hides the invalid ones. For counts below six, it then closes two-item rows in by
 * kHorizontalOffset and moves a single row to the vertical middle.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinStoreIn3x2Grid : CoinStore
{
    /// <summary>
    /// This is the local-space distance each item of a two-item row moves toward its row's middle
    /// slot.
    /// </summary>
    private const int kHorizontalOffset = 70;

    protected override string GetFormattedQuantity(int quantity) {
        return "+" + SellariaLocalization.Instance.GetFormattedInt(quantity);
    }

    protected override void UpdateLayout(int validItemCount)
    {
        // calculate positions
        Vector3 topItem = _originalItemPositions[_originalItemPositions.Count - 1];
        // This is the midpoint in y between slot 0 and the last slot, used when every item fits in
        // one row.
        float centerItemY = Mathf.Lerp(topItem.y, _originalItemPositions[0].y, 0.5f);

        List<StoreItemUI> validItems = new List<StoreItemUI>();

        // Iterate controlls and move positions
        for (var n = 0; n < StoreItemUIs.Count; n++) {
            StoreItemUI controll = StoreItemUIs[n];

            if (controll.IsValid) {
                // set original position
                var origPos = _originalItemPositions[validItems.Count];
                controll.gameObject.transform.localPosition = new Vector3(origPos.x, origPos.y, origPos.z);
                controll.gameObject.SetActive(true);
                validItems.Add(controll);
            }
            else {
                controll.gameObject.SetActive(false);
            }
        }

        // adjust items layout
        switch(validItems.Count) {
        // The second row keeps items 3 and 4 but moves item 4 from slot 4 to slot 5, and then both
        // close in. With row x at -140, 0 and 140, they end at -70 and 70.
        case 5:
            {
                var posIdx = 3;
                var item = validItems[posIdx];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x + kHorizontalOffset, pos.y, pos.z);
                posIdx = 5;
                item = validItems[posIdx - 1];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x - kHorizontalOffset, pos.y, pos.z);
            }
            break;

        // The second item moves to slot 2 of the first row, and items 2 and 3 move to slots 3 and
        // 5. Each pair then closes in by 70.
        case 4:
            {
                var posIdx = 0;
                var item = validItems[posIdx];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x + kHorizontalOffset, pos.y, pos.z);
                posIdx = 2;
                item = validItems[posIdx - 1];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x - kHorizontalOffset, pos.y, pos.z);
                posIdx = 3;
                item = validItems[posIdx - 1];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x + kHorizontalOffset, pos.y, pos.z);
                posIdx = 5;
                item = validItems[posIdx - 2];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x - kHorizontalOffset, pos.y, pos.z);
            }
            break;

        // Three items fill the first row, and the row is moved to the vertical middle.
        case 3:
            {
                var posIdx = 0;
                var item = validItems[posIdx];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, centerItemY, pos.z);
                posIdx = 1;
                item = validItems[posIdx];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, centerItemY, pos.z);
                posIdx = 2;
                item = validItems[posIdx];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, centerItemY, pos.z);
            }
            break;

        case 2:
            {
                var posIdx = 0;
                var item = validItems[posIdx];
                Vector3 pos = _originalItemPositions[posIdx];
                // With slot x at -140 and 140, the pair ends at -70 and 70 at the middle height.
                item.gameObject.transform.localPosition = new Vector3(pos.x + kHorizontalOffset, centerItemY, pos.z);
                posIdx = 2;
                item = validItems[posIdx - 1];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x - kHorizontalOffset, centerItemY, pos.z);
            }
            break;

        case 1:
            {
                // A lone item takes the middle slot 1, vertically centered.
                var posIdx = 1;
                var item = validItems[posIdx - 1];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, centerItemY, pos.z);
            }
            break;
        }
    }
}

/*
 * Lays out the valid coin store items over the stored slot positions of a 2x2 grid, recentering
 * them when fewer than four are valid. UpdateLayout first puts each valid item, in list order, on
 * the next free stored slot and hides the invalid ones. It then moves items by valid count so that
 * a lone item or a partial row sits on the grid's midlines.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinStoreIn2x2Grid : CoinStore
{
    private const int kHorizontalOffset = 70;

    protected override void UpdateLayout(int validItemCount)
    {
        // calculate positions
        Vector3 leftItem = _originalItemPositions[_originalItemPositions.Count - 1];
        // This is the midpoint in x between the first and last slot, so a first x of -100 and a
        // last x of 100 give 0.
        float centerItemX = Mathf.Lerp(leftItem.x, _originalItemPositions[0].x, 0.5f);
        Vector3 topItem = _originalItemPositions[_originalItemPositions.Count - 1];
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
        case 3:
            {
                var item = validItems[2];
                Vector3 origPos = item.gameObject.transform.localPosition;
                // The third item keeps its row's y but is centered between the two columns.
                item.gameObject.transform.localPosition = new Vector3(centerItemX, origPos.y, origPos.z);
            }
            break;

        case 2:
            {
                var item = validItems[0];
                Vector3 origPos = item.gameObject.transform.localPosition;
                item.gameObject.transform.localPosition = new Vector3(origPos.x, centerItemY, origPos.z);
                item = validItems[1];
                origPos = item.gameObject.transform.localPosition;
                item.gameObject.transform.localPosition = new Vector3(origPos.x, centerItemY, origPos.z);
            }
            break;

        case 1:
            {
                var item = validItems[0];
                Vector3 origPos = item.gameObject.transform.localPosition;
                item.gameObject.transform.localPosition = new Vector3(centerItemX, centerItemY, origPos.z);
            }
            break;
        }
    }
}

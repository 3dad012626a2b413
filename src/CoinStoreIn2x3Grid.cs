/*
 * Lays out the valid coin items over six stored slot positions and drives a set of shining coin
 * effects that show only when the store appears with its items panel active. Awake subscribes the
 * shown handler, OnDestroy removes it, and Init turns the effects off. UpdateLayout packs valid
 * items onto the stored slots in order, then pulls sparse layouts toward the grid center.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinStoreIn2x3Grid : CoinStore
{
    public GameObject[] CoinsShinningVFXs;

    protected override string GetFormattedQuantity(int quantity) {
        // Quantities show as a plus sign followed by the localized number.
        return "+" + SellariaLocalization.Instance.GetFormattedInt(quantity);
    }

    protected override void Awake() {
        base.Awake();

        // This is paired with the removal in OnDestroy, so the handler does not stay attached to
        // the event after this object is destroyed.
        OnShown += OnShownDelegate;
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        OnShown -= OnShownDelegate;
    }

    public override void Init(ViewManager viewManager) {
        base.Init(viewManager);

        // The effects start hidden and come back only through OnShownDelegate.
        CoinShiningVFXSetActive(false);
    }

    private void OnShownDelegate(View view) {
        CoinShiningVFXSetActive(ItemsPanel.activeSelf);
    }

    protected override void UpdateLayout(int validItemCount)
    {
        // calculate positions
        Vector3 rightItem = _originalItemPositions[_originalItemPositions.Count - 1];
        float centerItemX = Mathf.Lerp(rightItem.x, _originalItemPositions[0].x, 0.5f);
        Vector3 topItem = _originalItemPositions[_originalItemPositions.Count - 1];
        // This is a quarter of the vertical span from slot 0 to the last slot. Adding it to the
        // first row and subtracting it from the row of slots 4 and 5 moves the two rows toward
        // each other. With slot 0 at y 200 and the last slot at y -200 it is -100, so the rows
        // land at 100 and -100.
        float downOffsetVertical = (topItem.y - _originalItemPositions[0].y) * 0.25f;
        Vector3 bottomItem = _originalItemPositions[_originalItemPositions.Count - 1];
        float centerItemY = Mathf.Lerp(bottomItem.y, _originalItemPositions[0].y, 0.5f);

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
        // The fifth item keeps the y of slot 5 but is centered horizontally, so it sits alone in
        // the middle of the last row.
        case 5:
            {
                var posIdx = 5;
                var item = validItems[posIdx - 1];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(centerItemX, pos.y, pos.z);
            }
            break;

        // Items 2 and 3 skip the middle slots 2 and 3 and take slots 4 and 5. This gives two rows
        // of two, which are then drawn toward each other. The case reads slot 5, so six stored
        // positions are needed.
        case 4:
            {
                var posIdx = 0;
                var item = validItems[posIdx];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, pos.y + downOffsetVertical, pos.z);
                posIdx = 1;
                item = validItems[posIdx];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, pos.y + downOffsetVertical, pos.z);
                posIdx = 4;
                item = validItems[posIdx - 2];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, pos.y - downOffsetVertical, pos.z);
                posIdx = 5;
                item = validItems[posIdx - 2];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, pos.y - downOffsetVertical, pos.z);
            }
            break;

        case 3:
            {
                var posIdx = 0;
                var item = validItems[posIdx];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, pos.y + downOffsetVertical, pos.z);
                posIdx = 1;
                item = validItems[posIdx];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, pos.y + downOffsetVertical, pos.z);
                // The third item goes to the last row, centered between the two columns.
                posIdx = 4;
                item = validItems[posIdx - 2];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(centerItemX, pos.y - downOffsetVertical, pos.z);
            }
            break;

        // With one or two items, the row is placed halfway between the heights of the first and
        // last slots.
        case 2:
            {
                var posIdx = 0;
                var item = validItems[posIdx];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, centerItemY, pos.z);
                posIdx = 1;
                item = validItems[posIdx];
                pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(pos.x, centerItemY, pos.z);
            }
            break;

        case 1:
            {
                var posIdx = 0;
                var item = validItems[posIdx];
                Vector3 pos = _originalItemPositions[posIdx];
                item.gameObject.transform.localPosition = new Vector3(centerItemX, centerItemY, pos.z);
            }
            break;
        }
    }

    private void CoinShiningVFXSetActive(bool active) {
        // Each array entry is dereferenced, so every one must be assigned.
        for (var n = 0; n < CoinsShinningVFXs.Length; n++) {
            CoinsShinningVFXs[n].SetActive(active);
        }
    }
}

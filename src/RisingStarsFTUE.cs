/*
 * Guides the first use of the Rising Stars menu. On enable it points at the icon, enables a tap
 * collider and blocks the map. RisingStarsClicked opens the StarsMenu view; once the view is
 * shown, swiping and the close button are locked and the hand points at the first item until the
 * player claims one. Each event handler unsubscribes itself, so each runs once.
 */
using UnityEngine;

public class RisingStarsFTUE : FTUESequenceBase
{
    public Transform StarsMenuIconTransform;
    public BoxCollider RisingStarsFTUECollider;
    public StarsMenuIcon StarsMenuIcon;

    private StarsMenu _popup;

    private void OnEnable()   
    {
        ShowGenericBanner(string.Empty, "FTUE_TapRisingStarsIcon".Localize(), -100f);
        // The hand sits one unit nearer on z than the icon.
        ShowPointAndClickHand(new Vector3(StarsMenuIconTransform.position.x, StarsMenuIconTransform.position.y, StarsMenuIconTransform.position.z-1f), -110f);
        RisingStarsFTUECollider.enabled = true;

        MapScreen.Instance.BlockMapInteractions();
    }

    private void RisingStarsPopupShown(View view)
    {
        view.OnShown -= RisingStarsPopupShown;
        // Swiping and closing stay off so the only way on is claiming an item, which re-enables
        // both.
        _popup.ScrollableArea.allowSwipeScrolling = false;
        _popup.XButtonCollider.enabled = false;

        Vector3 firstItemPos = _popup.GetItemPosition(0);
        ShowPointAndClickHand(new Vector3(firstItemPos.x+250f, firstItemPos.y - 50f, firstItemPos.z), -110f);
    }

    private void RisingStarsClicked()
    {
        HideGenericBanner();
        RisingStarsFTUECollider.enabled = false;
        MapScreen.Instance.UnblockMapInteractions();

        _popup = ViewManager.Instance.ShowView("StarsMenu", delegate(View view) 
        {
            MapScreen.Instance.StartProgressionAnimation();
        }) as StarsMenu;

        _popup.StarsMenuIcon = StarsMenuIcon;

        _popup.OnShown += RisingStarsPopupShown;
        _popup.OnItemClaimed += ItemClaimed;

        DestroyHand();
    }

    private void ItemClaimed(StarsMenuItem item)
    {
        _popup.OnItemClaimed -= ItemClaimed;
        _popup.ScrollableArea.allowSwipeScrolling = true;
        _popup.XButtonCollider.enabled = true;
        DestroyHand();
    }
}

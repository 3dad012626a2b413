/*
 * Menu listing star unlockables. Init builds one item per unlockable with a star cost of zero or
 * more, skipping WheelOfSmek while its A/B test is off. It sorts the items by cost, refreshes them
 * and stacks them 100 units apart in the scroll area. A claim is forwarded to StarsMenuIcon and
 * then to OnItemClaimed subscribers, so StarsMenuIcon must be set before any claim.
 */
using System.Collections.Generic;
using UnityEngine;

public class StarsMenu : View 
{
	public System.Action<StarsMenuItem> OnItemClaimed;

	public StarsMenuIcon StarsMenuIcon { get; set; }
	public tk2dUIScrollableArea ScrollableArea;
	public GameObject StarsMenuItemPrefab;
	public BoxCollider XButtonCollider;
	private List<StarsMenuItem> _starsMenuItems = new List<StarsMenuItem>();

	public override void Init(ViewManager viewManager)
	{
		base.Init(viewManager);

		List<RewardablesData.UnlockableItem> data = Database.Instance.RewardablesData.Unlockables;

		for(int i = 0; i < data.Count; i++)
		{
			if (data[i].Id == "WheelOfSmek" && !Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.WheelOfSmek))
				continue;

			// A negative star cost keeps the unlockable out of the menu.
			if (data[i].CollectedStars >= 0)
				CreateStarsMenuItem(data[i]);
		}

		// Sorting before layout makes the order follow cost: costs 30, 10, 20 end up at y 0 (10),
		// -100 (20) and -200 (30).
		_starsMenuItems.Sort((StarsMenuItem item1, StarsMenuItem item2) =>
		{
			return item1.StarsToUnlock.CompareTo(item2.StarsToUnlock);
		});

        UpdateVisual();
	}

	void CreateStarsMenuItem(RewardablesData.UnlockableItem item)
	{
		StarsMenuItem menuItem = Instantiate<GameObject>(StarsMenuItemPrefab).GetComponent<StarsMenuItem>();
		menuItem.SetLinkedItem(item);
		_starsMenuItems.Add(menuItem);
	}

	void UpdateVisual()
	{
		for(int i = 0; i < _starsMenuItems.Count; i++)
        {
			_starsMenuItems[i].UpdateVisual();
        }

		SetButtons();
	}

	void SetButtons()
    {
        Transform containerTransform = ScrollableArea.contentContainer.transform;

        
		for(int i = 0; i < _starsMenuItems.Count; i++)
		{
            _starsMenuItems[i].transform.parent = containerTransform;
            _starsMenuItems[i].transform.localPosition = new Vector3(0, i * -100, 0);
			// Each call subscribes the handler again; ItemClaimed removes it after the item's
			// first claim.
			_starsMenuItems[i].OnItemClaimed += ItemClaimed;
		}

		// Swiping is enabled only for more than five rows, and the content length is 100 per row.
		ScrollableArea.allowSwipeScrolling = _starsMenuItems.Count > 5;
		ScrollableArea.ContentLength = _starsMenuItems.Count * (100f);
	}

	public Vector3 GetItemPosition(int index)
	{
		if (index >= 0 && index  < _starsMenuItems.Count)
		{
			return _starsMenuItems[index].transform.position;
		}

		// An out-of-range index returns the zero vector instead of throwing.
		return Vector3.zero;
	}

	void ItemClaimed(StarsMenuItem item)
	{
		StarsMenuIcon.VerifyClaimableItems();
		// Unsubscribing means each item reports its claim here once.
		item.OnItemClaimed -= ItemClaimed;
		if(OnItemClaimed != null)
			OnItemClaimed(item);
	}
}

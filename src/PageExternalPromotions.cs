using System.Collections.Generic;

/// <summary>
/// Ids of the external promotions already shown to the player, so each is shown once.
/// </summary>
public class PageExternalPromotions : HomePlayerProfilePage
{
	private List<string> _shownPromotionIds = new List<string>();

	protected override void GrabData()
	{
		_shownPromotionIds = Data.GrabList<string>("s");
	}

	protected override void PutData()
	{
		Data.Put("s", _shownPromotionIds);
	}

	public bool PromotionWasShown(string id)
	{
		return _shownPromotionIds.Contains(id);
	}

	public void SetAsShown(string id)
	{
		if (!_shownPromotionIds.Contains(id))
		{
			_shownPromotionIds.Add(id);
			Unsync();
		}
	}
}

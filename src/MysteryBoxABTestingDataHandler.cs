/*
 * Reads two remote resources into the database's mystery box data. The config resource sets the
 * spawn rate and box sprite name. Each content resource whose uid starts with "content_" sets the
 * weight of the item named by the rest of the uid. Init registers both handlers and processes data
 * once, and the pre- and post-process hooks reset the data to defaults and mark it dirty.
 */
using System;
using System.Collections.Generic;
using Swrve.ResourceManager;

public class MysteryBoxABTestingDataHandler : BaseABTestingDataHandler
{
	public override void Init(SwrveSDK swrveSDK)
	{
		base.Init(swrveSDK);
		
		MapResourceClass("mystery_box_config", ManageMysteryBoxConfigResource);
		MapResourceClass("mystery_box_content", ManageMysteryBoxContentResource);
		
		ProcessData();
	}

	public override void OnPreDataProcess()
	{
		Database.Instance.ResetToDefaultData(ref Database.Instance.MysteryBoxData);
	}

	public override void OnPostDataProcess()
	{
		Database.Instance.MysteryBoxData.SetDirty();
	}

	private void ManageMysteryBoxConfigResource(SwrveResource res)
	{
		float value;
		if (res.TryGetAttribute("spawn_rate", 0f, out value))
		{
			Database.Instance.MysteryBoxData.SpawnRate = value;
		}

		string name;
		if (res.TryGetAttribute("box_sprite_name", null as string, out name))
		{
			Database.Instance.MysteryBoxData.BoxSpriteName = name;
		}
	}

	private void ManageMysteryBoxContentResource(SwrveResource res)
	{
		string uId = res.GetUid();
		if (uId == null || !uId.StartsWith("content_")) return;

		// For the uid "content_coins", the id is "coins".
		string id = uId.Remove(0, "content_".Length);

		// An unknown id gets a new item linked to it, added after its weight is set; a known item
		// is updated in place.
		MysteryBoxData.MysteryBoxItem item = Database.Instance.MysteryBoxData.GetItemById(id);
		if (item == null)
		{
			item = new MysteryBoxData.MysteryBoxItem();
			item.LinkedGivableId = id;
			HandleMysteryBoxItem(res, id, item);
			Database.Instance.MysteryBoxData.AddItem(item);
		}
		else
		{
			HandleMysteryBoxItem(res, id, item);
		}
	}
	
	private void HandleMysteryBoxItem(SwrveResource res, string itemId, MysteryBoxData.MysteryBoxItem item)
	{
		int weight;
		if (res.TryGetAttribute("weight", 1, out weight))
		{
			item.Weight = weight;
		}
	}
}

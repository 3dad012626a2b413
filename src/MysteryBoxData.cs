/*
 * Holds weighted mystery box entries and, on enable, indexes them by linked givable id; AddItem
 * keeps that index and the serialized list in step.
 */
using System;
using System.Collections.Generic;

public class MysteryBoxData : DataPage
{
	[Serializable]
	public class MysteryBoxItem
	{
		public string LinkedGivableId;
		public int Weight = 1;
	}
	
	public List<MysteryBoxItem> MysteryBoxPossibleContent;

	private Dictionary<string, MysteryBoxItem> _idToContentMap;
	
	public float SpawnRate = 0.1f;
	public string BoxSpriteName = "Gift02";
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		_idToContentMap = new Dictionary<string, MysteryBoxItem>();
		foreach (MysteryBoxItem mysteryContent in MysteryBoxPossibleContent)
		{
			// Entries without an id stay in the list but are left out of the index, and a later
			// entry with the same id replaces an earlier one.
			if (!String.IsNullOrEmpty(mysteryContent.LinkedGivableId))
			{
				_idToContentMap[mysteryContent.LinkedGivableId] = mysteryContent;
			}
		}
	}

	public MysteryBoxItem GetItemById(string id)
	{
		MysteryBoxItem mysteryContent = null;
		_idToContentMap.TryGetValue(id, out mysteryContent);
		
		return mysteryContent;
	}

	public void AddItem(MysteryBoxItem Item)
	{
		// Dictionary.Add throws on a duplicate or null id before the list is touched, so a failed
		// add leaves both unchanged.
		_idToContentMap.Add(Item.LinkedGivableId, Item);
		MysteryBoxPossibleContent.Add(Item);
	}
}

// Stands in for the in-app purchase plugin's product request entry.
public class Item
{
	public string ItemId;

	public bool IsConsumable;
}

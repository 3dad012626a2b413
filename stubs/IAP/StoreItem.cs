// Stands in for the in-app purchase plugin's store product (the billing service's answer for one item).
public class StoreItem
{
	public string ItemId;

	public string Title;

	public float Price;

	public string FormattedPrice;

	public string FormattedRegularPrice;

	public string CurrencyCode;

	public void SetDataFromServerItemRegularPrice(StoreItem regularItem)
	{
		FormattedRegularPrice = regularItem.FormattedPrice;
	}
}

// Stands in for the in-app purchase plugin's purchase record (a transaction and its receipt).
public class InAppPurchase
{
	public string ItemId;

	public string PurchaseId;

	public string ResponseData;

	public string ResponseSignature;
}

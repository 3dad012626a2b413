using UnityEngine;

public class IAPBuyButtonHandler : MonoBehaviour {
	
	public string ItemId;
	
	public tk2dTextMesh TitleTextMesh;
	public tk2dTextMesh PriceTextMesh;

	/// <summary>
	/// Passes ItemId unchanged to the shared InAppPurchasesManager instance, which handles the
	/// purchase.
	/// </summary>
	public void Buy() 
	{
		InAppPurchasesManager.Instance.PurchaseItem (ItemId);
	
	}
}

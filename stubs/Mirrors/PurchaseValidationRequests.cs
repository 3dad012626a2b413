// Stands in for the studio's backend client (Mirrors): store receipt validation. The server answers and refuses
// every receipt (IsPurchaseValid stays false).
public abstract class BasePurchaseValidationRequest<T> : MirrorsRequest<T> where T : BasePurchaseValidationRequest<T>
{
	public bool IsPurchaseValid;

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		IsPurchaseValid = false;
		return RequestResult.Succeeded;
	}
}

public class GooglePurchaseValidationRequest : BasePurchaseValidationRequest<GooglePurchaseValidationRequest>
{
	public void SetupRequest(string signature, string data)
	{
	}
}

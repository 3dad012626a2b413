/// <summary>
/// Asks to unlock the current progression gate for coins. Without enough coins the coin store
/// opens; it closes itself once the player holds the price, and the purchase is then tried again.
/// </summary>
public class UnlockGateNowPopup : View
{
	public tk2dTextMesh PriceText;

	private PurchasablesData.VirtualCurrencyPurchasable _cachedPurchasable;

	/// <summary>
	/// True once the gate was bought here, so the gate popup under this one can close too.
	/// </summary>
	public bool UnlockedGate { get; private set; }

	protected override void OnShow()
	{
		base.OnShow();
		UnlockedGate = false;
		_cachedPurchasable = Database.Instance.PurchasablesData.GetPurchasableById("UnlockGateNowSoftCurrency") as PurchasablesData.VirtualCurrencyPurchasable;
		PriceText.text = SellariaLocalization.Instance.GetFormattedInt(_cachedPurchasable.Price);
	}

	private void OnConfirmClicked()
	{
		if (!TryUnlock())
		{
			CoinStore coinStore = ViewManager.Instance.ShowView("GetCoinsMenu") as CoinStore;
			coinStore.CloseWhenHasEnoughCoins(_cachedPurchasable.Price);
			coinStore.OnClosed += OnCoinsStoreClosed;
		}
	}

	private void OnCoinsStoreClosed(View view)
	{
		view.OnClosed -= OnCoinsStoreClosed;
		TryUnlock();
	}

	/// <summary>
	/// Delivering the purchase unlocks the gate, and the map plays its gate-done sequence.
	/// </summary>
	private bool TryUnlock()
	{
		if (!PurchasesManager.Instance.Purchase(_cachedPurchasable, 1))
		{
			return false;
		}

		UnlockedGate = true;
		Close();
		return true;
	}
}

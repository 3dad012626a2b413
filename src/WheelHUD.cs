using UnityEngine;

/// <summary>
/// The wheel screen's overlay: the lives and coins boxes, the exit button and the paid respin
/// button shown once a reward is collected.
/// </summary>
public class WheelHUD : MonoBehaviour
{
	public enum TopMenuState
	{
		None,
		LifeAndCurrency
	}

	public NewLivesBox LifeContainer;
	public VirtualCurrencyBox VirtualCurrencyContainer;
	public GameObject ExitButton;
	public GameObject RespinButton;
	public tk2dTextMesh RespinPriceText;
	/// <summary>
	/// A coin purchasable delivering a wheel spin; without it no respin is offered.
	/// </summary>
	public string RespinPurchasableId = "WheelOfSmekRespin";

	private EaseInEaseOutAnimator _lifeAnimator;
	private EaseInEaseOutAnimator _currencyAnimator;
	private PurchasablesData.VirtualCurrencyPurchasable _respinPurchasable;

	private static WheelHUD sInstance;
	public static WheelHUD Instance
	{
		get { return sInstance; }
	}

	private void Awake()
	{
		sInstance = this;
		_lifeAnimator = LifeContainer.GetComponent<EaseInEaseOutAnimator>();
		_currencyAnimator = VirtualCurrencyContainer.GetComponent<EaseInEaseOutAnimator>();
		_respinPurchasable = Database.Instance.PurchasablesData.GetPurchasableById(RespinPurchasableId) as PurchasablesData.VirtualCurrencyPurchasable;
		ExitButton.SetActive(false);
		RespinButton.SetActive(false);
	}

	private void OnDestroy()
	{
		sInstance = null;
	}

	public void ShowExitButton()
	{
		ExitButton.SetActive(true);
	}

	public void HideExitButton()
	{
		ExitButton.SetActive(false);
	}

	public void ShowRespinButton()
	{
		if (_respinPurchasable != null)
		{
			RespinPriceText.text = SellariaLocalization.Instance.GetFormattedInt(_respinPurchasable.Price);
			RespinButton.SetActive(true);
		}
	}

	/// <summary>
	/// LifeAndCurrency brings both boxes in; None takes them out.
	/// </summary>
	public void ShowTopElements(TopMenuState state, bool immediate)
	{
		foreach (EaseInEaseOutAnimator animator in new EaseInEaseOutAnimator[] { _lifeAnimator, _currencyAnimator })
		{
			if (state == TopMenuState.LifeAndCurrency)
			{
				if (immediate) animator.Show(); else animator.EaseIn();
			}
			else
			{
				if (immediate) animator.Hide(); else animator.EaseOut();
			}
		}
	}

	private void OnExitClicked()
	{
		// The manager clears its instance when leaving, so a second tap does nothing.
		if (WheelOfSmekManager.Instance != null)
		{
			WheelOfSmekManager.Instance.Exit();
		}
	}

	/// <summary>
	/// Without enough coins the coin store opens; it closes itself once the player holds the price,
	/// and the purchase is then tried again.
	/// </summary>
	private void OnRespinClicked()
	{
		if (PurchasesManager.Instance.Purchase(_respinPurchasable, 1))
		{
			Respin();
		}
		else
		{
			CoinStore coinStore = ViewManager.Instance.ShowView("GetCoinsMenu") as CoinStore;
			coinStore.CloseWhenHasEnoughCoins(_respinPurchasable.Price);
			coinStore.OnClosed += OnCoinStoreClosed;
		}
	}

	private void OnCoinStoreClosed(View view)
	{
		view.OnClosed -= OnCoinStoreClosed;
		if (PurchasesManager.Instance.Purchase(_respinPurchasable, 1))
		{
			Respin();
		}
	}

	/// <summary>
	/// The purchase made the wheel available for a respin, so the manager can rebuild the wheel.
	/// </summary>
	private void Respin()
	{
		RespinButton.SetActive(false);
		if (WheelOfSmekManager.Instance != null)
		{
			WheelOfSmekManager.Instance.Respin();
		}
	}
}

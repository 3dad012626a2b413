/*
 * Store popup where the player spends virtual currency on lives: refilling missing lives, a
 * one-time life-pool extension, or unlimited lives, plus a way to ask friends for lives. Init
 * resolves the three purchasables once, OnShow sets labels and which buttons appear, and Update
 * recomputes prices and owned or greyed states every frame from the player profile. Each buy
 * method logs a purchase-started event once per opening, since Close resets the flags. On success
 * the menu closes without its close animation; on failure it opens GetCoinsMenu. Asking friends
 * may first pass through a profile-switch popup.
 */
using System;

public class BuyLivesMenu : View
{
	public tk2dTextMesh RefillPriceLabel;

	public UnityEngine.GameObject RefillButton;

	public UnityEngine.GameObject RefillCheck;

	public UnityEngine.GameObject RefillLifeButton;

	public UnityEngine.GameObject IncreaseLifePoolButton;

	public tk2dTextMesh LifePoolLabel;

	public tk2dTextMesh LifePoolPriceLabel;

	public UnityEngine.GameObject LifePoolButton;

	public UnityEngine.GameObject LifePoolCheck;

	public UnityEngine.GameObject LifePoolGreyedOutOverlay;

	public UnityEngine.GameObject GreyedOutOverlay;

	public UnityEngine.GameObject AskFriendsButton;

	public UnityEngine.GameObject AskFriendsGreyedOutOverlay;

	public UnityEngine.BoxCollider AskFriendsButtonCollider;

	public UnityEngine.GameObject UnlimitedLivesButton;

	public UnityEngine.GameObject UnlimitedLivesPriceButton;

	public UnityEngine.GameObject UnlimitedLivesCheck;

	public UnityEngine.GameObject UnlimitedLivesGreyedOutOverlay;

	public UnityEngine.BoxCollider UnlimitedLivesButtonCollider;

	public tk2dTextMesh UnlimitedLivesPriceLabel;

	public tk2dTextMesh UnlimitedLivesQuantityLabel;

	private UIAnimator _cachedUnlimitedAnimator;

	private PurchasablesData.VirtualCurrencyPurchasable _lifePurchasable;

	private PurchasablesData.VirtualCurrencyPurchasable _lifeExtensionPurchasable;

	private PurchasablesData.VirtualCurrencyPurchasable _unlimitedLivesPurchasable;

	private bool _lifeRefillPurchaseStarted;

	private bool _lifeExtendPurchaseStarted;

	private bool _unlimitedLivesPurchaseStarted;

	public override void Init(ViewManager menuManager)
	{
		base.Init(menuManager);
		// Cached so Update can toggle the animator every frame without a component lookup.
		_cachedUnlimitedAnimator = UnlimitedLivesButton.GetComponent<UIAnimator>();
		// These ids must resolve to VirtualCurrencyPurchasable entries, because the `as` casts
		// give null otherwise and OnShow and Update read Price from them directly.
		_lifePurchasable = Database.Instance.PurchasablesData.GetPurchasableById("RefillLife") as PurchasablesData.VirtualCurrencyPurchasable;
		_lifeExtensionPurchasable = Database.Instance.PurchasablesData.GetPurchasableById("LifeExtension") as PurchasablesData.VirtualCurrencyPurchasable;
		_unlimitedLivesPurchasable = Database.Instance.PurchasablesData.GetPurchasableById("UnlimitedLives") as PurchasablesData.VirtualCurrencyPurchasable;
	}

	protected override void OnShow()
	{
		int extendedMaxLivesOverride = Database.Instance.ABTestingData.ExtendedMaxLivesOverride;
		// -1 means no A/B override, so the profile value is shown instead; an override of 8 shows
		// 8.
		if (extendedMaxLivesOverride == -1)
		{
			extendedMaxLivesOverride = HomePlayerProfile.Instance.ExtendedMaxLives;
		}
		LifePoolLabel.text = "BuyLives_ExtendPool".Localize(extendedMaxLivesOverride);
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.StoreEnteredEvent(GetType().ToString()));
		// Minors never get the ask-friends button; other players see it greyed out and untappable
		// when it is unavailable.
		if (AppPersistentData.General.IsAgeMinor)
		{
			AskFriendsButton.SetActive(value: false);
		}
		else
		{
			// Players not linked to Facebook on the server still qualify, because
			// AskFriendsForLife first offers them the profile-switch popup; linked players also
			// need an active Facebook SDK session.
			bool canAskFriends = Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.LifeGifting) && (!ServerCommandManager.Instance.IsLoggedInFacebook() || global::Facebook.Unity.FB.IsLoggedIn);
			AskFriendsButtonCollider.enabled = canAskFriends;
			AskFriendsGreyedOutOverlay.SetActive(!canAskFriends);
		}
		UnlimitedLivesPriceLabel.text = _unlimitedLivesPurchasable.Price.ToString();
		// Quantity 0 or 1 uses the singular key and anything above 1 uses the plural key; both
		// receive the quantity.
		UnlimitedLivesQuantityLabel.text = ((_unlimitedLivesPurchasable.Item.Quantity <= 1) ? "Unlimited_Lives_Buy".Localize(_unlimitedLivesPurchasable.Item.Quantity) : "Unlimited_Lives_Buy_Multiple".Localize(_unlimitedLivesPurchasable.Item.Quantity));
		UnlimitedLivesButton.SetActive(Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.UnlimitedLives));
		// Uses the same feature flag as the unlimited-lives button above, so the layout matches
		// whether that button is shown.
		UpdateButtonPosition();
	}

	private void UpdateButtonPosition()
	{
		// Only y changes, and x and z are copied from the current position. With unlimited lives
		// the rows sit 140 units apart from 155 down to -125, leaving room for the extra button;
		// without it they spread out to about 164 apart.
		if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.UnlimitedLives))
		{
			RefillLifeButton.transform.localPosition = new UnityEngine.Vector3(RefillLifeButton.transform.localPosition.x, 155f, RefillLifeButton.transform.localPosition.z);
			IncreaseLifePoolButton.transform.localPosition = new UnityEngine.Vector3(IncreaseLifePoolButton.transform.localPosition.x, 15f, IncreaseLifePoolButton.transform.localPosition.z);
			AskFriendsButton.transform.localPosition = new UnityEngine.Vector3(AskFriendsButton.transform.localPosition.x, -125f, AskFriendsButton.transform.localPosition.z);
		}
		else
		{
			RefillLifeButton.transform.localPosition = new UnityEngine.Vector3(RefillLifeButton.transform.localPosition.x, 141.77f, RefillLifeButton.transform.localPosition.z);
			IncreaseLifePoolButton.transform.localPosition = new UnityEngine.Vector3(IncreaseLifePoolButton.transform.localPosition.x, -22.54f, IncreaseLifePoolButton.transform.localPosition.z);
			AskFriendsButton.transform.localPosition = new UnityEngine.Vector3(AskFriendsButton.transform.localPosition.x, -186.15f, AskFriendsButton.transform.localPosition.z);
		}
	}

	private void Update()
	{
		// Price scales with missing lives: a price of 10 with max 5 and 2 lives gives 30. At full
		// lives the result is 0, which shows the check and grey overlay and hides the buy button.
		int refillPrice = _lifePurchasable.Price * (HomePlayerProfile.Player.MaxLives - HomePlayerProfile.Player.Lives);
		RefillPriceLabel.text = SellariaLocalization.Instance.GetFormattedInt(refillPrice);
		RefillCheck.SetActive(refillPrice <= 0);
		GreyedOutOverlay.SetActive(refillPrice <= 0);
		RefillButton.SetActive(refillPrice > 0);
		LifePoolPriceLabel.text = SellariaLocalization.Instance.GetFormattedInt(_lifeExtensionPurchasable.Price);
		// The extension is one-time, so once MaxLivesExtended is set the check and overlay replace
		// the buy button.
		LifePoolCheck.SetActive(HomePlayerProfile.Player.MaxLivesExtended);
		LifePoolButton.SetActive(!HomePlayerProfile.Player.MaxLivesExtended);
		LifePoolGreyedOutOverlay.SetActive(HomePlayerProfile.Player.MaxLivesExtended);
		UnlimitedLivesCheck.SetActive(HomePlayerProfile.Player.UnlimitedLives);
		// Reads the check that was just set, so every unlimited-lives element follows
		// UnlimitedLives in the same frame. The collider is disabled while owned, so the button
		// cannot be tapped again.
		UnlimitedLivesPriceButton.SetActive(!UnlimitedLivesCheck.activeSelf);
		_cachedUnlimitedAnimator.enabled = !UnlimitedLivesCheck.activeSelf;
		UnlimitedLivesGreyedOutOverlay.SetActive(HomePlayerProfile.Player.UnlimitedLives);
		UnlimitedLivesButtonCollider.enabled = !UnlimitedLivesGreyedOutOverlay.activeSelf;
	}

	private void AskFriendsForLife()
	{
		// Linked players go straight to the ask popup; others see the profile-switch popup, and
		// the ask popup follows when it closes.
		if (ServerCommandManager.Instance.IsLoggedInFacebook())
		{
			DoAskFriendsForLife();
		}
		else
		{
			ViewManager.Instance.ShowView("PlayerProfileSwitchPopup", OnPlayerProfileSwitchPopupClosed);
		}
	}

	private void OnPlayerProfileSwitchPopupClosed(View view)
	{
		// Detaches first so the handler runs once per popup, and the ask popup then opens however
		// the switch popup was closed.
		view.OnClosed -= OnPlayerProfileSwitchPopupClosed;
		DoAskFriendsForLife();
	}

	private void DoAskFriendsForLife()
	{
		HomePlayerProfile.LifeGifting.ClearAskedFor(1.0);
		View view = ViewManager.Instance.ShowView("AskFriendsForLivesPopup");
		// When the ask popup closes, ShowLivesMenu unhooks itself and restores this menu's focus.
		view.OnClosed += ShowLivesMenu;
	}

	private void Refill()
	{
		// Retries in the same opening do not log another start event; Close clears the flag.
		if (!_lifeRefillPurchaseStarted)
		{
			_lifeRefillPurchaseStarted = true;
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PurchaseStartedEvent(_lifePurchasable));
		}
		// Clamped at 0 so surplus lives never give a negative quantity.
		int quantity = Math.Max(0, HomePlayerProfile.Player.MaxLives - HomePlayerProfile.Player.Lives);
		// True closes the menu with its close animation suppressed just for this call; false opens
		// the coin store instead.
		if (PurchasesManager.Instance.Purchase(_lifePurchasable, quantity))
		{
			_closeTransition.EnableAnimation(value: false);
			Close();
			_closeTransition.EnableAnimation(value: true);
			return;
		}
		// The lost-focus animation is off only while GetCoinsMenu opens, and the recover-focus
		// animation is armed for when this menu regains focus.
		_recoverFocusTransition.EnableAnimation(value: true);
		_lostFocusTransition.EnableAnimation(value: false);
		ViewManager.Instance.ShowView("GetCoinsMenu");
		_lostFocusTransition.EnableAnimation(value: true);
	}

	private void ExtendLifePool()
	{
		if (!_lifeExtendPurchaseStarted)
		{
			_lifeExtendPurchaseStarted = true;
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PurchaseStartedEvent(_lifeExtensionPurchasable));
		}
		if (!PurchasesManager.Instance.Purchase(_lifeExtensionPurchasable, 1))
		{
			_recoverFocusTransition.EnableAnimation(value: true);
			_lostFocusTransition.EnableAnimation(value: false);
			View view = ViewManager.Instance.ShowView("GetCoinsMenu");
			// Hooks the coin store's close so this menu recovers focus through ShowLivesMenu.
			view.OnClosed += ShowLivesMenu;
			_lostFocusTransition.EnableAnimation(value: true);
			return;
		}
		// The upgrade sound plays only after a successful extension.
		AudioController.Play("sfx_ui_lives_upgrade");
		_closeTransition.EnableAnimation(value: false);
		Close();
		_closeTransition.EnableAnimation(value: true);
	}

	private void OnExtendLifePoolCancelled()
	{
		// Arms the recover-focus animation before RecoverFocus so the return is animated.
		_recoverFocusTransition.EnableAnimation(value: true);
		RecoverFocus();
	}

	private void BuyUnlimitedLives()
	{
		if (!_unlimitedLivesPurchaseStarted)
		{
			_unlimitedLivesPurchaseStarted = true;
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PurchaseStartedEvent(_unlimitedLivesPurchasable));
		}
		if (!PurchasesManager.Instance.Purchase(_unlimitedLivesPurchasable, 1))
		{
			_recoverFocusTransition.EnableAnimation(value: true);
			_lostFocusTransition.EnableAnimation(value: false);
			ViewManager.Instance.ShowView("GetCoinsMenu");
			_lostFocusTransition.EnableAnimation(value: true);
			return;
		}
		_closeTransition.EnableAnimation(value: false);
		Close();
		_closeTransition.EnableAnimation(value: true);
	}

	private void ShowLivesMenu(View view)
	{
		// Unhooks itself so a view shown again later does not call back into this menu.
		view.OnClosed -= ShowLivesMenu;
		OnRecoverFocus();
	}

	private void OnOKClicked()
	{
		Close();
	}

	public override void Close()
	{
		// Resetting here lets the next opening log purchase-started events again.
		_lifeRefillPurchaseStarted = false;
		_lifeExtendPurchaseStarted = false;
		_unlimitedLivesPurchaseStarted = false;
		base.Close();
	}
}

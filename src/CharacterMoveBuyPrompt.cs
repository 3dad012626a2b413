using UnityEngine;

/// <summary>
/// HUD prompt, toggled by poking the character, that sells a full refill of the character's
/// special move for coins. Without enough coins the coin store opens.
/// </summary>
public class CharacterMoveBuyPrompt : MonoBehaviour
{
	public EaseInEaseOutAnimator Animator;
	public tk2dTextMesh PriceText;

	public EaseInEaseOutAnimator.States AnimatorState
	{
		get { return Animator.CurrentState; }
	}

	private PurchasablesData.VirtualCurrencyPurchasable Purchasable
	{
		get
		{
			// The refill the character in play names.
			return Database.Instance.PurchasablesData.GetPurchasableById(LevelManager.Instance.CurrentCharacter.SpecialMovePurchasableId) as PurchasablesData.VirtualCurrencyPurchasable;
		}
	}

	/// <summary>
	/// Only a hidden or hiding prompt eases in, so repeated calls do not restart the animation.
	/// </summary>
	public void Show()
	{
		if (AnimatorState == EaseInEaseOutAnimator.States.Hidden || AnimatorState == EaseInEaseOutAnimator.States.EasingOut)
		{
			PurchasablesData.VirtualCurrencyPurchasable purchasable = Purchasable;
			if (purchasable != null)
			{
				PriceText.text = SellariaLocalization.Instance.GetFormattedInt(purchasable.Price);
				PriceText.Commit();
			}
			Animator.EaseIn();
		}
	}

	public void Hide()
	{
		if (AnimatorState == EaseInEaseOutAnimator.States.Shown || AnimatorState == EaseInEaseOutAnimator.States.EasingIn)
		{
			Animator.EaseOut();
		}
	}

	private void OnBuyClicked()
	{
		PurchasablesData.VirtualCurrencyPurchasable purchasable = Purchasable;
		if (purchasable == null)
		{
			return;
		}

		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PurchaseStartedEvent(purchasable));
		if (PurchasesManager.Instance.Purchase(purchasable))
		{
			// The purchase refills the move; the meter comes back in place of the prompt.
			GameHUD.Instance.ShowPowerupsAndSpecialMovesMeter();
		}
		else
		{
			ViewManager.Instance.ShowView("GetCoinsMenu", null);
		}
	}
}

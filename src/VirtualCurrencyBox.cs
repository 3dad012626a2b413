using UnityEngine;

/// <summary>
/// Shows the player's coins, polling the profile every frame and touching the text only when the
/// amount changes. The top bars ease it in and out through its animator.
/// </summary>
[RequireComponent(typeof(EaseInEaseOutAnimator))]
public class VirtualCurrencyBox : MonoBehaviour
{
	public tk2dTextMesh AmountText;

	/// <summary>
	/// -1 never equals a real amount, so the first Update always writes the text.
	/// </summary>
	private int _previousAmount = -1;

	private void Update()
	{
		int amount = HomePlayerProfile.Player.VirtualCurrency;
		if (amount != _previousAmount)
		{
			AmountText.text = SellariaLocalization.Instance.GetFormattedInt(amount);
			_previousAmount = amount;
		}
	}

	public void BuyCoins()
	{
		if (ViewManager.Instance.CurrentView.Name != "GetCoinsMenu")
		{
			ViewManager.Instance.ShowView("GetCoinsMenu");
		}
	}
}

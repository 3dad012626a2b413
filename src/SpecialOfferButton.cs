/*
 * Button for special offers whose own active state follows the number of offers. Show and Hide
 * also tell MapScreen to activate or deactivate the special offer button, and their activeSelf
 * checks mean each change notifies once. Awake caches both text meshes and starts with the timer
 * and the button hidden.
 */
using UnityEngine;

public class SpecialOfferButton : MonoBehaviour
{
	public GameObject	Counter;
	public GameObject	Timer;

	private tk2dTextMesh	_cachedTimerTextMesh;
	private tk2dTextMesh	_cachedCounterTextMesh;

	private void Awake()
	{
		_cachedTimerTextMesh = Timer.GetComponent<tk2dTextMesh>();
		_cachedCounterTextMesh = Counter.GetComponentInChildren<tk2dTextMesh>();
		Timer.SetActive(false);
		Hide();
	}

	private void OnClick()
	{
		SpecialOfferMenu specialOfferMenu = ViewManager.Instance.ShowView("SpecialOfferMenu") as SpecialOfferMenu;
		specialOfferMenu.SetSpecialOffers(SpecialOffersManager.Instance.AvailableOffers);
	}

	public void SetCount(int count)
	{
		string text = SellariaLocalization.Instance.GetFormattedInt(count);

		if (_cachedCounterTextMesh.text != text)
		{
			_cachedCounterTextMesh.text = text;
		}

		if (count <= 0)
		{
			Hide();
		}
		else
		{
			// The counter badge appears only for two or more offers; a single offer shows the
			// button without a number.
			Counter.SetActive(count > 1);
			Show();
		}
	}

	public void SetTimerText(string text)
	{
		// A null or empty string hides the timer.
		Timer.SetActive(!string.IsNullOrEmpty(text));

		if (_cachedTimerTextMesh.text != text)
		{
			_cachedTimerTextMesh.text = text;
		}
	}

	private void Show()
	{
		if (!gameObject.activeSelf)
		{
			MapScreen.Instance.ActivateSpecialButton(MapScreen.SpecialButtonsIndex.SpecialOffer);
			gameObject.SetActive(true);
		}
	}

	private void Hide()
	{
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
			MapScreen.Instance.DeactivateSpecialButton(MapScreen.SpecialButtonsIndex.SpecialOffer);
		}
	}
}

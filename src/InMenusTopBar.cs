/*
 * Shows and hides the life and currency boxes of the menu top bar through their
 * EaseInEaseOutAnimator components. Awake stores the static Instance, caches both animators and
 * starts a coroutine that eases both in. ShowTopElements records the state and eases each box in
 * or out: Normal shows both, and Life or Currency shows only that box.
 */
using UnityEngine;

public class InMenusTopBar : MonoBehaviour {
	public enum TopMenuState
	{
		Normal,
		Life,
		Currency
	}
	public TopMenuState TopElementState {get; protected set;}
	public AnimationCurve InitialScaleCurve;
	public NewLivesBox LifeContainer;
	public VirtualCurrencyBox VirtualCurrencyContainer;


	EaseInEaseOutAnimator _lifeAnimator;
	EaseInEaseOutAnimator _currencyAnimator;


	public static InMenusTopBar Instance;


	void Awake () {
		Instance = this;
		TopElementState = TopMenuState.Normal;
		_lifeAnimator = LifeContainer.GetComponent<EaseInEaseOutAnimator>();
		_currencyAnimator = VirtualCurrencyContainer.GetComponent<EaseInEaseOutAnimator>();
		StartCoroutine("InitialPositioning");
	}


	private System.Collections.IEnumerator InitialPositioning()
	{
		// Waits a frame at a time while a loader is valid and its ratio is above 0.5. If no loader
		// is valid, both boxes ease in as soon as the coroutine starts.
		while (Loading.IsValid && Loading.Instance.LoadingAnimationRatio > 0.5)
			yield return null;

		_lifeAnimator.EaseIn();
		_currencyAnimator.EaseIn();
	}


	public void ShowTopElements(TopMenuState state) {
		TopElementState = state;

		switch (state)
		{
		case TopMenuState.Normal:
			_lifeAnimator.EaseIn();
			_currencyAnimator.EaseIn();
			break;
		case TopMenuState.Life:
			_lifeAnimator.EaseIn();
			_currencyAnimator.EaseOut();
			break;
		case TopMenuState.Currency:
			_lifeAnimator.EaseOut();
			_currencyAnimator.EaseIn();
			break;
		}
	}
}

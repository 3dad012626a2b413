using UnityEngine;

/// <summary>
/// The banner that celebrates a won level while the victory fanfare plays. It stays StayTime
/// seconds (real time, so a pause does not hold it) and then asks LevelManager to hide it, which
/// lets the level pass menu come up. A view opened on top of it delays that until it is closed.
/// </summary>
public class FeelingBoovieBanner : View
{
	public float StayTime = 2.5f;

	private float _elapsedTime;

	protected override void OnShow()
	{
		_elapsedTime = 0f;
		AudioController.Play("sfx_ui_popup");
	}

	void Update()
	{
		_elapsedTime += Time.unscaledDeltaTime;
		// Once closing, the banner is no longer the current view, so this asks only once.
		if (_elapsedTime >= StayTime && ViewManager.Instance.CurrentView == this)
		{
			LevelManager.Instance.HideFeelingBoovieBanner();
		}
	}
}

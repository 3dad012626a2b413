/*
 * Keeps a lives widget in step with the player profile. Each frame Update reads lives, max lives
 * and the unlimited flag and compares them with the values it saved on the previous frame. Only
 * when one of them changed does it rewrite the count text and pulse the heart. Timer strings are
 * assigned only when their formatted text differs from the last one written. Awake must run first
 * to cache the text meshes that every later write uses.
 */
using UnityEngine;
using System.Collections;

public class NewLivesBox : MonoBehaviour {

	public Color FilledColor;
	public Color UnfilledColor;

	public float UnfilledScaleX = 0.4f;
	public float UnfilledScaleY = 0.3f;

	public GameObject Chrono;
	public GameObject LifeAmount;
	public Transform HeartTransform;
	public tk2dSprite HeartSprite;
	public GameObject AddButton;
	public GameObject UnlimitedGo;
	public tk2dTextMesh UnlimitedChrono;
	public GameObject Stamp;

	/// <summary>
	/// The -1 sentinel means no frame has been seen yet, so the first Update always calls
	/// OnLivesChanged and the lives-gained sound is skipped on that first frame.
	/// </summary>
	private int _previousLives = -1;
	private int _previousMaxLives = -1;
	private tk2dTextMesh _cachedChronoText;
	private tk2dTextMesh _cachedLifeAmountText;
	private bool _previousUnlimitedLives = false;
	private string _previousFormattedTime;
	private string _previousFormattedUnlimitedTime;

	private View _buyLivesMenu = null;

	private void Awake()
	{
		_cachedLifeAmountText = LifeAmount.GetComponentInChildren<tk2dTextMesh>();
		_cachedChronoText = Chrono.GetComponent<tk2dTextMesh>();
	}

	private void Update()
	{
		int lives = HomePlayerProfile.Player.Lives;
		int maxLives = HomePlayerProfile.Player.MaxLives;
		bool unlimitedLives = HomePlayerProfile.Player.UnlimitedLives;
		// Refresh on change only: lives going from 3 to 4 rewrites the text and pulses the heart
		// once, not every frame.
		if(_previousUnlimitedLives != unlimitedLives || lives != _previousLives || maxLives != _previousMaxLives) 
		{
			OnLivesChanged();
		}

		// The countdown is written only while below the cap; at or above it, OnLivesChanged has
		// already put the full text in the same mesh.
		if(maxLives > lives)
		{
			string formattedTime = GetFormattedRemainingTime();
			if(_previousFormattedTime != formattedTime)
			{
				_cachedChronoText.text = _previousFormattedTime = formattedTime;
			}
		}

		// Gold heart when lives exceed the cap (for example 6 of 5) or lives are unlimited.
		if(lives > maxLives || HomePlayerProfile.Player.UnlimitedLives) 
		{
			HeartSprite.SetSprite("LifeGold");
		} 
		else
		{
			HeartSprite.SetSprite("life");
		}

		// Plays only on an increase seen between two real frames, never on the first frame.
		if(lives > _previousLives && _previousLives != -1)
		{
			AudioController.Play("sfx_ui_lives_get");
		}
		
		Stamp.SetActive(HomePlayerProfile.Player.MaxLivesExtended);
		LifeAmount.SetActive(!HomePlayerProfile.Player.UnlimitedLives);
		Chrono.SetActive(!HomePlayerProfile.Player.UnlimitedLives);
		UnlimitedGo.SetActive(HomePlayerProfile.Player.UnlimitedLives);

		if(HomePlayerProfile.Player.UnlimitedLives)
		{
			string formattedUnlimitedTime = GetFormattedUnlimitedRemainingTime();
			if(_previousFormattedUnlimitedTime != formattedUnlimitedTime)
			{
				UnlimitedChrono.text = _previousFormattedUnlimitedTime = formattedUnlimitedTime;
			}
		}

		// Saved after every comparison above, so the next frame compares against this frame's
		// values.
		_previousLives = lives;
		_previousMaxLives = maxLives;
		_previousUnlimitedLives = unlimitedLives;

		// The add button is only touched while the map is the current screen, and it is shown only
		// if the top view is the map itself, so any view opened over it hides the button.
		if(AddButton != null && 
			ViewManager.Instance != null && 
			ViewManager.Instance.CurrentScreen != null && 
			ViewManager.Instance.CurrentScreen.Name == "MapScreen")
		{
			AddButton.SetActive(ViewManager.Instance.CurrentView.Name == "MapScreen");
		}
	}

	private string GetFormattedRemainingTime()
	{
		System.TimeSpan time = LifeSystem.Instance.TimeLeftBeforeNextLife;

		// Minutes are not wrapped at 60: a TimeSpan of 1h 05m 07s has TotalMinutes 65 and prints
		// "65:07".
		return string.Format("{0:D2}:{1:D2}", (int)time.TotalMinutes, time.Seconds);
	}

	private string GetFormattedUnlimitedRemainingTime()
	{
		System.TimeSpan time = LifeSystem.Instance.TimeLeftOfUnlimitedLives;

		// Hours come from TotalHours, so 26h 03m 04s prints "26:03:04"; D1 only sets a minimum
		// width.
		return string.Format("{0:D1}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
	}

	private void OnLivesChanged()
	{
		_cachedLifeAmountText.text = SellariaLocalization.Instance.GetFormattedInt(HomePlayerProfile.Player.Lives);

		// At or above the cap the chrono shows the localized full text, and Update leaves it alone
		// because it writes the timer only while maxLives > lives.
		if(HomePlayerProfile.Player.MaxLives <= HomePlayerProfile.Player.Lives)
		{
			_cachedChronoText.text = SellariaLocalization.Instance.GetValue("Lifebox_Full_Text");
		}

		StartCoroutine(PulseHeartIcon());
	}

	/// <summary>
	/// Two beats, each growing from the current scale to 1.5 over about 0.1 s and shrinking back.
	/// Real time since startup is used, so it also runs while the time scale is zero. Vector3.Lerp
	/// clamps its factor, so a last step that pushes fraction past 1 still lands exactly on the
	/// target scale.
	/// </summary>
	private IEnumerator PulseHeartIcon()
	{
		const float _duration = 0.1f;
		float timeAtLastFrame = Time.realtimeSinceStartup;
		float timeAtCurrentFrame = 0.0f;
		float deltaTime = 0;
		int occurrence = 0;
		Vector3 heartStartScale = HeartTransform.localScale;
		Vector3 heartEndScale = new Vector3(1.5f, 1.5f, 1);

		for(int i = 0; i < 2; i++)
		{
			float fraction = 0;
			while(fraction < 1) 
			{
				yield return null;
				timeAtCurrentFrame = Time.realtimeSinceStartup;
				deltaTime = timeAtCurrentFrame - timeAtLastFrame;
				timeAtLastFrame = timeAtCurrentFrame;
				fraction += deltaTime / _duration;
				HeartTransform.localScale = Vector3.Lerp(heartStartScale, heartEndScale, fraction);
			}

			fraction = 0;
			while(fraction < 1) 
			{
				yield return null;
				timeAtCurrentFrame = Time.realtimeSinceStartup;
				deltaTime = timeAtCurrentFrame - timeAtLastFrame;
				timeAtLastFrame = timeAtCurrentFrame;
				fraction += deltaTime / _duration;
				HeartTransform.localScale = Vector3.Lerp(heartEndScale, heartStartScale, fraction);
			}

			occurrence++;
		}
	}

	public void BuyLives()
	{
		// A new menu is requested only if none was opened yet or the last one is inactive, so
		// repeated taps do not stack views.
		if(_buyLivesMenu == null || !_buyLivesMenu.gameObject.activeSelf)
		{
			_buyLivesMenu = ViewManager.Instance.ShowView("BuyLivesMenu");
		}
	}
}

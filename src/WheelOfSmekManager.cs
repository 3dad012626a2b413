/*
 * Runs a reward wheel scene. Awake draws a seeded set of rewards, caches child components, hides
 * everything that is revealed later and lays the slots and dots out in a circle around Center.
 * Start runs coroutines that bring in the character, reveal the slots and fade in the play button.
 * StartSpin picks a starting speed so that constant friction stops the wheel exactly on the
 * profile's target slot. Update moves the spin forward and highlights slots, and when the speed
 * reaches zero EndOfSpin chains the reward animations into CollectReward, which grants the item
 * and updates the profile. The static Instance is cleared by OnDestroy, Exit and Respin.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WheelOfSmekManager : MonoBehaviour
{
	public GameObject PlayButtonActivateVFX;
	public GameObject PlayButtonLoopVFX;
	public GameObject MainSlotPlayButton;
	public GameObject MainSlotBorder;
	public Material MainSlotBorderOnMaterial;
	public tk2dSprite MainSlotRewardSprite;
	public tk2dSprite MainSlotRaysSprite;
	public ParticleSystem RewardParticules;
	public tk2dTextMesh MainSlotRewardTextMesh;
	public tk2dTextMesh RewardTextMesh;
	public AnimationCurve MainSlotRewardPulseCurve;
	public AnimationCurve MainSlotPlayButtonPulseCurve;
	public GameObject RewardBackgroundVFX;
	public Animator SmekAnimator;
	public GameObject InMessageCenterGo;
	public Transform Center;
	public GameObject Selector;
	public GameObject DotsParent;
	public List<WheelOfSmekRewardSlot> Slots;
	public Camera UICamera;

	public int DotSpinOnFor = 3;
	public int DotSpinOffFor = 2;
	/// <summary>
	/// Number of off/on pairs that DotsOnReward flashes; the two times after it are in seconds.
	/// </summary>
	public int DotCollectFlashCount = 4;
	public float DotCollectFlashOnTime = 0.2f;
	public float DotCollectFlashOffTime = 0.15f;
	public float DotAfterCollectChangeTime = 0.5f;

	public float MaxRaysAlpha = 0.25f;
	/// <summary>
	/// Friction is a linear deceleration: the spin speed drops by Friction every second, so a speed
	/// v covers v*v/(2*Friction) before stopping.
	/// </summary>
	public float InitialSpinSpeed = 20.0f;
	/// <summary>
	/// Spin distance between two neighbouring slots; spin distance divided by this gives how many
	/// slots have been passed.
	/// </summary>
	public float DistanceBetweenSlots = 1.0f;
	public float Friction = 0.1f;
    /// <summary>
    /// Seconds after the reward is given before Update calls Exit on its own; any value of zero or
    /// below turns this off.
    /// </summary>
    public float TimeBeforeAutomaticLeave = -1;


    private MeshRenderer _cachedMainSlotBorderMeshRenderer;

	/// <summary>
	/// Time.time when CollectReward ran; zero means no reward yet, and Exit and Respin reset it so
	/// the automatic leave cannot fire again.
	/// </summary>
	private float _timeAtRewardGiven;
    private BoovMoodManager MoodManager;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, Exit and Respin.
    /// </summary>
    private static WheelOfSmekManager sInstance;
	public static WheelOfSmekManager Instance
	{
		get { return sInstance; }
	}

    /// <summary>
    /// Used by GetRewardsSelection to give each category at least one slot; Unknown rewards can
    /// only come from the fallback draw.
    /// </summary>
    enum WheelRewardCategory
    {
        Unknown,
        Lives,
        Coins,
        PowerUps,
        CharacterMove
    }
	
	void Awake ()
	{
		sInstance = this;

		// Must run before RevealRewards and StartSpin, which index this list; it reads
		// Slots.Count, so Slots must be assigned.
		_rewardSelection = GetRewardsSelection();

		_cachedSelectorTransform = Selector.transform;
		_cachedDots = DotsParent.GetComponentsInChildren<tk2dSprite>();
		_cachedDotsVFX = DotsParent.GetComponentsInChildren<ParticleSystem>(true);
		_cachedInMessageCenterAnimators = InMessageCenterGo.GetComponentsInChildren<EaseInEaseOutAnimator>(true);
		_cachedMainSlotRewardTransform = MainSlotRewardSprite.gameObject.transform;
		_cachedMainSlotBorderTransform = MainSlotBorder.transform;
		_cachedMainSlotBorderMeshRenderer = MainSlotBorder.GetComponent<MeshRenderer>();
		_cachedPlayButtonSprite = MainSlotPlayButton.GetComponent<tk2dSprite>();
		_cachedPlayButtonTransform = MainSlotPlayButton.transform;
		_cachedPlayButtonCollider = MainSlotPlayButton.GetComponent<Collider>();
		// The play button starts unclickable and fully transparent; RevealPlayButton enables it
		// and fades it in.
		_cachedPlayButtonCollider.enabled = false;
		_cachedPlayButtonSprite.color = new Color(_cachedPlayButtonSprite.color.r, _cachedPlayButtonSprite.color.g, _cachedPlayButtonSprite.color.b, 0);

		// Whole dots per slot, e.g. 24 dots and 8 slots give 3; any leftover dots are never lit by
		// SetSelectorPosition.
		_dotsBySlot = Mathf.FloorToInt(_cachedDots.Length / (float)Slots.Count);

		MainSlotRewardSprite.gameObject.SetActive(false);
		MainSlotRewardTextMesh.gameObject.SetActive(false);
		RewardTextMesh.gameObject.SetActive(false);
		RewardParticules.gameObject.SetActive(false);
		RewardBackgroundVFX.SetActive(false);
		SmekAnimator.gameObject.SetActive(false);
		MainSlotRaysSprite.gameObject.SetActive(false);

		PlayButtonLoopVFX.SetActive(false);
		PlayButtonActivateVFX.SetActive(false);
	
		InMessageCenterGo.SetActive(false);
		Selector.SetActive(false);

        if(MoodManager == null)
        {
            MoodManager = GetComponent<BoovMoodManager>();
        }
        if(MoodManager != null)
        {
            // The mood manager asks this object for the mood through this delegate instead of
            // holding its own state.
            MoodManager.GetWantedMood = GetWantedMood;

        }
		// Needs _cachedDots, which is filled above.
		RepositionElements();

		BlurController.SetBlurChannel(BlurController.Channel.WheelCamera);
	}
	
	private void OnDestroy()
	{
		sInstance = null;
	}
	
	private void Start ()
	{
		// Zero tells GetWantedMood that no staff hit has happened.
		_staffHitHeatTS = 0;
		// Both coroutines run side by side: the character appears after 1 s and the slots start
		// appearing after 2 s.
		StartCoroutine(SmekEntrance());
		StartCoroutine(RevealRewards());
		BundleManager.UpdateAllLoadedMaterial(null);
	}
	
	public void Respin()
	{
		// Clearing the timestamp keeps Update from calling Exit while the scene is re-entered.
		_timeAtRewardGiven = 0;
		sInstance = null;
		GameFlowManager.Instance.EnterWheelOfSmek();
	}
	
	public void Exit()
	{
		_timeAtRewardGiven = 0;
		
		// The "back before start" event is logged only when the player leaves without spinning.
		if(!_spinStarted)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.WheelOfSmekFlowEvent(Analytics.WheelOfSmekFlowEvent.FlowPoints.WheelBackBeforeStart, false));		
		}

		SmekAnimator.SetTrigger("Trigger_Exit");
		sInstance = null;
		GameFlowManager.Instance.ExitWheelOfSmek();
	}

    /// <summary>
    /// Priority order: a recent staff hit, then the victory state (Orange), then either poke state
    /// (Red), otherwise Normal.
    /// </summary>
    protected BoovMoodManager.BoovMoodInfo GetWantedMood()
    {
        BoovMoodManager.BoovMoodInfo moodInfo = new BoovMoodManager.BoovMoodInfo();
        moodInfo.Mood = BoovMoodManager.BoovMoods.Normal;

        // nameHash is compared against hashes of full "Base Layer." state paths, so the state
        // names below must keep that prefix.
        int hash = SmekAnimator.GetCurrentAnimatorStateInfo(0).nameHash;
        // A staff hit shows Red for 0.75 s, then Yellow until 4 s have passed; zero means no hit
        // yet.
        if (_staffHitHeatTS != 0 && Time.timeSinceLevelLoad - _staffHitHeatTS < 4)
        {
            moodInfo.Mood = (Time.timeSinceLevelLoad - _staffHitHeatTS < 0.75f) ? BoovMoodManager.BoovMoods.Red : BoovMoodManager.BoovMoods.Yellow;
        }
        else if (hash == Animator.StringToHash("Base Layer.Smek_Victory"))
        {
            moodInfo.Mood = BoovMoodManager.BoovMoods.Orange;
        }
		else if(hash == Animator.StringToHash("Base Layer.Smek_Poke_Head") || hash == Animator.StringToHash("Base Layer.Smek_Poke_Belly"))
		{
			moodInfo.Mood = BoovMoodManager.BoovMoods.Red;
		}

        return moodInfo;
    }



    /// <summary>
    /// Pokes only start from the standing state, so they never cut into the dance, victory or other
    /// animations.
    /// </summary>
    protected bool CanPlayPokeAnim()
    {
        return SmekAnimator != null && SmekAnimator.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Smek_Stand");
    }

    protected void PokeBelly()
    {
        if (CanPlayPokeAnim())
        {
            SmekAnimator.SetTrigger("Trigger_PokeBelly");
        }
    }

    protected void PokeHead()
    {
        if (CanPlayPokeAnim())
        {
            SmekAnimator.SetTrigger("Trigger_PokeHead");
        }
    }

    public void SetHitOnHeadWithStaff()
    {
        // Read by GetWantedMood to colour the mood for the next 4 s.
        _staffHitHeatTS = Time.timeSinceLevelLoad;
    }


	private IEnumerator SmekEntrance ()
	{
		yield return new WaitForSeconds(1.0f);
		SmekAnimator.gameObject.SetActive(true);
	}
	
	private IEnumerator RevealRewards ()
	{
		yield return new WaitForSeconds(2.0f);

		for(int i = 0; i < Slots.Count; ++i)
		{
			// Slots that have no reward in the selection are deactivated; revealed slots appear
			// 0.1 s apart.
			if(i < _rewardSelection.Count)
			{
				ConfigureSlot(Slots[i], _rewardSelection[i]);
				Slots[i].Reveal();
				yield return new WaitForSeconds(0.1f);
			}
			else
			{
				Slots[i].gameObject.SetActive(false);
			}
		}
	
		// The play button is revealed only after the last slot has appeared.
		StartCoroutine(RevealPlayButton());
	}
	
	private IEnumerator RevealPlayButton ()
	{
		yield return new WaitForSeconds(0.25f);

		WheelHUD.Instance.ShowExitButton();

		_cachedPlayButtonCollider.enabled = true;
		PlayButtonLoopVFX.SetActive(true);

		float cumulatedTime = 0;
		// The Lerp factor is the time elapsed since the fade began, and Lerp clamps it at 1, so
		// alpha reaches 1 and the loop ends within about one second.
		while(_cachedPlayButtonSprite.color.a < 1.0f)
		{
			Color color = _cachedPlayButtonSprite.color;
			float alpha = Mathf.Lerp(color.a, 1.0f, cumulatedTime);
			_cachedPlayButtonSprite.color = new Color(_cachedPlayButtonSprite.color.r, _cachedPlayButtonSprite.color.g, _cachedPlayButtonSprite.color.b, alpha);
			
			cumulatedTime += Time.deltaTime;
			yield return null;
		}
	}

	private void StartSpin ()
	{
		// v/F is the time needed to stop, and the next line turns it into the stopping distance
		// F*t*t/2. With speed 20 and friction 0.1 that is 200 s and 2000 units, so with unit slot
		// spacing and 8 rewards the wheel would stop on slot 2000 % 8 = 0.
		float distanceTravelledWithoutImpulse = InitialSpinSpeed / Friction;
		float distanceTravelledSomewhere = Friction * Mathf.Pow(distanceTravelledWithoutImpulse, 2) / 2;
		
		int equivalentSlotIndexAtStart = Mathf.FloorToInt(distanceTravelledSomewhere / DistanceBetweenSlots) % _rewardSelection.Count;

		_spinStarted = true;

		_cachedMainSlotBorderMeshRenderer.material = MainSlotBorderOnMaterial;

		PlayButtonActivateVFX.SetActive(true);
		PlayButtonLoopVFX.SetActive(false);

		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.WheelOfSmekFlowEvent(Analytics.WheelOfSmekFlowEvent.FlowPoints.WheelStarted, HomePlayerProfile.WheelOfSmek.FirstTimeStarted));
		HomePlayerProfile.WheelOfSmek.FirstTimeStarted = false;

		// A negative TargetSlot in the profile means no target has been chosen yet; it is handled
		// further down.
		_targetSlotIndex = Mathf.Min(Slots.Count - 1, HomePlayerProfile.WheelOfSmek.TargetSlot);
		for(int i = 0; i < Slots.Count; ++i)
		{
			Slots[i].Selected = false;
		}

		SmekAnimator.SetTrigger("Trigger_Dance");
		WheelHUD.Instance.HideExitButton();
		MainSlotPlayButton.SetActive(false);
		MainSlotRewardSprite.gameObject.SetActive(true);
		MainSlotRewardTextMesh.gameObject.SetActive(true);
		Selector.SetActive(true);
		// The selector starts on slot 0 because the spin distance starts at zero.
		SetSelectorPosition(0);

		if(_targetSlotIndex < 0)
		{
			// A random target is saved in the profile, so the same slot is used if the spin is run
			// again from this profile.
			_targetSlotIndex = Random.Range(0, Slots.Count);
			HomePlayerProfile.WheelOfSmek.TargetSlot = _targetSlotIndex;
		}

		int startToTargetDistance = _targetSlotIndex - equivalentSlotIndexAtStart;
		// Wraps the slot difference forward, e.g. target 2 and natural stop 6 with 8 slots give -4
		// + 8 = 4 extra slots.
		if(startToTargetDistance < 0)
		{
			startToTargetDistance += Slots.Count;
		}
		
		float additionalDistance = startToTargetDistance * DistanceBetweenSlots;

		// The reward text is set now but stays hidden until EndOfSpin fades it in.
		ConfigureRewardText(_rewardSelection[_targetSlotIndex]);

		_targetSpinDistance = distanceTravelledSomewhere + additionalDistance;
		// sqrt(2d/F)*F equals sqrt(2dF), the speed that linear friction F brings to rest after
		// exactly d. With d = 2005 and F = 0.1 that is about 20.02, just above the 20 that stops
		// at 2000.
		_currentSpinSpeed = Mathf.Sqrt(_targetSpinDistance*2.0f/Friction) * Friction;

		// -1 makes the first spin frame select a slot without deselecting any.
		_currentSlotIndex = -1;
	}

	private void Update ()
	{
		// Idle animations run only before the wheel has moved, with a 0.5% chance each frame while
		// standing.
		if(_cumulatedSpinDistance == 0)
		{
			if(SmekAnimator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Smek_Stand"))
			{
				if(Random.Range(0.0f, 1.0f) < 0.005f)
				{
					SmekAnimator.SetTrigger(string.Format("Trigger_Idle0{0}", Random.Range(1, 2)));
				}
			}
		}

		if(MainSlotPlayButton.activeSelf)
		{
			// Evaluated at Time.time, so the button keeps pulsing for as long as it is active.
			float playButtonPulse = MainSlotPlayButtonPulseCurve.Evaluate(Time.time);
			_cachedPlayButtonTransform.localScale = new Vector3(playButtonPulse, playButtonPulse, 1.0f);
		}

		if(_currentSpinSpeed > 0)
		{
			// The clamp keeps the final step from passing the target distance, so the wheel stops
			// on the target slot.
			_cumulatedSpinDistance = System.Math.Min(_targetSpinDistance, _cumulatedSpinDistance + Time.deltaTime * _currentSpinSpeed);

			int slotTravelledCount = Mathf.FloorToInt(_cumulatedSpinDistance / DistanceBetweenSlots);
			// E.g. at distance 2005 with 8 rewards, 2005 % 8 = 5, the target chosen in StartSpin.
			int slotIndex = slotTravelledCount % _rewardSelection.Count;
			if(_currentSlotIndex != slotIndex)
			{
				if(_currentSlotIndex >= 0)
				{
					Slots[_currentSlotIndex].Selected = false;
				}
				
				_currentSlotIndex = slotIndex;
				Slots[_currentSlotIndex].Selected = true;
				if(MainSlotRewardTextMesh.text != Slots[_currentSlotIndex].QuantityText)
				{
                    MainSlotRewardTextMesh.text = Slots[_currentSlotIndex].QuantityText;				
				}

				MainSlotRewardSprite.SetSprite(Slots[_currentSlotIndex].Icon);
				
				SetSelectorPosition(slotTravelledCount % Slots.Count);
				
				// The reward icon pulse restarts each time a new slot is highlighted.
				_mainSlotPulseTime = 0;
			}
			else
			{
				_mainSlotPulseTime += Time.deltaTime;
			}

			_cachedMainSlotRewardTransform.localScale = Vector3.one * MainSlotRewardPulseCurve.Evaluate(_mainSlotPulseTime);

			// Speed is set to exactly zero once it runs out, so the speed > 0 check fails from
			// then on and EndOfSpin starts only once.
			_currentSpinSpeed -= Time.deltaTime * Friction;
			if(_currentSpinSpeed <= 0)
			{
				_currentSpinSpeed = 0;
				StartCoroutine(EndOfSpin());
			}
		}

		// Runs only after a reward has been given and when a positive delay is set.
		if(TimeBeforeAutomaticLeave > 0 && _timeAtRewardGiven > 0 && Time.time - _timeAtRewardGiven >= TimeBeforeAutomaticLeave)
		{
			Exit();
		}
	}
	
	/// <summary>
	/// Timeline: after 0.01 s the reward effects and dot flashing start; 2 s later the slots hide;
	/// after 0.2 s more the selector goes and the zoom and icon move start; 0.5 s after that the
	/// rays and text fade in. The reward is given only once the text is fully opaque.
	/// </summary>
	private IEnumerator EndOfSpin ()
	{
		SmekAnimator.SetTrigger("Trigger_SpinCompleted");

		WheelHUD.Instance.ShowTopElements(WheelHUD.TopMenuState.LifeAndCurrency, false);

		yield return new WaitForSeconds(0.01f);
		
		RewardBackgroundVFX.SetActive(true);
		RewardParticules.gameObject.SetActive(true);

		StartCoroutine(DotsOnReward());

		yield return new WaitForSeconds(2.0f);

		for(int i = 0; i < Slots.Count; ++i)
		{
			Slots[i].Hide();
		}

		MainSlotRewardTextMesh.text = string.Empty;

		yield return new WaitForSeconds(0.2f);

		Selector.SetActive(false);
	
		StartCoroutine(EndOfSpinCenterZoom());
		StartCoroutine(EndOfSpinRewardIconTranslation());
		
		yield return new WaitForSeconds(0.5f);

		StartCoroutine(EndOfSpinShowRays());
		
		RewardTextMesh.color = new Color(RewardTextMesh.color.r, RewardTextMesh.color.g, RewardTextMesh.color.b, 0);
		RewardTextMesh.gameObject.SetActive(true);
		while(RewardTextMesh.color.a < 1.0f)
		{
			// Alpha rises by 2 per second, so the fade takes about 0.5 s.
			float updatedAlpha = System.Math.Min(1.0f, RewardTextMesh.color.a + 2*Time.deltaTime);
			RewardTextMesh.color = new Color(RewardTextMesh.color.r, RewardTextMesh.color.g, RewardTextMesh.color.b, updatedAlpha);
			
			yield return null;
		}

		CollectReward();
	}
	
	private IEnumerator EndOfSpinCenterZoom ()
	{
		// Grows the border by 3 per second up to 2.1, e.g. about 0.37 s from scale 1, then hides
		// it and turns on the dot effects.
		while(_cachedMainSlotBorderTransform.transform.localScale.x < 2.1f)
		{
			float updatedScale = System.Math.Min(2.1f, _cachedMainSlotBorderTransform.transform.localScale.x + Time.deltaTime * 3.0f);
			_cachedMainSlotBorderTransform.transform.localScale = new Vector3(updatedScale, updatedScale, 1);
			
			yield return null;
		}
		
		MainSlotBorder.SetActive(false);

		for(int i = 0; i < _cachedDotsVFX.Length; ++i)
		{
			_cachedDotsVFX[i].gameObject.SetActive(true);
		}
	}
	
	private IEnumerator EndOfSpinRewardIconTranslation ()
	{
		Vector3 initialLocation = _cachedMainSlotRewardTransform.localPosition;
		// Moves the icon 85 units up at 200 units per second, which takes about 0.43 s.
		float yToReach = initialLocation.y + 85;

		while(_cachedMainSlotRewardTransform.localPosition.y < yToReach)
		{
			float updatedY = System.Math.Min(yToReach, _cachedMainSlotRewardTransform.localPosition.y + 200.0f * Time.deltaTime);
			_cachedMainSlotRewardTransform.localPosition = new Vector3(_cachedMainSlotRewardTransform.localPosition.x, updatedY, _cachedMainSlotRewardTransform.localPosition.z);
			
			yield return null;
		}
	}
	
	private IEnumerator EndOfSpinShowRays ()
	{
		MainSlotRaysSprite.color = new Color(MainSlotRaysSprite.color.r, MainSlotRaysSprite.color.g, MainSlotRaysSprite.color.b, 0);
		MainSlotRaysSprite.gameObject.SetActive(true);

		while(MainSlotRaysSprite.color.a < MaxRaysAlpha)
		{
			// Lerp only approaches the target, so alpha snaps to MaxRaysAlpha once it is within
			// 0.02; without the snap the loop could run for a very long time.
			MainSlotRaysSprite.color = new Color(MainSlotRaysSprite.color.r, MainSlotRaysSprite.color.g, MainSlotRaysSprite.color.b, MainSlotRaysSprite.color.a > MaxRaysAlpha - 0.02f ? MaxRaysAlpha : Mathf.Lerp(MainSlotRaysSprite.color.a, MaxRaysAlpha, 4 * Time.deltaTime));
			yield return null;
		}
	}
	
	private IEnumerator DotsOnReward ()
	{
		yield return new WaitForSeconds(0.25f);

		int flashStepCount = DotCollectFlashCount*2;

		for(int s = 0; s < flashStepCount; ++s)
		{
			// Even steps turn the dots off and odd steps turn them on, so a count of 4 gives 8
			// steps ending lit, taking 4 * (0.2 + 0.15) = 1.4 s with the default times.
			bool on = s % 2 == 1;
			string toggleSpriteName = on ? "Dot_On01" : "Dot_Off01";
			for(int i = 0; i < _cachedDots.Length; ++i)
			{
				_cachedDots[i].SetSprite(toggleSpriteName);
			}
			yield return new WaitForSeconds(on ? DotCollectFlashOnTime : DotCollectFlashOffTime);
		}
		
		StartCoroutine(DotsAfterReward());
	}

	private IEnumerator DotsAfterReward ()
	{
		yield return new WaitForSeconds(1.1f);

		// The loop never exits on its own: each dot randomly switches on or off every
		// DotAfterCollectChangeTime seconds.
		while(true)
		{
			for(int i = 0; i < _cachedDots.Length; ++i)
			{
				tk2dSprite dot = _cachedDots[i];

				string toggleSpriteName = Random.value < 0.5f ? "Dot_Off01" : "Dot_On01";
				if(dot.CurrentSprite.name != toggleSpriteName)
				{
					dot.SetSprite(toggleSpriteName);
				}
			}

			yield return new WaitForSeconds(DotAfterCollectChangeTime);
		}
	}

	private void SetSelectorPosition (int slotIndex)
	{
		// E.g. slot 3 of 8 gives 135 degrees, negated so the selector turns clockwise like the
		// layout; with 3 dots per slot it lights dots 9 to 11.
		float rotation = (slotIndex / (float)Slots.Count) * 360;
		int indexStart = slotIndex * _dotsBySlot;
		int indexEnd = indexStart + _dotsBySlot - 1;
		
		_cachedSelectorTransform.localEulerAngles = new Vector3(0, 0, -rotation);
		
		for(int i = 0; i < _cachedDots.Length; ++i)
		{
			tk2dSprite dot = _cachedDots[i];
			
			string toggleSpriteName = i >= indexStart && i <= indexEnd ? "Dot_On01" : "Dot_Off01";
			// Only changes sprites that differ, to avoid needless SetSprite calls.
			if(dot.CurrentSprite.name != toggleSpriteName)
			{
				dot.SetSprite(toggleSpriteName);
			}
		}
	}
	
	private void RepositionElements ()
	{
		// The distances of the first slot and the first dot from Center, as placed in the scene,
		// become the radii for all of them.
		float slotDistanceToCenter = Vector2.Distance((Vector2)Slots[0].transform.position, (Vector2)Center.position);
		float dotDistanceToCenter = Vector2.Distance((Vector2)_cachedDots[0].transform.position, (Vector2)Center.position);
		
		float slotAngle = 360.0f / Slots.Count;
		float dotAngle = 360.0f / _cachedDots.Length;
		float dotCenterAdjust = slotAngle / 2.0f; // Adjust angle so the dots included in the selector are centered with the selector
		
		for(int i = 0; i < Slots.Count; ++i)
		{
			Slots[i].transform.position = Center.position + (GetVectorForAngle(i * slotAngle).normalized * slotDistanceToCenter);
		}
		
		for(int i = 0; i < _cachedDots.Length; ++i)
		{
			// Dot i sits at (i + 0.5) * dotAngle - slotAngle / 2. With 8 slots and 24 dots that
			// puts dots 0, 1 and 2 at -15, 0 and 15 degrees, centred on slot 0.
			_cachedDots[i].transform.position = Center.position + (GetVectorForAngle((i + 0.5f) * dotAngle - dotCenterAdjust).normalized * dotDistanceToCenter);
		}
	}
	
	private Vector3 GetVectorForAngle (float angle)
	{
		// 0.017453292 is pi/180. Angle 0 points up and 90 points right, so angles grow clockwise.
		float radianAngle = (-angle + 90.0f) * 0.017453292f; // Reverse and rotate to top
		return new Vector3(Mathf.Cos(radianAngle), Mathf.Sin(radianAngle), 0);
	}
	
	private void CollectReward ()
	{
		RewardablesData.GivableItem rewardEarned = Database.Instance.RewardablesData.GetGivableItemByName(_rewardSelection[_targetSlotIndex].LinkedGivableId);
		
		// The message center panel opens when the reward goes beyond what the player can hold:
		// lives past MaxLives, or a move whose ratio is already 1. The reward is still given
		// further down.
		if((rewardEarned.ItemType == RewardablesData.GivableItem.Type.Life && HomePlayerProfile.Player.Lives + rewardEarned.Amount > HomePlayerProfile.Player.MaxLives) ||
		   (rewardEarned.ItemType == RewardablesData.GivableItem.Type.OhBoovMove && HomePlayerProfile.BoovMoves.GetBoovMoveRatio(Character.kOhSpecialAbility) >= 1.0f) ||
		   (rewardEarned.ItemType == RewardablesData.GivableItem.Type.TipBoovMove && HomePlayerProfile.BoovMoves.GetBoovMoveRatio(Character.kTipSpecialAbility) >= 1.0f) ||
		   (rewardEarned.ItemType == RewardablesData.GivableItem.Type.SmekBoovMove && HomePlayerProfile.BoovMoves.GetBoovMoveRatio(Character.kSmekSpecialAbility) >= 1.0f) ||
		   (rewardEarned.ItemType == RewardablesData.GivableItem.Type.LucyBoovMove && HomePlayerProfile.BoovMoves.GetBoovMoveRatio(Character.kLucySpecialAbility) >= 1.0f) ||
		    (rewardEarned.ItemType == RewardablesData.GivableItem.Type.PigBoovMove && HomePlayerProfile.BoovMoves.GetBoovMoveRatio(Character.kPigSpecialAbility) >= 1.0f))
		{
			InMessageCenterGo.SetActive(true);

			for(int i = 0; i < _cachedInMessageCenterAnimators.Length; ++i)
			{
				_cachedInMessageCenterAnimators[i].EaseIn();
			}
		}

        // The profile is updated before the reward is given: the first respin is marked done, the
        // stored selection is invalidated and the wheel is marked unavailable.
        if (HomePlayerProfile.WheelOfSmek.HasPendingRespin && !HomePlayerProfile.WheelOfSmek.FirstRespinCompleted)
            HomePlayerProfile.WheelOfSmek.SetFirstRespinCompleted();
        HomePlayerProfile.WheelOfSmek.InvalidateRewardSelection();

        HomePlayerProfile.WheelOfSmek.SetAsUnavailable();

		RewardSystemLib.Give(rewardEarned);
			
		// Starts the timer for the automatic leave in Update.
		_timeAtRewardGiven = Time.time;

		WheelHUD.Instance.ShowRespinButton();
		WheelHUD.Instance.ShowExitButton();
	}
	
	private List<WheelOfSmekData.Reward> GetRewardsSelection ()
	{
		List<WheelOfSmekData.Reward> rewards = new List<WheelOfSmekData.Reward>();

        WeightedRandomizer<WheelOfSmekData.Reward> fallbackRandomizer = new WeightedRandomizer<WheelOfSmekData.Reward>();
		Dictionary<WheelRewardCategory,WeightedRandomizer<WheelOfSmekData.Reward>> categoryRandomizer = new Dictionary<WheelRewardCategory, WeightedRandomizer<WheelOfSmekData.Reward>>();

		// The global Random seed is saved here and restored at the end, so the fixed seed does not
		// carry over into the rest of the game.
		int previousSeed = UnityEngine.Random.seed;
		++UnityEngine.Random.seed;

        // A seed stored in the profile reproduces the same selection when the wheel is entered
        // again; otherwise the current seed is stored for next time.
        if (HomePlayerProfile.WheelOfSmek.RewardSelectionSeed != -1)
            UnityEngine.Random.seed = HomePlayerProfile.WheelOfSmek.RewardSelectionSeed;
        else
            HomePlayerProfile.WheelOfSmek.RewardSelectionSeed = UnityEngine.Random.seed;

        for (int i = 0; i < Database.Instance.WheelOfSmekData.Rewards.Count; ++i)
        {
            WheelOfSmekData.Reward reward = Database.Instance.WheelOfSmekData.Rewards[i];
            // Rewards with a weight of zero or less, or whose givable item is missing or locked,
            // never appear.
            if (reward.GetContextualWeight() <= 0)
                continue;

            RewardablesData.GivableItem givable = Database.Instance.RewardablesData.GetGivableItemByName(reward.LinkedGivableId);
            if (givable == null || !RewardSystemLib.ItemIsUnlocked(givable))
                continue;

            // Every eligible reward goes into the fallback pool, and into its category pool when
            // the category is known.
            fallbackRandomizer.AddValue(reward, reward.GetContextualWeight());
            WheelRewardCategory category = GetGivableWheelRewardCategory(givable);
            if(category != WheelRewardCategory.Unknown)
            {
                WeightedRandomizer<WheelOfSmekData.Reward> typeRandomizer;
                if(!categoryRandomizer.TryGetValue(category, out typeRandomizer))
                {
                    typeRandomizer = new WeightedRandomizer<WheelOfSmekData.Reward>();
                    categoryRandomizer.Add(category, typeRandomizer);
                }

                typeRandomizer.AddValue(reward, reward.GetContextualWeight());
            }
        }

        // make sure we have a varieties of categories
        foreach(var categoryPair in categoryRandomizer)
        {
            if(categoryPair.Key != WheelRewardCategory.Unknown)
            {
                // Each category adds one pick at a random position (Range's upper bound is
                // exclusive, so Count + 1 allows the end). The loop stops once every slot is
                // filled.
                rewards.Insert(UnityEngine.Random.Range(0, rewards.Count + 1), categoryPair.Value.GetRandomValue());

                if(rewards.Count == Slots.Count)
                {
                    break;
                }
            }
        }

        // The remaining slots are filled from the fallback pool. E.g. 8 slots and 4 categories
        // give 4 category picks and 4 fallback picks.
        for (int i = rewards.Count; i < Slots.Count; i++)
        {
            rewards.Insert(UnityEngine.Random.Range(0, rewards.Count + 1), fallbackRandomizer.GetRandomValue());
        }

        UnityEngine.Random.seed = previousSeed;
        return rewards;
	}

	private void ConfigureSlot (WheelOfSmekRewardSlot slot, WheelOfSmekData.Reward reward)
	{
		RewardablesData.GivableItem givableItem = Database.Instance.RewardablesData.GetGivableItemByName(reward.LinkedGivableId);

		// The quantity shown is the formatted Amount; hourly unlimited lives replace it with a
		// localized hours string below. Types with no case here keep their previous Icon.
		slot.QuantityText = SellariaLocalization.Instance.GetFormattedInt(givableItem.Amount);
		switch(givableItem.ItemType)
		{
		case RewardablesData.GivableItem.Type.Coin				: slot.Icon = "SmekCoinBig";		break;
		case RewardablesData.GivableItem.Type.Life				: slot.Icon	= "LivesBig";			break;
		case RewardablesData.GivableItem.Type.UnlimitedLifeHour	: slot.Icon	= "LivesBig2";
																  slot.QuantityText = WUnityExtensions.Localize("WheelOfSmek_Quantity_Hours", givableItem.Amount); 
																  break;
		case RewardablesData.GivableItem.Type.RainbowfyPowerUp	: slot.Icon = "RainbowfyBig";		break;
		case RewardablesData.GivableItem.Type.CrossClearPowerUp	: slot.Icon = "CrossClearBig";		break;
		case RewardablesData.GivableItem.Type.MagneticPowerUp	: slot.Icon = "MagneticBig";		break;
		case RewardablesData.GivableItem.Type.OhBoovMove		: 
		case RewardablesData.GivableItem.Type.TipBoovMove		: 
		case RewardablesData.GivableItem.Type.SmekBoovMove		: 
		case RewardablesData.GivableItem.Type.LucyBoovMove		: 
		case RewardablesData.GivableItem.Type.PigBoovMove		: slot.Icon = "BoovMoveUnlocked";	break;
		case RewardablesData.GivableItem.Type.AllPowerUps		: slot.Icon = "PowerupsAllBig";		break;
		}
	}

    /// <summary>
    /// Item types not listed here return Unknown and only reach the wheel through the fallback
    /// pool.
    /// </summary>
    WheelRewardCategory GetGivableWheelRewardCategory(RewardablesData.GivableItem givable)
    {
        switch(givable.ItemType)
        {
            case RewardablesData.GivableItem.Type.Coin:
                return WheelRewardCategory.Coins;

            case RewardablesData.GivableItem.Type.Life:
            case RewardablesData.GivableItem.Type.UnlimitedLifeHour:
                return WheelRewardCategory.Lives;

            case RewardablesData.GivableItem.Type.RainbowfyPowerUp:
            case RewardablesData.GivableItem.Type.CrossClearPowerUp:
            case RewardablesData.GivableItem.Type.MagneticPowerUp:
            case RewardablesData.GivableItem.Type.AllPowerUps:
                return WheelRewardCategory.PowerUps;

            case RewardablesData.GivableItem.Type.OhBoovMove:
            case RewardablesData.GivableItem.Type.TipBoovMove:
            case RewardablesData.GivableItem.Type.SmekBoovMove:
            case RewardablesData.GivableItem.Type.LucyBoovMove:
            case RewardablesData.GivableItem.Type.PigBoovMove:
                return WheelRewardCategory.CharacterMove;
        }

        return WheelRewardCategory.Unknown;
    }

	private void ConfigureRewardText (WheelOfSmekData.Reward reward)
	{
		string rewardText;
		RewardablesData.GivableItem givableItem = Database.Instance.RewardablesData.GetGivableItemByName(reward.LinkedGivableId);

		// The key is built from the enum name, e.g. a Coin reward of 50 uses
		// "WheelOfSmek_RewardText_Coin_Multiple" with 50 formatted into it, while an amount of 1
		// uses the key without the suffix.
		string key = "WheelOfSmek_RewardText_" + givableItem.ItemType;
		if(givableItem.Amount > 1)
		{
			key += "_Multiple";
			rewardText = string.Format(SellariaLocalization.Instance.GetValue(key), SellariaLocalization.Instance.GetFormattedInt(givableItem.Amount));
		}
		else
		{
			rewardText = SellariaLocalization.Instance.GetValue(key);
		}

		RewardTextMesh.text = rewardText;
	}

	private Transform _cachedSelectorTransform;

	private Transform _cachedPlayButtonTransform;
	private tk2dSprite _cachedPlayButtonSprite;
	private Collider _cachedPlayButtonCollider;

	private Transform _cachedMainSlotRewardTransform;
	private Transform _cachedMainSlotBorderTransform;

	private tk2dSprite[] _cachedDots;
	private ParticleSystem[] _cachedDotsVFX;
	private EaseInEaseOutAnimator[] _cachedInMessageCenterAnimators;

	private List<WheelOfSmekData.Reward> _rewardSelection;

	private bool _spinStarted;
	/// <summary>
	/// Index into both Slots and _rewardSelection for the reward that CollectReward grants.
	/// </summary>
	private int _targetSlotIndex;
	private float _currentSpinSpeed;
	/// <summary>
	/// Stays zero until the wheel first moves; Update uses that to allow idle animations.
	/// </summary>
	private float _cumulatedSpinDistance;
	private float _targetSpinDistance;
	/// <summary>
	/// Slot currently highlighted during the spin; -1 means none.
	/// </summary>
	private int _currentSlotIndex;
	
	/// <summary>
	/// Time since the highlighted slot last changed, used to sample MainSlotRewardPulseCurve.
	/// </summary>
	private float _mainSlotPulseTime;

	private int _dotsBySlot;

    /// <summary>
    /// Time.timeSinceLevelLoad of the last staff hit; zero means none.
    /// </summary>
    private float _staffHitHeatTS;
}

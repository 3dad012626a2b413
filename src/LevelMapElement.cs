/*
 * Drives one level marker on the map. Awake caches components, and the Level setter picks the
 * normal or mini icon and records whether the first goal is a Gorg obstacle. UpdateProgress then
 * shows or hides the collider, stars, number, gift and Gorg icon from the progress flags. While
 * the level is the last available one, Update pulses the icon's scale along the stored curve.
 * OnClick records the level as selected and opens the character popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelMapElement : MapElement
{
	public tk2dSprite LevelIcon;
    public tk2dSprite miniLevelIcon;
    /// <summary>
    /// This holds either LevelIcon or miniLevelIcon. Its renderer's enabled state gates the
    /// collider, number, Gorg icon and gift in UpdateProgress.
    /// </summary>
    private tk2dSprite _currentLevelIcon;

	public tk2dSprite GorgIcon;
	public tk2dTextMesh LevelNumberText;
	public StarRatingUI StarRatingObject;
	public GameObject PlayerIconLocation;
	public GameObject FriendIconLocation1;
	public GameObject FriendIconLocation2;
	public GameObject FriendIconLocation3;
    public GameObject Gift;
    public tk2dFontData NormalFont;
    public tk2dFontData OutlineFont;

    const string kGoalLowestScoreName = "GoalLowestScore";
    const string kGoalMatchName = "GoalMatch";
    const string kGoalObstaclesName = "GoalObstacles";
    const string kGoalBabyBoovName = "GoalBoovette";
    const string kLockedSpriteName = "map_level_locked";
    const string kUnlockedSpriteName = "map_level_unlocked";
    const string kLastBubbleSpriteName = "LevelBubble_on";

	private bool _isGorgLevel;
	private Level _level;
	private GameObject _cachedGameObject;
	private Transform _cachedTransform;
	private BoxCollider _cachedCollider;
	private MapParallax _cachedMapParallax;
	private AnimationCurve _animationXCurve;
	private float _animationTimer;
	private Transform _cachedPlayerIconLocationTransform;
    /// <summary>
    /// UpdateProgress sets this flag, and while it is true Update keeps animating the icon scale.
    /// </summary>
    private bool _isLastLevelAvailable;
    tk2dSprite _giftSprite;
	#region Accessors
	public GameObject CachedGameObject
	{
		get
		{
			return _cachedGameObject;
		}
	}
	public Transform CachedTransform
	{
		get
		{
			return _cachedTransform;
		}
	}

	public Transform CachedPlayerLocationTransform
	{
		get
		{
			return _cachedPlayerIconLocationTransform;
		}
	}

	public MapParallax CachedMapParallax
	{
		get
		{
			return _cachedMapParallax;
		}
	}
	#endregion

	#region MonoMethods
	void Awake()
	{
        _currentLevelIcon = LevelIcon;
		_cachedGameObject = gameObject;
		_cachedTransform = transform;
		_cachedCollider = gameObject.GetComponent<BoxCollider>();
		_cachedPlayerIconLocationTransform = PlayerIconLocation.transform;
		_cachedMapParallax = gameObject.GetComponent<MapParallax>();
		_animationTimer = 0.0f;
        _giftSprite = Gift.GetComponent<tk2dSprite>();
		// Forces z to -21 while keeping the placed x and y.
		_cachedTransform.localPosition = new Vector3(_cachedTransform.localPosition.x, _cachedTransform.localPosition.y, -21.0f);
	}

	public Level Level
	{
		get
		{
			return _level;
		}
		// Level must be assigned before UpdateProgress or OnClick, since both read Level and the
		// icon chosen here.
		set
		{
			_level = value;
			_isGorgLevel = IsGorgLevel();
            if (_level.isMiniMapLevel)
            {
                this._currentLevelIcon = miniLevelIcon;
            }
            else
            {
                this._currentLevelIcon = LevelIcon;
            }
		}
	}
	#endregion

	#region PublicMethods
	public override Transform GetPlayerIconTransform()
	{
		return CachedPlayerLocationTransform;
	}

	public override void PerformClick()
	{
		OnClick();
	}

	/// <summary>
	/// Only the x curve is stored, and Update applies it uniformly to all three scale axes.
	/// </summary>
	public void SetAnimationCurves(AnimationCurve xCurve, AnimationCurve yCurve)
	{
		_animationXCurve = xCurve;
	}

	public void UpdateProgress(bool requirementsMet, bool isCompleted, bool isPlayed, int starRating, bool isLastLevelAvailable)
	{
		// The collider, and so clicking, is on only when requirements are met and the current icon
		// is visible.
		_cachedCollider.enabled = requirementsMet && this._currentLevelIcon.GetComponent<Renderer>().enabled;

        RewardablesData.UnlockableItem item;
        bool active;

        if (this.Level.isMiniMapLevel)
        {
            item = UnlockLib.GetMiniLevelUnlockableItem(this.Level.LevelNumber);
            // Mini levels show a gift for any non-MysteryBox reward, without the unlocked check
            // that regular levels use.
            active = item != null && item.ItemType != RewardablesData.UnlockableItem.Type.MysteryBox;
            this.StarRatingObject.gameObject.SetActive(false);
            this.LevelNumberText.gameObject.SetActive(false);
            // A completed mini level deactivates the whole marker.
            if (isCompleted)
                gameObject.SetActive(false);
        }
        else
        {
            item = UnlockLib.GetLevelUnlockableItem(this.Level.LevelNumber);
            active = item != null && !RewardSystemLib.ItemIsUnlocked(item) && item.ItemType != RewardablesData.UnlockableItem.Type.MysteryBox;
            this.StarRatingObject.StarRating = starRating;
            this.StarRatingObject.gameObject.SetActive(isCompleted);
            this.LevelNumberText.text = this.Level.LevelNumber.ToString();
            // The number is hidden while a gift is shown, so the gift takes its place.
            this.LevelNumberText.gameObject.SetActive(requirementsMet && !active && this._currentLevelIcon.GetComponent<Renderer>().enabled);
        }
		this.GorgIcon.gameObject.SetActive(this._isGorgLevel && this._currentLevelIcon.GetComponent<Renderer>().enabled);
        
        Gift.SetActive(active && this._currentLevelIcon.GetComponent<Renderer>().enabled);
        // item is non-null here because Gift is active only when active was true, and that
        // requires item != null.
        if (Gift.activeSelf && item.ItemType == RewardablesData.UnlockableItem.Type.Coins)
        {
            _giftSprite.SetSprite("CoinsGift");
        }

		_isLastLevelAvailable = isLastLevelAvailable;
        // Completed levels and the last available level both use the "on" bubble sprite.
        if (isCompleted || isLastLevelAvailable)
        {
            this._currentLevelIcon.SetSprite(kLastBubbleSpriteName);
        }
		if (isLastLevelAvailable)
		{
			LevelNumberText.useGradient = true;
			// Each byte component is divided by 255 to fit Unity's 0–1 colour range; for example,
			// 173/255 is about 0.68.
			LevelNumberText.color = new Color(173f / 255f, 43f / 255f, 226f / 255f);
			LevelNumberText.color2 = new Color(247f / 255f, 22f / 255f, 241f / 255f);
            LevelNumberText.font = OutlineFont;
		}
		else
		{
			LevelNumberText.useGradient = false;
			LevelNumberText.color = Color.white;
            LevelNumberText.font = NormalFont;
		}
	}
	#endregion

	private void Update()
	{
		if (_isLastLevelAvailable)
		{
			// The timer is never reset, so what the curve returns past its last key depends on its
			// wrap mode.
			_animationTimer += Time.deltaTime;

			float scale = _animationXCurve.Evaluate(_animationTimer);
            this._currentLevelIcon.transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	/// <summary>
	/// PerformClick also reaches this method, so code can trigger level selection without input.
	/// </summary>
	public void OnClick()
	{
		GameFlowManager.Instance.SelectedLevel = Level;
		SelectCharacter selectCharacter = ViewManager.Instance.ShowView("SelectCharacterPopup") as SelectCharacter;

		// Mini levels hide the highscore banner, button and title. Regular levels show the banner
		// and the title with the localized level caption.
		if (this.Level.isMiniMapLevel)
		{
			selectCharacter.HighscoreBanner.SetActive(false);
			selectCharacter.HighscoreButton.SetActive(false);
			selectCharacter.LabelTitle.gameObject.SetActive(false);
		}
		else
		{
			selectCharacter.HighscoreBanner.SetActive(true);
			selectCharacter.LabelTitle.gameObject.SetActive(true);

            selectCharacter.Title = string.Format( "^Gad2be2fff716f1ff" + SellariaLocalization.Instance.GetValue("SelectChar_Level"), "^Gcf4400fffb7853ff" + Level.LevelNumber);
		}

		MapScreen.Instance.SetSelectedLevelVFX(this);
	}

	#region Private Methods
	/// <summary>
	/// Only the first goal is inspected. A Gorg ClearObstacles goal in first place gives true, the
	/// same goal in second place gives false, and an empty list gives false.
	/// </summary>
	private bool IsGorgLevel()
	{
		List<GoalBase> goals = Level.Goals;

		if (goals.Count == 0)
		{
			return false;
		}

		ClearObstacles clearObstacles = goals[0] as ClearObstacles;

		if (clearObstacles != null && clearObstacles.Obstacle == ClearObstacles.ObstacleType.Gorg)
		{
			return true;
		}

		return false;
	}

	#endregion
}

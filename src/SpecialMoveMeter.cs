using UnityEngine;

/// <summary>
/// Component to indicate that the character has a special move available
/// </summary>
public class SpecialMoveMeter : MonoBehaviour
{
    enum ScoreMeterState
    {
        Shown,
        Hidden,
        Normal
    }

    /// <summary>
    /// The UI clipped sprite showing the ratio
    /// </summary>
    public tk2dClippedSprite Sprite;

    /// <summary>
    /// The animator taking care of easing in/out the bar
    /// </summary>
    public EaseInEaseOutAnimator Animator;
    
    [HideInInspector]
    public bool ForceHidden = false;

    /// <summary>
    /// The ratio previously received
    /// </summary>
    float _oldRatio;

    /// <summary>
    /// The current ratio displayed
    /// </summary>
    float _currentRatioShown;

    /// <summary>
    /// Cached gameObject for optimization
    /// </summary>
    GameObject _cachedGameObject;

    FXHelper.Effect _fullVFX = null;

    void Awake()
    {
        _cachedGameObject = gameObject;

        Animator.MustStayShownDelegate = IsScoreMeterMustStayShown;
        Animator.MustStayHiddenDelegate = IsScoreMeterMustStayHidden;
        Animator.OnShown = OnBarShown;
        Animator.OnEasingOut = OnBarHiding;

        UpdateRatioUI();
    }

    void Start()
    {
        _fullVFX = FXHelper.Instance.GetOrCreateEffect("PowerUpBar", true);
        _fullVFX.CachedTransform.parent = transform;
        _fullVFX.CachedTransform.localPosition = Vector3.zero;
    }

    void OnBarShown()
    {
        if (_fullVFX != null && _oldRatio == 1)
        {
            _fullVFX.CachedGameObject.SetActive(true);    
            _fullVFX.Fx.Play(true);
        }
    }

    void OnBarHiding()
    {
        if (_fullVFX != null)
        {
            _fullVFX.Fx.Stop(true);
            _fullVFX.CachedGameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (_currentRatioShown != _oldRatio)
        {
            // Eases toward the target using unscaled time, so it still moves when the game is
            // paused or slowed.
            _currentRatioShown = Mathf.Lerp(_currentRatioShown, _oldRatio, Time.unscaledDeltaTime * 3.0f);

            UpdateRatioUI();
        }

        // Rounded up, so any shown ratio above 0.99 counts as full and the sprite spins one turn
        // per second.
        if (Mathf.CeilToInt(_currentRatioShown * 100.0f) == 100f)
        {
            Sprite.transform.Rotate(0.0f, 0.0f, Time.deltaTime * 360.0f / 1.0f);    
        }
    }

    void UpdateRatioUI()
    {
        int percentShown = Mathf.CeilToInt(_currentRatioShown * 100.0f);
        
        // Uses the same rounding as the spin check, so the on sprite and the spin start together.
        Sprite.SetSprite(percentShown == 100 ? "AbilityOn" : "AbilityOff");

        Sprite.clipTopRight = new Vector2(1f, _currentRatioShown);
    }

    bool IsScoreMeterMustStayHidden()
    {
        ScoreMeterState state = GetScoreMeterState();

        return state == ScoreMeterState.Hidden;
    }

    bool IsScoreMeterMustStayShown()
    {
        ScoreMeterState state = GetScoreMeterState();

        return state == ScoreMeterState.Shown;
    }
    
    /// <summary>
    /// Order matters: every Hidden rule is checked before any Shown rule, so forced or character
    /// hiding beats a full bar.
    /// </summary>
    ScoreMeterState GetScoreMeterState()
    {
        if (ForceHidden)
        {
            return ScoreMeterState.Hidden;
        }

        if (LevelManager.Instance.Level is SlushiousChallengeLevel)
        {
            return ScoreMeterState.Hidden;
        }

        if (LevelManager.Instance.CurrentCharacter != null && LevelManager.Instance.CurrentCharacter.MustHideSpecialMove())
        {
            return ScoreMeterState.Hidden;
        }

        if (_oldRatio == 1.0f)
        {
            return ScoreMeterState.Shown;
        }

        if (GameHUD.Instance.CharacterMoveBuyPrompt.AnimatorState == EaseInEaseOutAnimator.States.Shown ||
            GameHUD.Instance.CharacterMoveBuyPrompt.AnimatorState == EaseInEaseOutAnimator.States.EasingIn)
        {
            return ScoreMeterState.Shown;
        }

        if (ViewManager.Instance.CurrentView != null && ViewManager.Instance.CurrentView.Name == "BoosterMenu")
        {
            return ScoreMeterState.Shown;
        }

        if (HomePlayerProfile.Boosters.IsBoosterMenuUnlocked() && !LevelManager.Instance.PromptedBoosters)
        {
            return ScoreMeterState.Shown;
        }

        // Checks Instance for null here although the earlier checks already used it.
        if (LevelManager.Instance != null && LevelManager.Instance.FTUEComponent != null && LevelManager.Instance.FTUEComponent is UsingOhSpecialAbility)
        {
            return ScoreMeterState.Shown;
        }

        return ScoreMeterState.Normal;
    }

    /// <summary>
    /// Sets if this component is unlocked or not
    /// </summary>
    public void SetUnlocked(bool unlocked)
    {
        if (!_cachedGameObject.activeSelf && unlocked == true)
        {
            _cachedGameObject.SetActive(true);
        }
        else if (_cachedGameObject.activeSelf && unlocked == false)
        {
            _cachedGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the new ratio to display
    /// </summary>
    public void SetRatio(float ratio)
    {
        // A reset to zero snaps the bar empty instead of easing down; the sprite is redrawn unless
        // it was already empty.
        if (ratio == 0)
        {
            _currentRatioShown = ratio;

            if (_oldRatio != 0)
            {
                UpdateRatioUI();
            }
        }
        
        // Reaching full, or crossing a quarter mark, eases the bar in to show progress.
        if (ratio == 1.0f && _oldRatio != 1.0f)
        {
            Show();
        }
        // If the ratio is about to raise, it's worth showing the bar to indicate
        // how much our moves are worth
        else if (
            (_oldRatio < 0.25f && ratio >= 0.25f) ||
            (_oldRatio < 0.5f && ratio >= 0.5f) ||
            (_oldRatio < 0.75f && ratio >= 0.75f)
        )
        {
            Show();
        }

        // Stored last so the crossing checks above compare against the previous ratio.
        _oldRatio = ratio;
    }

    public void Show()
    {
        if (!ForceHidden)
        {
            Animator.EaseIn();
        }
    }

    public void Hide()
    {
        // Stays hidden until ForceHidden is cleared elsewhere; Show does nothing meanwhile.
        ForceHidden = true;

        Animator.EaseOut();
    }
}

using UnityEngine;

/// <summary>
///  Move counter component in game that updates as move changed
/// </summary>
public class MoveCounter : MonoBehaviour
{
    /// <summary>
    /// The label that displays remaining moves
    /// </summary>
    public tk2dTextMesh CountLabel;

    /// <summary>
    /// Description describing the counter.
    /// The description will be changed depending on the amount of remaining moves.
    /// </summary>
    public tk2dTextMesh DescriptionLabel;

    /// <summary>
    /// The pulse that fires when a new move is shown
    /// </summary>
    public PulseAnimator Pulser;
    
    /// <summary>
    /// Will show the currency as having just finished updating
    /// </summary>
    public bool ShowCurrencyWhenUpdateIsDone = false;

    /// <summary>
    /// Counter will be slowed down as each move is gained
    /// </summary>
    public float IncrementFrequency = 0.5f;

    int _movesToSubstract = 0;

    float _timeSinceMovesToSubstractDecremented = 0.0f;

    /// <summary>
    /// MaxValue start means the first reading is never taken as a gain, and the first shown value
    /// always differs and updates the label.
    /// </summary>
    int _oldRemainingMoves = int.MaxValue;
    int _oldShownRemainingMoves = int.MaxValue;

        
    /// <summary>
    /// Starts as plural so the description is only swapped once a singular count appears.
    /// </summary>
    bool _oldPlural = true;


    LimitedMoves _cachedMoveRestriction = null;

    public Transform MoreMovesVFXSpwnPoint;


    void Start()
    {
        if (LevelManager.Instance.Level.Restriction is LimitedMoves)
        {
            _cachedMoveRestriction = LevelManager.Instance.Level.Restriction as LimitedMoves;
        }

        if (_cachedMoveRestriction == null)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Check and update the UI if any move changed
    /// </summary>
    void Update()
    {
        int newValue;

        int displayValue;
        if (LevelManager.Instance.TimeOrMovesLeftComponent != null && LevelManager.Instance.TimeOrMovesLeftComponent.SetTimerOrMoveCounterManually)
        {
            displayValue = newValue = LevelManager.Instance.TimeOrMovesLeftComponent.MovesLeftManualOverride;
            _movesToSubstract = 0;
        }
        else
        {
            displayValue = newValue = _cachedMoveRestriction.MovesLeft;

            // More moves than last frame: the gain is hidden and counted back in one move per
            // IncrementFrequency, with sound and effect each step.
            if (newValue > _oldRemainingMoves)
            {
                _movesToSubstract = newValue - _oldRemainingMoves;
                // Primed so the first added move appears on this frame.
                _timeSinceMovesToSubstractDecremented = IncrementFrequency;
            }
        }

        _oldRemainingMoves = newValue;

        if (_movesToSubstract > 0)
        {
            _timeSinceMovesToSubstractDecremented += Time.deltaTime;

            if (_timeSinceMovesToSubstractDecremented >= IncrementFrequency)
            {
                _timeSinceMovesToSubstractDecremented = 0;
                _movesToSubstract--;

                AudioController.Play("sfx_ui_counter_moves_add");

                if (MoreMovesVFXSpwnPoint != null)
                {
                    FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect("CounterExtraMoves", false);
                    
                    effect.CachedTransform.parent = MoreMovesVFXSpwnPoint;

                    FXHelper.Instance.PlayInstantEffect(effect, MoreMovesVFXSpwnPoint.position, MoreMovesVFXSpwnPoint.rotation, null);
                }
            }

            // Shown value lags the real one by the moves still pending, e.g. 12 real with 3
            // pending shows 9.
            displayValue -= _movesToSubstract;
        }
        else if (_movesToSubstract == 0 && ShowCurrencyWhenUpdateIsDone && GameHUD.Instance != null)
        {
            // When we're done substracting the moves we want to show the currency again
            GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Currency, false);
        }

        if (_oldShownRemainingMoves != displayValue)
        {
            // Warning sounds go by the real count, not the shown one, so they follow the true
            // moves left during a catch-up.
            if(GameHUD.Instance.PlayRestrictionSounds)
            {
                if (newValue == 3)
                {
                    AudioController.Play("sfx_ui_last_shot4");
                }
                else if (newValue == 2)
                {
                    AudioController.Play("sfx_ui_last_shot3");
                }
                else if (newValue == 1)
                {
                    AudioController.Play("sfx_ui_last_shot2");
                }
                else if (newValue == 0)
                {
                    AudioController.Play("sfx_ui_last_shot1");
                }
            }

            Pulser.Pulse();

            CountLabel.text = SellariaLocalization.Instance.GetFormattedInt(displayValue);

            bool plural = (displayValue != 1);

            // The description text only changes when singular/plural flips, to avoid a lookup
            // every time the count changes.
            if (_oldPlural != plural)
            {
                DescriptionLabel.text = SellariaLocalization.Instance.GetValue(plural ? "HUD_Moves" : "HUD_Move");

                _oldPlural = plural;
            }

            _oldShownRemainingMoves = displayValue;
        }
    }


    /// <summary>
    /// Called every time the game restarts
    /// </summary>
    public void Reset()
    {
        // Restores the MaxValue sentinels so the next reading after a restart is not taken as a
        // gain.
        _movesToSubstract = 0;
	    _oldRemainingMoves = int.MaxValue;
        _oldShownRemainingMoves = int.MaxValue;
        _timeSinceMovesToSubstractDecremented = 0.0f;
    }
}

using UnityEngine;

/// <summary>
/// Class for the switch bomb that changes the color of Boovs.
/// 
/// Extends the bomb
/// </summary>
public class Switch : Bomb
{
    #region Public Members

    /// <summary>
    /// Flag for whether this object is a bomb or not.
    /// </summary>
    public bool Bomb;

    /// <summary>
    /// Number of seconds to spend between showing a successive effect.
    /// </summary>
    public float SecondsBetweenEffect;
    #endregion  // Public Members

    #region Private Members

    /// <summary>
    /// Color to use during the next turn.
    /// </summary>
    private Boov.Colors _nextColor;

    /// <summary>
    /// Cached reference for the switch effect.
    /// </summary>
    private FXHelper.Effect _switchEffect;

    /// <summary>
    /// Cached transform of the switch effect.
    /// </summary>
    private Transform _switchEffectTransform;

    /// <summary>
    /// Cached array of the switch effect's children effects.
    /// </summary>
    private ParticleSystem[] _childrenEffects;

    /// <summary>
    /// Number of seconds since last effect.
    /// </summary>
    private float _timeSinceLastEffect;

    /// <summary>
    /// Status of the bomb during the last frame.
    /// </summary>
    private bool _lastBomb;
    #endregion  // Private Members

    #region LevelObject Override Functions
    public override void Reset()
    {
        base.Reset();

        // A recycled switch starts as a plain tile with its counter hidden.
        Bomb = false;
        _lastBomb = false;
        
        HideCounter();
    }
    #endregion //LevelObject Override Functions

    #region Protected Functions

    private void OnEnable()
    {
        // Also runs in the editor and before the level manager exists, and subscribes only during
        // play.
        if (!Application.isPlaying || LevelManager.Instance == null)
        {
            return;
        }

        // Every move played recolours the tile. OnDisable removes this handler, so it is not
        // subscribed twice.
        LevelManager.Instance.OnMovePlayed += SwitchColor;

        if (_switchEffect == null)
        {
            _switchEffect = FXHelper.Instance.GetOrCreateEffect("ColorSwitchTile", false);
            _switchEffectTransform = _switchEffect.Fx.transform;
            _childrenEffects = _switchEffect.Fx.GetComponentsInChildren<ParticleSystem>();
        }

        // A random start delay of 5 to 10 seconds, so several tiles do not pulse in step.
        _timeSinceLastEffect = Random.Range(5f, 10f);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (!Application.isPlaying || LevelManager.Instance == null)
        {
            return;
        }

        LevelManager.Instance.OnMovePlayed -= SwitchColor;

        // Stopping first clears the particles, then recycling hands the effect back to the pool.
        StopSwitchEffect();
        RecycleSwitchEffect();
    }

    protected override void Update()
    {
        base.Update();

        // Show or hide the counter when the bomb flag changes
        if (Bomb != _lastBomb)
        {
            _lastBomb = Bomb;

            if (Bomb)
            {
                ShowCounter();
            }
            else
            {
                HideCounter();
            }
        }

        UpdateSwitchEffect();

        _timeSinceLastEffect += Time.deltaTime;
        // Idle pulse that repeats every SecondsBetweenEffect seconds, showing the colour that
        // comes next.
        if (_switchEffect != null && _timeSinceLastEffect >= SecondsBetweenEffect)
        {
            StartSwitchEffect();
        }
    }

    /// <summary>
    /// Setter for the original color.
    /// </summary>
    /// <param name="color">Color to be set.</param>
    public override void SetOriginalColor(Boov.Colors color)
    {
        base.SetOriginalColor(color);

        var newColor = color;
        // Picks the next colour in advance. It must differ from the current one and never be
        // Rainbow. The loop repeats until GetNextColor returns such a colour.
        while (newColor == color || newColor == Boov.Colors.Rainbow)
        {
            newColor = LevelManager.Instance.GetNextColor();
        }

        _nextColor = newColor;
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Function for switching the color of the object.
    /// </summary>
    public void SwitchColor()
    {
        // Only switch if the switch is in its normal state.
        if (_currentState == StateNormal)
        {
            // Applying the stored colour also picks a new _nextColor through the override.
            SetOriginalColor(_nextColor);

            // Start the effect now.
            StartSwitchEffect();
            // Set after StartSwitchEffect, which zeroes the timer, so the next idle pulse comes
            // sooner.
            _timeSinceLastEffect = Random.Range(0, 5f);
        }
    }
    #endregion

    #region Conditional Functions

    /// <summary>
    /// Function to determine if this object has an actual bomb.
    /// </summary>
    /// <returns>True or false if it has a bomb.</returns>
    public override bool IsBomb()
    {
        return Bomb;
    }
    #endregion

    #region Switch Effect
    /// <summary>
    /// Function for starting the switch effect.
    /// </summary>
    private void StartSwitchEffect()
    {
        StopSwitchEffect();

        _timeSinceLastEffect = 0f;

        Color effectColor = Boov.GetColorFromBoovColors(_nextColor);
        _switchEffect.Fx.startColor = effectColor;
        foreach (ParticleSystem effect in _childrenEffects)
        {
            effect.startColor = effectColor;
        }
        _switchEffect.Fx.Play();

        // Keep the transform scale the same
        _switchEffect.CachedTransform.localScale = CachedTransform.localScale;
    }

    /// <summary>
    /// Function for updating the position of the switch effect.
    /// </summary>
    private void UpdateSwitchEffect()
    {
        if (_switchEffectTransform != null)
        {
            // The effect is not parented to the tile, so it follows the tile's position every
            // frame.
            _switchEffectTransform.position = new Vector3(CachedTransform.position.x,
                                                          CachedTransform.position.y,
                                                          CachedTransform.position.z);
        }
    }

    /// <summary>
    /// Function for stopping the switch effect.
    /// </summary>
    private void StopSwitchEffect()
    {
        if (_switchEffect != null)
        {
            _switchEffect.Fx.Stop(true);
            _switchEffect.Fx.Clear(true);
        }
    }

    /// <summary>
    /// Function for recycling the switch effect.
    /// </summary>
    private void RecycleSwitchEffect()
    {
        if (_switchEffect != null)
        {
            FXHelper.Instance.RecycleEffect(_switchEffect);
            _switchEffect = null;
            _switchEffectTransform = null;
            _childrenEffects = null;
        }
    }
    #endregion
    
    #region Delegates
    public override void OnLevelNewTurn()
    {
        // Plain tiles use the bomb's normal turn handling.
        if (!IsBomb())
        {
            base.OnLevelNewTurn();
        }
        else if (NextPower != Boov.Powers.None)
        {
            // A bomb tile holding a pending power is replaced by a fresh Switch. The colour, scale
            // and power are copied over before its first turn, and this instance is recycled.
            Switch newObject = LevelManager.Instance.GetOrCreateLevelObject("Switch", false) as Switch;
            newObject.CachedTransform.position = CachedTransform.position;
            newObject.SetOriginalColor(_originalColor);
            newObject.SpawnScale = SpawnScale;
            newObject.NextPower = NextPower;

            newObject.OnLevelNewTurn();

            LevelManager.Instance.RecycleObject(this);
        }
    }
    #endregion //Delegates
}

/*
 * Implements a character whose special move picks a Boov colour and damages every Boov of that
 * colour. ActivateSpecialMove enters StateChoosingBoov. OnStateChanged then shows the gravity ball
 * and sets _stripeFlag. While that flag is set, GetWantedMood cycles the stripe colour from a
 * shuffled bag of the level's colours and raises OnStripeColourChange, which the ball follows.
 * UseSpecialMove, once a colour exists, releases the ball and runs HighlightBoovsGizmo, which
 * highlights and then damages the matching Boovs before raising OnGravityGizmoEnd. Cancelling the
 * move or the level ending returns the character to StateNormal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class Oh : BoovCharacter
{
    [Serializable]
    public class ColorByBoovType
    {
        /// <summary>
        /// GetMaterialGravityBall matches on this field, and the first entry with an equal colour
        /// wins.
        /// </summary>
        public Boov.Colors ColorName = Boov.Colors.None;
        public Material GravityBallMaterial;
        public Material GravityBallMaterialColorBlind;
    }
    /// <summary>
    /// Update, OnStateChanged and CancelSpecialMove all check for this state id.
    /// </summary>
    public const int StateChoosingBoov = 2;
    public GravityBall TileBall;
    public ColorByBoovType[] ColorByBoov;

    public event Action OnCharacterReady = () => {};
    public event Action<Color, Material> OnStripeColourChange = (_, __) => {};
    public event Action OnColourPicked = () => { };
    public event Action OnTileLaunched = () => { };
    public event Action OnGravityGizmoEnd = () => { };

    
    /// <summary>
    /// Filled once, lazily, from the current level the first time a colour is needed.
    /// </summary>
    private List<Boov.Colors> _colors;
    /// <summary>
    /// Shuffled bag of colours: entries are taken from the front and the bag is refilled from
    /// _colors when empty.
    /// </summary>
    private List<Boov.Colors> _colorsRandomStack;

    private GravityBall _tileBall;
    private Animator _tileBallAnimator;
    public int EyesMaterialIndex;

    public Transform GravityBallPosition;
    
    /// <summary>
    /// Seconds since the stripe colour last changed; it is compared against _colorTimeInterval in
    /// GetWantedMood.
    /// </summary>
    private float _colorTime;
    private float _colorTimeInterval = 1.5f;
    /// <summary>
    /// Turned on when the choosing state is entered; turned off by PlayReleased and
    /// ResetAnimationFlags.
    /// </summary>
    private bool _stripeFlag;
    private int _specialAbilityOutState;

    public float AbilityShakeIntensity = 0.3f;
    public float AbilityShakeDecay = 0.01f;

    public override string Id { get { return kOh; } }

    public override string SpecialMovePurchasableId
    {
        get
        {
            return "OhAbilityRefill";
        }
    }

    protected override void Awake()
    {
        base.Awake();
        
        SetEyesShader(Shader.Find("Custom/BasicRim"));
        
        GameHUD.Instance.SetPowerMoveText(SellariaLocalization.Instance.GetValue("OhPowerMove_Activated_Message"));
    }

    protected override void Start()
    {
        base.Start();
        
        // The ball is created here but stays hidden until the choosing state is entered.
        SpawnTileBall();
    }

    protected override string GetGameEndTriggerName(bool pass, LevelManager.WinAnimationLength length)
    {
        // A failed level always plays the begging trigger; a pass picks a trigger by animation
        // length, and an unlisted length yields an empty name.
        if (!pass)
        {
            return "Trigger_Begging";
        }
        
        switch (length)
        {
            case LevelManager.WinAnimationLength.Long:
                return "Trigger_LevelPass_Long";
            case LevelManager.WinAnimationLength.Medium:
                return "Trigger_LevelPass_Medium";
            case LevelManager.WinAnimationLength.Short:
                return "Trigger_LevelPass_Short";
            default:
                return string.Empty;
        }
    }

    protected override void Update()
    {
        base.Update();

        switch (_currentState)
        {
            case StateChoosingBoov:
                {
                    // Drops out of the choosing state if the level ends while the player is still
                    // picking.
                    if (LevelManager.Instance.CurrentState == LevelManager.GameLogicStates.Ended)
                    {
                        SetState(StateNormal);
                    }

                    break;
                }
        }
    }

    public override void UseSpecialMove()
    {
        // Use does nothing until the mood cycle has assigned a stripe colour.
        if (MoodManager.CurrentStripeColor != Boov.Colors.None)
        {
            base.UseSpecialMove();

            if (OnColourPicked != null)
                OnColourPicked();

            // PlayReleased clears _stripeFlag, so the colour stops cycling, and raises
            // OnTileLaunched, so the ball plays its release.
            PlayReleased();

            // The colour is read and passed in here, so later mood updates cannot change which
            // Boovs are hit.
            StartCoroutine("HighlightBoovsGizmo", MoodManager.CurrentStripeColor);

            SpecialAbilityUsed();

            SetState(StateNormal);

            GameHUD.Instance.SlidePowerupsToTheRight();

            PlayHappy();
        }
    }

    protected override void SpecialAbilityUsed()
    {
        base.SpecialAbilityUsed();
        AudioController.Play("sfx_oh_powerup");
    }

    protected override void ActivateSpecialMove()
    {
        base.ActivateSpecialMove();

        // Setting this state makes OnStateChanged show the ball and start stripe cycling.
        SetState(StateChoosingBoov);
        GameHUD.Instance.SlidePowerupsToTheLeft();

        if (OnCharacterReady != null)
            OnCharacterReady();
    }

    protected override BoovMoodManager.BoovMoodInfo GetWantedMood()
    {
        BoovMoodManager.BoovMoodInfo info = base.GetWantedMood();

        if (_stripeFlag && LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Ended)
        {
            info.Mood = BoovMoodManager.BoovMoods.Stripes;
            info.StripeColor = MoodManager.CurrentStripeColor;
            _colorTime += Time.deltaTime;

            // The colour changes once more than 1.5 s has built up, or at once when no colour is
            // set yet. For example, at 60 fps (about 0.0167 s per frame) a change comes roughly
            // every 90 frames.
            if (_colorTime > _colorTimeInterval || MoodManager.CurrentStripeColor == Boov.Colors.None)
            {
                var color = GetRandomBoovColor(MoodManager.CurrentStripeColor);
                info.StripeColor = color;

                _colorTime = 0.0f;

                if (OnStripeColourChange != null)
                    OnStripeColourChange(MoodManager.GetRGB(color), GetMaterialGravityBall(color));
            }
        }

        return info;
    }

    protected void GetColors()
    {
        _colors = LevelManager.Instance.Level.GetColors();
    }

    public override void CancelSpecialMove()
    {
        // Has an effect only while choosing; in any other state the cancel is ignored.
        if (_currentState == StateChoosingBoov)
        {
            base.CancelSpecialMove();
            SetState(StateNormal);
        }
    }

    protected override void OnStateChanged(int oldState, int newState)
    {
        base.OnStateChanged(oldState, newState);

        switch (newState)
        {
            case StateChoosingBoov:
                {
                    // Relies on SpawnTileBall having created the ball in Start.
                    _tileBall.gameObject.SetActive(true);

                    Animator.SetTrigger("Trigger_OhActive");
                    _tileBallAnimator.SetBool("Bool_Ready", true);

                    _stripeFlag = true;
                }
                break;
        }
    }

    private Boov.Colors GetRandomBoovColor(Boov.Colors lastColor)
    {
        if (_colors == null)
            GetColors();
        
        // With zero or one colour there is nothing to shuffle. It returns lastColor if one is set,
        // else the single colour, else Green; for example, colours [Red] with lastColor None gives
        // Red.
        if (_colors.Count <= 1)
        {
            return lastColor != Boov.Colors.None ? lastColor : (_colors.Count > 0 ? _colors[0] : Boov.Colors.Green);
        }

        Boov.Colors color = Boov.Colors.Green;

        if (_colorsRandomStack == null)
        {
            _colorsRandomStack = new List<Boov.Colors>();
        }

        if (_colorsRandomStack.Count == 0 && _colors.Count > 0)
        {
            // Fisher–Yates shuffle of a fresh copy, repeated until the first entry differs from
            // lastColor so a refill does not repeat the previous colour. For example, with [Red,
            // Blue] and lastColor Blue, the bag comes out [Red, Blue].
            do {
                _colorsRandomStack = new List<Boov.Colors>(_colors);
                int n = _colorsRandomStack.Count;
                while (n > 1)
                {
                    n--;
                    // The integer Range excludes its maximum, so k runs from 0 to n inclusive.
                    int k = UnityEngine.Random.Range(0, n + 1);
                    Boov.Colors swap = _colorsRandomStack[k];
                    _colorsRandomStack[k] = _colorsRandomStack[n];
                    _colorsRandomStack[n] = swap;
                }
            } while (_colorsRandomStack[0] == lastColor && lastColor != Boov.Colors.None);
        }

        if (_colorsRandomStack.Count > 0)
        {
            // Pops the front entry; the Green default stays only if the bag is still empty.
            color = _colorsRandomStack[0];
            _colorsRandomStack.RemoveAt(0);
        }

        return color;

    }

    private void SpawnTileBall()
    {
        // The first call instantiates and parents the ball; later calls only reactivate it.
        if (_tileBall == null)
        {
            _tileBall = Instantiate<GravityBall>(TileBall);
            _tileBall.name = "GravityBall";
            _tileBall.transform.parent = GravityBallPosition;
            _tileBall.transform.localPosition = Vector3.zero;
            _tileBall.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
            _tileBall.transform.localScale = new Vector3(150, 150, 150);
            _tileBallAnimator = _tileBall.GetComponentInChildren<Animator>();

            _tileBall.gameObject.SetActive(false);
        }
        else
        {
            _tileBall.gameObject.SetActive(true);
        }

        if (_colors == null) GetColors();

        // None places no restriction on the first colour drawn from the bag.
        Boov.Colors color = GetRandomBoovColor(Boov.Colors.None);
        _tileBall.ChangeColor(MoodManager.GetRGB(color), GetMaterialGravityBall(color));

        // The ball follows stripe colour changes and plays its release when the tile is launched.
        OnStripeColourChange += _tileBall.ChangeColor;
        OnTileLaunched += _tileBall.Released;
    }

    private IEnumerator HighlightBoovsGizmo(Boov.Colors color)
    {
        yield return new WaitForSeconds(0.5f);

        // One damage context is shared by every hit in this sweep.
        Damageable.DamageContext damageContext = Damageable.DamageContext.Initial(Damageable.DamageTypes.BoovMove, this);
        List<Boov> affectedBoovs = LevelManager.Instance.GetBoovListForColor(color);

        // Highlights all matching Boovs first; the shake and the damage come 0.2 s later.
        for (int k = 0; k < affectedBoovs.Count; k++)
        {
            affectedBoovs[k].SetHighlight(true);
        }

        yield return new WaitForSeconds(0.2f);

        GameCamera.Instance.Shake(AbilityShakeIntensity, AbilityShakeDecay, false);

        for (int i = 0; i < affectedBoovs.Count; i++)
        {
            // Each matching Boov takes an amount of 1. OnGravityGizmoEnd fires 2.2 s after the
            // coroutine starts (0.5 + 0.2 + 1.5).
            affectedBoovs[i].CachedDamageable.Damage(damageContext, 1f);
        }

        yield return new WaitForSeconds(1.5f);

        if (OnGravityGizmoEnd != null)
            OnGravityGizmoEnd();
    }

    protected Material GetMaterialGravityBall(Boov.Colors c)
    {
        if (ColorByBoov != null)
        {
            for (int i = 0; i < ColorByBoov.Length; i++)
            {
                if (ColorByBoov[i].ColorName == c)
                {
                    // The colour-blind setting picks between the two materials. If no entry
                    // matches, or the array is null, the method returns null.
                    return HomePlayerProfile.Settings.ColorBlindOn ? ColorByBoov[i].GravityBallMaterialColorBlind : ColorByBoov[i].GravityBallMaterial;
                }
            }
        }
        return null;
    }

    protected override void ResetAnimationFlags()
    {
        base.ResetAnimationFlags();

        // Stops stripe cycling and clears the ball's ready pose alongside the base flags.
        _tileBallAnimator.SetBool("Bool_Ready", false);

        _stripeFlag = false;
    }

    private void PlayReleased()
    {
        _stripeFlag = false;

        Animator.SetTrigger("Trigger_Released");
        _tileBallAnimator.SetTrigger("Trigger_Released");

        if (OnTileLaunched != null)
            OnTileLaunched();
    }

    public void SetEyesShader(Shader shader)
    {
    }

    public override void PlayPowerUserAnimation()
    {
        Animator.SetTrigger("Trigger_LevelPass_Short");
    }

    protected override void SetNameHashes()
    {
        base.SetNameHashes();
        // Cached as a hash so IsInSpecialMoveAnims can compare it against animator state ids.
        _specialAbilityOutState = Animator.StringToHash("SpecialAbility.SpecialAbility_Out");
    }

    protected override bool IsInSpecialMoveAnims(int currentAnimState)
    {
        // The SpecialAbility_Out state also counts as part of the special move.
        return base.IsInSpecialMoveAnims(currentAnimState) ||
               currentAnimState == _specialAbilityOutState;
    }
}

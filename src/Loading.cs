/*
 * Drives a persistent loading overlay, created on first access from a Resources prefab and kept
 * across scene loads. StartLoading fades the listed materials in from transparent to opaque over a
 * given duration and runs a callback once it is fully shown. FinishLoading fades them back out,
 * optionally after a delay in frames, and deactivates the object at the end. Update advances the
 * fade each frame, and the child animators get their speed and bool parameters set to match.
 */
using System;
using UnityEngine;

public class Loading : MonoBehaviour
{
    /// <summary>
    /// Current fade amount from 0 (hidden) to 1 (fully shown), recomputed in Update and passed to
    /// SetAlpha.
    /// </summary>
    public float LoadingAnimationRatio;

    public float InAnimatorsDuration = 1.0f;
    public float OutAnimatorsDuration = 1.0f;

    public MaterialInfo[] FadeMaterials;

    private float _elapsed;
    private float _duration;
    private int _delayInFrames;

    private Action _onAnimationFinishedDelegate;

    private Animator[] _cachedAnimators;

    private static Loading sInstance;

    public static Loading Instance
    {
        get
        {
            if (sInstance == null)
            {
                var loadingBase = Resources.Load<Loading>("Loading");
                sInstance = Instantiate(loadingBase);

                DontDestroyOnLoad(sInstance.gameObject);
            }

            return sInstance;
        }
    }

    void Awake()
    {
        _cachedAnimators = gameObject.GetComponentsInChildren<Animator>();
    }

    public bool FadingIn { get; private set; }

    /// <summary>
    /// Reports whether the overlay exists without creating it, unlike the Instance getter.
    /// </summary>
    public static bool IsValid { get { return sInstance != null; } }

    public void Update()
    {
        // The frame delay only holds a fade-out: with delayInFrames 2, the overlay stays fully
        // opaque for two frames before time starts counting.
        if (!FadingIn && _delayInFrames > 0)
        {
            _delayInFrames--;

            return;
        }

        // Unscaled time keeps the fade running when timeScale is zero, and the clamp stops one
        // long hitch frame from skipping most of the fade.
        _elapsed += Mathf.Clamp(Time.unscaledDeltaTime, 0f, Time.maximumDeltaTime);

        // Once finished, the callback runs a single time; the end state is held on every later
        // frame while the object stays active, which is the case after a fade-in.
        if (_elapsed >= _duration)
        {
            LoadingAnimationRatio = FadingIn ? 1.0f : 0.0f;

            if (_onAnimationFinishedDelegate != null)
            {
                // The delegate is cleared before it runs, so a callback that calls StartLoading
                // again keeps the new delegate it installs.
                var onFinished = _onAnimationFinishedDelegate;
                _onAnimationFinishedDelegate = null;
                onFinished();
            }

            if (!FadingIn)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            // For example, duration 0.5 and elapsed 0.2 give 0.4, or 0.6 when fading out. A zero
            // duration always takes the finished branch above, so this division never sees zero.
            LoadingAnimationRatio = Mathf.Min(1.0f, _elapsed / _duration);

            if (!FadingIn)
            {
                LoadingAnimationRatio = 1.0f - LoadingAnimationRatio;
            }
        }

        SetAlpha(LoadingAnimationRatio);
    }

    public void StartLoading(InTransition inTransition, float duration, Action onStarted)
    { 
        _duration = duration;
        _elapsed = 0.0f;

        LoadingAnimationRatio = 0.0f;

        _onAnimationFinishedDelegate = onStarted;

        gameObject.SetActive(true);
        SetAlpha(0.0f);

        FadingIn = true;

        // Scales the animators so a clip authored for InAnimatorsDuration fits the requested time:
        // 1 s over a 0.5 s fade gives speed 2.
        SetAnimatorsSpeed(InAnimatorsDuration / duration);
        // Resets the out-transition flags a previous FinishLoading left set.
        ClearAnimatorsParameters();

        AudioController.Play("sfx_ui_transition_in");
    }

    private void SetAlpha(float ratio)
    {
        for (int i = 0; i < FadeMaterials.Length; ++i)
        {
            // The alpha is scaled from the stored OriginalColor rather than the material's current
            // color, so repeated calls don't compound and RGB stays unchanged.
            FadeMaterials[i].Material.SetColor(FadeMaterials[i].ColorParameterName, FadeMaterials[i].OriginalColor * new Color(1.0f, 1.0f, 1.0f, ratio));
        }
    }

    public void FinishLoading(OutTransition outTransition, float duration, int delayInFrames = 0)
    {
        _duration = duration;
        _delayInFrames = delayInFrames;

        _elapsed = 0.0f;

        gameObject.SetActive(true);

        LoadingAnimationRatio = 1.0f;

        SetAlpha(1.0f);

        SetAnimatorsLoadingCompletionParameter(outTransition, true);

        FadingIn = false;

        // For GoingUp the animator speed is left as the last StartLoading set it.
        if (outTransition == OutTransition.Normal)
        {
            SetAnimatorsSpeed(OutAnimatorsDuration / duration);
        }

        AudioController.Play("sfx_ui_transition_out");
    }

    private void SetAnimatorsSpeed(float speed)
    {
        for (int i = 0; i < _cachedAnimators.Length; ++i)
        {
            _cachedAnimators[i].speed = speed;
        }
    }

    private void ClearAnimatorsParameters()
    {
        for (int i = 0; i < _cachedAnimators.Length; ++i)
        {
            _cachedAnimators[i].SetBool("IsNormalOutTransition", false);
            _cachedAnimators[i].SetBool("IsGoingUpOutTransition", false);
            _cachedAnimators[i].SetBool("LoadingCompleted", false);
        }
    }

    private void SetAnimatorsLoadingCompletionParameter(OutTransition outTransition, bool value)
    {
        for (int i = 0; i < _cachedAnimators.Length; ++i)
        {
            // Only the flag for the chosen transition is set; the other keeps the false value from
            // ClearAnimatorsParameters.
            _cachedAnimators[i].SetBool(outTransition == OutTransition.Normal ? "IsNormalOutTransition" : "IsGoingUpOutTransition", value);
            _cachedAnimators[i].SetBool("LoadingCompleted", value);
        }
    }

    [Serializable]
    public struct MaterialInfo
    {
        public Material Material;
        public Color OriginalColor;
        public string ColorParameterName;
    }

    public enum InTransition
    {
        Normal = 0
    }

    public enum OutTransition
    {
        Normal,
        GoingUp
    }
}

/*
 * Animates an object's scale, position offset and child alpha along curves, through the states
 * Hidden, EasingIn, Shown and EasingOut. Each Update advances the state timer, lets UpdateState
 * pick at most one transition from the delegates and timers, moves the animation time up or down,
 * and samples the curves relative to the rest pose captured in Start. Times use unscaled delta
 * capped at maximumDeltaTime, so changing timeScale does not affect it. SetState raises OnShown,
 * OnEasingOut and OnHidden as those states are entered.
 */
using System;
using UnityEngine;

public class EaseInEaseOutAnimator : MonoBehaviour
{
    public enum States
    {
        Hidden,
        EasingIn,
        Shown,
        EasingOut
    }

    public float EaseInSpeed = 2f;
    public float EaseOutSpeed = 2f;

    public float StayTime = 2f;
    public float AnimationDelay;

    public bool AnimateScale;
    public AnimationCurve Scale;

    public bool AnimateScaleY;
    public AnimationCurve ScaleY;

    public bool AnimateAlpha;
    public AnimationCurve Alpha;

    public bool AnimateY;
    public AnimationCurve Y;

    public bool AnimateX;
    public AnimationCurve X;

    public bool AlwaysStay;
    public float OffsetY;
    public float OffsetX;

    /// <summary>
    /// Polled every frame: while it returns true, a hidden or easing-out object starts easing in,
    /// and a shown one does not time out.
    /// </summary>
    public Func<bool> MustStayShownDelegate { get; set; }
    /// <summary>
    /// While it returns true, a shown or easing-in object starts easing out. The show delegate is
    /// checked first and wins.
    /// </summary>
    public Func<bool> MustStayHiddenDelegate { get; set; }
    public Action OnShown { get; set; }
    public Action OnEasingOut { get; set; }
    public Action OnHidden { get; set; }

    private States _currentState = States.Hidden;
    private float _elapsedTimeInState;
    /// <summary>
    /// Curve time plus AnimationDelay: 0 when hidden, 1 + AnimationDelay when fully shown.
    /// </summary>
    private float _elapsedTimeForAnimation;
    /// <summary>
    /// Sentinel that differs from any real time, so the first UpdateAnimation call always applies a
    /// pose.
    /// </summary>
    private float _oldElapsedTimeForAnimation = float.MinValue;
    private Transform _cachedTransform;

    /// <summary>
    /// MinValue marks a rest pose not yet captured; GetPositionWithOffsets checks for it.
    /// </summary>
    private Vector3 _originalLocalPosition = new Vector3(float.MinValue, float.MinValue, float.MinValue);
    private Vector3 _originalLocalScale = new Vector3(float.MinValue, float.MinValue, float.MinValue);

    private tk2dBaseSprite[] _childSprites;
    private tk2dTextMesh[] _childTextMeshes;
    private MeshFilter _cachedMeshFilter;

    public States CurrentState
    {
        get { return _currentState; }
    }

    void Awake()
    {
        _cachedTransform = transform;
        _childSprites = GetComponentsInChildren<tk2dBaseSprite>();
        _childTextMeshes = GetComponentsInChildren<tk2dTextMesh>();
        _cachedMeshFilter = GetComponent<MeshFilter>();
    }

    void Start()
    {
        UpdateOriginalPositionAndScale();
        UpdateAnimation();
    }

    void Update()
    {
        // Once an object has been hidden for more than a frame, only the state timer advances
        // until the show delegate asks for it. The first frame after entering Hidden still runs in
        // full, so the pose at time 0 gets applied.
        if(_currentState == States.Hidden && _elapsedTimeInState > 0)
        {
            if(MustStayShownDelegate == null || !MustStayShownDelegate())
            {
                _elapsedTimeInState += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
                return;
            }
        }

        _elapsedTimeInState += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

        UpdateState();
        UpdateAnimationTime();
        UpdateAnimation();
    }

    private void UpdateAnimationTime()
    {
        float deltaTime = Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
        // Example: EaseInSpeed 2 and AnimationDelay 0.5 need 0.75 s to reach 1.5, at which point
        // UpdateState switches to Shown. The curves stay at time 0 during the first 0.25 s.
        if (_currentState == States.EasingIn && _elapsedTimeForAnimation - AnimationDelay < 1)
        {
            _elapsedTimeForAnimation += deltaTime * EaseInSpeed;
        }
        else if (_currentState == States.EasingOut && _elapsedTimeForAnimation > 0)
        {
            // Counts down from 1 + AnimationDelay. With speed 2 and delay 0.5, the curves run from
            // 1 to 0 in 0.5 s, then hold at 0 for 0.25 s before Hidden.
            _elapsedTimeForAnimation -= deltaTime * EaseOutSpeed;
        }
    }

    private void UpdateState()
    {
        if (_currentState != States.Shown && _currentState != States.EasingIn && MustStayShownDelegate != null && MustStayShownDelegate())
        {
            SetState(States.EasingIn);
        }
        else if (_currentState != States.Hidden && _currentState != States.EasingOut && MustStayHiddenDelegate != null && MustStayHiddenDelegate())
        {
            SetState(States.EasingOut);
        }
        else if (_currentState == States.EasingIn && _elapsedTimeForAnimation - AnimationDelay >= 1)
        {
            SetState(States.Shown);
        }
        else if (_currentState == States.Shown && _elapsedTimeInState > StayTime && !AlwaysStay
                    && (MustStayShownDelegate == null || !MustStayShownDelegate()))
        {
            SetState(States.EasingOut);
        }
        else if (_currentState == States.EasingOut && _elapsedTimeForAnimation <= 0)
        {
            SetState(States.Hidden);
        }
    }

    private void UpdateAnimation()
    {
        // Nothing is written while the time is unchanged, as when Shown or Hidden, so transform
        // changes made elsewhere are kept in those states.
        if (_oldElapsedTimeForAnimation == _elapsedTimeForAnimation)
        {
            return;
        }

        float elapsedTime = _elapsedTimeForAnimation - AnimationDelay;
        if (elapsedTime < 0)
        {
            elapsedTime = 0;
        }

        Vector3 newScale = _cachedTransform.localScale;
        if (AnimateScaleY)
        {
            // An empty or missing ScaleY curve leaves the Y scale at factor 1.
            newScale = new Vector3(_originalLocalScale.x, _originalLocalScale.y * (ScaleY != null && ScaleY.keys.Length > 0 ? ScaleY.Evaluate(elapsedTime) : 1), _originalLocalScale.z);
        }

        if (AnimateScale)
        {
            // Applied after ScaleY, so it overrides it when both flags are set.
            newScale = _originalLocalScale * Scale.Evaluate(elapsedTime);
        }

        if (_cachedTransform.localScale != newScale)
        {
            _cachedTransform.localScale = newScale;
        }

        // Curve values scale OffsetX and OffsetY, so a value of 1 puts the object at rest pose
        // plus offset. Position is rewritten from the rest pose even when neither axis animates.
        _cachedTransform.localPosition = _originalLocalPosition + new Vector3(AnimateX ? X.Evaluate(elapsedTime) * OffsetX : 0, AnimateY ? Y.Evaluate(elapsedTime) * OffsetY : 0, 0);

        if (AnimateAlpha)
        {
            float alpha = Alpha.Evaluate(elapsedTime);
            SetAlpha(alpha);
        }

        _oldElapsedTimeForAnimation = _elapsedTimeForAnimation;
    }

    /// <summary>
    /// Returns the fully offset rest position, plus the extra offset, in world space through the
    /// parent. If Start has not captured a rest pose yet, it uses the current local position
    /// instead.
    /// </summary>
    public Vector3 GetPositionWithOffsets(Vector3 additionnalOffset)
    {
        Vector3 position = _originalLocalPosition;
        if(position.x == float.MinValue)
        {
            position = _cachedTransform.localPosition;
        }
        position += new Vector3(OffsetX, OffsetY, 0);
        position += additionnalOffset;
        return _cachedTransform.parent.TransformPoint(position);
    }

    public void SetAlpha(float alpha)
    {
        for (int i = 0; i < _childSprites.Length; i++)
        {
            tk2dBaseSprite childSprite = _childSprites[i];
            childSprite.color = new Color(childSprite.color.r, childSprite.color.g, childSprite.color.b, alpha);
        }

        for (int i = 0; i < _childTextMeshes.Length; i++)
        {
            tk2dTextMesh ChildTextMesh = _childTextMeshes[i];
            ChildTextMesh.color = new Color(ChildTextMesh.color.r, ChildTextMesh.color.g, ChildTextMesh.color.b, alpha);
            if (ChildTextMesh.useGradient)
            {
                ChildTextMesh.color2 = new Color(ChildTextMesh.color2.r, ChildTextMesh.color2.g, ChildTextMesh.color2.b, alpha);
            }
        }

        // Vertex colours are used only when there are no tk2d children. The byte cast truncates,
        // so an alpha of 0.5 gives 127.
        if (_childSprites.Length == 0 && _childTextMeshes.Length == 0 && _cachedMeshFilter != null)
        {
            Color32[] newColors = _cachedMeshFilter.mesh.colors32;

            for (int i = 0; i < newColors.Length; i++)
            {
                newColors[i].a = (byte)(alpha * 255);
            }
            _cachedMeshFilter.mesh.colors32 = newColors;
        }
    }

    /// <summary>
    /// Call this after moving or resizing the object elsewhere so that later animation is relative
    /// to the new pose. It does nothing before Awake.
    /// </summary>
    public void UpdateOriginalPositionAndScale()
    {
        if (_cachedTransform != null)
        {
            _originalLocalPosition = _cachedTransform.localPosition;
            _originalLocalScale = _cachedTransform.localScale;
        }
    }

    public void SetOriginalLocalScale(Vector3 scale)
    {
        _originalLocalScale = scale;
    }
    
    /// <summary>
    /// Hidden resets the animation time to 0 and Shown jumps it to the end; EasingIn and EasingOut
    /// keep the current time, so reversing midway carries on from the same pose. Every call resets
    /// the state timer.
    /// </summary>
    private void SetState(States newState)
    {
        if (newState == States.Hidden)
        {
            _elapsedTimeForAnimation = 0;
            if(OnHidden != null)
            {
                OnHidden();
            }
        }
        else if (newState == States.Shown)
        {
            _elapsedTimeForAnimation = 1 + AnimationDelay;
            if(OnShown != null)
            {
                OnShown();
            }
        }
        else if (newState == States.EasingOut)
        {
            if(OnEasingOut != null)
            {
                OnEasingOut();
            }
        }

        _elapsedTimeInState = 0;
        _currentState = newState;
    }

    public void EaseIn()
    {
        SetState(States.EasingIn);
    }

    public void EaseOut()
    {
        SetState(States.EasingOut);
    }

    public void Hide()
    {
        // SetState does not sample the curves, so the new pose appears on the next Update.
        SetState(States.Hidden);
    }

    public void Show()
    {
        SetState(States.Shown);
    }
}

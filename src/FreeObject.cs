/*
 * Animates a released level object through a small state machine run by Update. From Idle it
 * either rises 15 units and is recycled after 1.5 s, or, when ShouldGoToGoal is set, swells in
 * place and then eases toward GoalPosition and GoalFinalScale. On arrival it calls OnArrivedToGoal
 * and is either recycled or held in FixedPosition, the only state where IsStable is true. SetState
 * restarts the timer and lets OnStateChange capture the start and end points or switch layers
 * before the next frame uses them.
 */
using System;
using UnityEngine;

public class FreeObject : LevelObject
{
    // Lifting
    public const float FoompFreeLevelObjectScalingRateMultiplier = 1f;
    /// <summary>
    /// Lifting ends when the scaling rate reaches this value, about 0.6 s at the 1.0 multiplier;
    /// the same value sets how fast the lerp factor grows while going to the goal.
    /// </summary>
    public const float FoompFreeLevelObjectScalingRateMax = 0.6f; // do not change this if you dont want to change functionality

    public Transform TransformFreeLevelObject;
    [HideInInspector] public Vector3 GoalPosition;
    [HideInInspector] public Vector3 GoalStartScale;
    [HideInInspector] public Vector3 GoalFinalScale;
    [HideInInspector] public bool ShouldGoToGoal;
    [HideInInspector] public Action OnArrivedToGoal;
    public bool StayAtGoalPosition; // stays in goal position till end of level (hanging effect instead of disappearing)

    protected State _state;
    protected enum State
    {
        Idle,
        MovingToMiddle,
        GoingUp,
        Lifting,
        GoingToGoal,
		FixedPosition
    }
    protected float _stateTime;

    public override bool IsStable
    {
        get
        {
            return _state == State.FixedPosition;
        }
    }

    protected Vector3 _freeingMovementStart;
    protected Vector3 _freeingMovementEnd;

    protected float _scalingRate;

    protected int _defaultLayer;
    protected int _uitempLayer;

    protected override void Awake()
    {
        base.Awake();

        // Layer indices are looked up once; Lifting moves the whole hierarchy, inactive children
        // included, to UItemp, and Reset brings it back to Default.
        _defaultLayer = LayerMask.NameToLayer("Default");
        _uitempLayer = LayerMask.NameToLayer("UItemp");
    }

    public override void Reset()
    {
        base.Reset();

        _state = State.Idle;
        ShouldGoToGoal = false;
        _stateTime = 0.0f;
        _scalingRate = 0.0f;
        _cachedTransform.localScale = new Vector3(1, 1, 1);
        OnArrivedToGoal = null;
        SetLayerRecursively(_cachedGameObject, _defaultLayer);
    }

    void Update()
    {
        // While paused, the timer, movement and rotation settling all stop.
        if (Time.timeScale == 0)
            return;

        _stateTime += Time.deltaTime;

        switch (_state)
        {
            case State.Idle:
                // Idle lasts one frame, so ShouldGoToGoal must be set before this first Update for
                // the goal path to be taken.
                SetState(ShouldGoToGoal ? State.Lifting : State.GoingUp);
                break;
            case State.Lifting:
                _scalingRate += Time.deltaTime * FoompFreeLevelObjectScalingRateMultiplier;
                // The lerp factor grows every frame, so the swell toward 1.25 times the start
                // scale speeds up during this state.
                _cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale, 1.25f * GoalStartScale, _scalingRate);

                if (_scalingRate >= FoompFreeLevelObjectScalingRateMax)
                {
                    _scalingRate = 0.0f;
                    SetState(State.GoingToGoal);
                    // Only z changes here, set to 100 below GoalPosition.z; x and y are kept for
                    // the easing that follows.
                    _cachedTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y, GoalPosition.z - 100);
                }
                break;
           case State.MovingToMiddle:
                {
                    const float duration = 1f;
                    _cachedTransform.position = GetProgress(_freeingMovementStart, _freeingMovementEnd, duration, Mathf.Min(_stateTime, duration));
                    // Eases over 1 s to the point picked in OnStateChange, then holds there until
                    // 1.5 s before switching to GoingUp.
                    if (_stateTime > 1.5f)
                    {
                        SetState(State.GoingUp);
                    }
                }
                break;
           case State.GoingUp:
                {
                    const float duration = 2f;
                    _cachedTransform.position = GetProgress(_freeingMovementStart, _freeingMovementEnd, duration, Mathf.Min(_stateTime, duration));
                    // The rise is eased over 2 s, but recycling happens after 1.5 s, when
                    // GetProgress has covered 13.125 of the 15 units.
                    if (_stateTime > 1.5f)
                    {
                        LevelManager.Instance.RecycleObject(this);
                    }
                }
                break;
           case State.GoingToGoal:
                  // The factor grows by 0.6 per second and Lerp clamps it at 1, so after about
                  // 1.67 s position and scale equal the goal and the arrival test passes.
                  _scalingRate += Time.deltaTime * FoompFreeLevelObjectScalingRateMax;  
                _cachedTransform.position = Vector3.Lerp(_cachedTransform.position, GoalPosition, _scalingRate);
                _cachedTransform.localScale = Vector3.Lerp(_cachedTransform.localScale, GoalFinalScale, _scalingRate);
                if (VectorsApproximatelyEqual(_cachedTransform.position, GoalPosition))
                {
                    _cachedTransform.position = GoalPosition;

                    if (OnArrivedToGoal != null)
                        OnArrivedToGoal();

                    if (StayAtGoalPosition)
                        SetState(State.FixedPosition);
                    else
                        LevelManager.Instance.RecycleObject(this);
                }
                break;
        }

        // Frame-rate independent damping: the remaining rotation shrinks to 10% per second; a 0.5
        // s frame keeps 0.1^0.5 ≈ 0.316, so Lerp moves 68.4% of the way to identity.
        float transformFreeLevelObjectResetRotation = Mathf.Pow(0.1f, Time.deltaTime);
        TransformFreeLevelObject.rotation = Quaternion.Lerp(TransformFreeLevelObject.rotation, Quaternion.identity, 1f - transformFreeLevelObjectResetRotation);

    }

      bool VectorsApproximatelyEqual(Vector3 vectorOne, Vector3 vectorTwo)
    {
        float equalityPercent = 0.001f;
        Vector3 sub = vectorOne - vectorTwo;
        // The tolerance is 0.1% of vectorOne's length: at distance 100 from the origin a gap up to
        // 0.1 counts as equal, and at the origin only an exact match passes.
        return sub.sqrMagnitude <= (vectorOne * equalityPercent).sqrMagnitude;
    }

    void SetState(State newState)
    {
        _state = newState;
        _stateTime = 0.0f;

        OnStateChange(_state);
    }

    static void SetLayerRecursively(GameObject go, int layerNumber)
    {
        if (go == null)
            return;

        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    void OnStateChange(State newState)
    {
        switch (newState)
        {
            case State.Idle:
                break;

            case State.MovingToMiddle:
                {
                    const float RandomHalfWidth = 0.8f; // this is in world coord.

                    Vector3 middlePoint = new Vector3((float)Screen.width / 2, (float)Screen.height / 2, 0f);
                    middlePoint = LevelManager.Instance.GameCamera.ScreenToWorldPoint(middlePoint);
                    _freeingMovementStart = _cachedTransform.position;
                    // The target is the screen centre in world space, jittered by up to 0.8 units
                    // in x and y, with the current z kept.
                    _freeingMovementEnd = new Vector3(
                        middlePoint.x + UnityEngine.Random.Range(-RandomHalfWidth, RandomHalfWidth),
                        middlePoint.y + UnityEngine.Random.Range(-RandomHalfWidth, RandomHalfWidth),
                        _cachedTransform.position.z);
                    break;
                }
            case State.GoingUp:
                    _freeingMovementStart = _cachedTransform.position;
                    // Captured on entry, so GoingUp eases from wherever the object was when the
                    // state began.
                    _freeingMovementEnd = _freeingMovementStart + new Vector3(0f, 15.0f, 0f);
                break;
            case State.Lifting:
                _scalingRate = 0.0f;
                SetLayerRecursively(_cachedGameObject, _uitempLayer);
                break;

            case State.GoingToGoal:
                _scalingRate = 0.0f;
                break;
        }
    }

    Vector3 GetProgress(Vector3 startValue, Vector3 endValue, float duration, float timeSinceStarted)
    {
        return new Vector3(
            GetProgress(startValue.x, endValue.x, duration, timeSinceStarted),
            GetProgress(startValue.y, endValue.y, duration, timeSinceStarted),
            GetProgress(startValue.z, endValue.z, duration, timeSinceStarted));
    }

    /// <summary>
    /// Quadratic ease-in-out over duration: going from 0 to 15 over 2 s gives 1.875 at 0.5 s, 7.5
    /// at 1 s and 13.125 at 1.5 s.
    /// </summary>
    protected float GetProgress(float startValue, float endValue, float duration, float timeSinceStarted)
    {
        var c = (endValue - startValue);
        timeSinceStarted /= (duration / 2);
        if (timeSinceStarted < 1.0f)
            return c / 2.0f * timeSinceStarted * timeSinceStarted + startValue;
        timeSinceStarted -= 1.0f;
        return -c / 2.0f * (timeSinceStarted * (timeSinceStarted - 2.0f) - 1.0f) + startValue;
    }
}

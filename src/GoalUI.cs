/*
 * Drives a HUD widget for one level goal. Init stores the goal and level, writes the first text,
 * enters Inactive, lets subclasses build visuals in InitUI, then runs Update once. After that,
 * Update polls the goal each frame, moves between Inactive, InProgress and Completed, and
 * refreshes text and pulse animations when the polled count changes. The progress sound plays only
 * once the level manager is past its None and Initializing states. SwitchState is the one place
 * that toggles the success icon and HideOnCompletion, and Update does nothing until Init has set a
 * goal.
 */
using UnityEngine;

public class GoalUI : MonoBehaviour
{
    public tk2dTextMesh CompletionTextMesh;
    public tk2dSprite SuccessIcon;
    public GameObject HideOnCompletion;

    protected BaseLevel _level;
    protected GoalBase _goal;
    /// <summary>
    /// The int.MinValue start values make the first poll report a change, unless the count itself
    /// equals int.MinValue.
    /// </summary>
    protected int _oldCount = int.MinValue;
    protected int _oldInactiveCount = int.MinValue;

    protected GoalState _currentState;
    private Transform _cachedTransform;
    private Renderer _cachedCompletionTextMeshRenderer;
    protected PulseAnimator[] _pulsers;

    private bool _inGoalBanner = false;
    public bool InGoalBanner
    {
        get
        {
            return _inGoalBanner;
        }
        // Setting true forces the InGoalBanner state. Setting false only clears the flag and
        // leaves the state as it is, so the widget stays idle until SwitchState is called again.
        set
        {
            if (value)
            {
                SwitchState(GoalState.InGoalBanner);
            }
            _inGoalBanner = value;
        }
    }

    public Renderer CachedCompletionTextMeshRenderer
    {
        get
        {
            if (_cachedCompletionTextMeshRenderer == null)
            {
                _cachedCompletionTextMeshRenderer = CompletionTextMesh.GetComponent<Renderer>();
            }
            return _cachedCompletionTextMeshRenderer;
        }
    }

    public Transform CachedTransform
    {
        get
        {
            if (_cachedTransform == null)
            {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }
    }

    protected enum GoalState
    {
        InProgress,
        Completed,
        Inactive,
        InGoalBanner
    }

    public virtual bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true)
    {
        return false;
    }

    public virtual Vector3 GetIconPosition()
    {
        return CachedTransform.position;
    }

    public bool IsCompleted()
    {
        return _goal.IsAchieved();
    }

    /// <summary>
    /// The pulsers are gathered once here, and UpdateProgress loops over them, so Init has to run
    /// after Awake.
    /// </summary>
    private void Awake()
    {
        _pulsers = GetComponentsInChildren<PulseAnimator>();
    }

    public virtual void Init(GoalBase goal, BaseLevel level)
    {
        _level = level;
        _goal = goal;
        // The text is refreshed before the state switch, and the trailing Update applies any
        // Inactive-to-InProgress move in the same frame.
        UpdateProgress();
        SwitchState(GoalState.Inactive);
        InitUI();
        Update();
    }

    public GoalBase GetGoal()
    {
        return _goal;
    }

    public virtual float GetWidth()
    {
        return CachedCompletionTextMeshRenderer.bounds.extents.x * 2.0f;
    }

    public virtual float GetHeight()
    {
        return CachedCompletionTextMeshRenderer.bounds.extents.y * 2.0f;
    }

    public virtual void InitUI()
    {

    }

    /// <summary>
    /// Completed is the only state that shows SuccessIcon, and every other state shows
    /// HideOnCompletion, so the two are always opposite.
    /// </summary>
    protected void SwitchState(GoalState state)
    {
        SuccessIcon.gameObject.SetActive(state == GoalState.Completed);
        HideOnCompletion.SetActive(state == GoalState.InProgress
                    || state == GoalState.Inactive
                    || state == GoalState.InGoalBanner);
        _currentState = state;
    }

    protected virtual bool HasProgressChanged()
    {
        int count = _goal.GetCompletedValue();
        if (_oldCount != count)
        {
            _oldCount = count;
            return true;
        }
        return false;
    }

    protected virtual bool HasInactiveProgressChanged()
    {
        int count = _goal.InactiveCompletedValue;
        if (_oldInactiveCount != count)
        {
            _oldInactiveCount = count;
            return true;
        }
        return false;
    }

    protected virtual string GetProgressChangedSound()
    {
        return "sfx_ui_score_subtract";
    }

    protected virtual void Update()
    {
        if (_goal == null)
        {
            return;
        }

        // InGoalBanner has no case here, so while in that state nothing is polled.
        switch (_currentState)
        {
            case GoalState.InProgress:
                if (HasProgressChanged())
                {
                    DoUpdateProgress();
                }
                if (_goal.IsAchieved())
                {
                    SwitchState(GoalState.Completed);
                }
                break;
            case GoalState.Completed:
                if (!_goal.IsAchieved())
                {
                    SwitchState(GoalState.InProgress);
                }
                break;
            // The switch to InProgress only takes effect next frame; this frame still compares the
            // inactive count.
            case GoalState.Inactive:
                if (_goal.Active)
                {
                    SwitchState(GoalState.InProgress);
                }
                if (HasInactiveProgressChanged())
                {
                    DoUpdateProgress();
                }
                break;
        }
    }

    private void DoUpdateProgress()
    {
        UpdateProgress();
        // The sound is skipped while the level is in None or Initializing, so refreshes during
        // setup stay silent.
        if (LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.None &&
            LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Initializing)
        {
            AudioController.Play(GetProgressChangedSound());
        }
    }

    protected virtual void UpdateProgress()
    {
        for (int i = 0; i < _pulsers.Length; i++)
        {
            _pulsers[i].Pulse();
        }
        if (CompletionTextMesh != null)
        {
            CompletionTextMesh.text = GetCompletionText();
        }
    }

    /// <summary>
    /// Shows the remaining count, clamped at zero. For example, a target of 20 with 23 completed
    /// gives max(-3, 0) = 0. An inactive goal subtracts InactiveCompletedValue instead.
    /// </summary>
    protected virtual string GetCompletionText()
    {
        return SellariaLocalization.Instance.GetFormattedInt(Mathf.Max(_goal.GetCompletionValueForLevel(_level) -
            (!_goal.Active ? _goal.InactiveCompletedValue : _goal.GetCompletedValue()), 0));
    }
    /// <summary>
    /// Returns to Inactive but leaves the stored old counts unchanged.
    /// </summary>
    public virtual void ResetGoalUI()
    {
        UpdateProgress();
        SwitchState(GoalState.Inactive);
    }
}

/*
 * Drives a playable character whose special move advances the level's goals. Activating the move
 * enters StateSpecialAbility, which collects the clear bubbles on screen, starts a waves effect
 * over the goal panel and starts a camera shake. Using the move stops those effects and calls
 * CompleteObjectives, which pushes each supported goal forward by about
 * ObjectiveCompletionPercentage of what remains. Each collected bubble then takes one point of
 * damage, and the character returns to the normal state. Cancelling stops the effects and returns
 * to the normal state without any progress.
 */
using UnityEngine;

using System;

using System.Collections.Generic;

public class Pig : Character
{
	// Events
    public event Action OnCharacterReady = delegate {};
    public event Action OnSpecialAbilityUsed;
    
    // Properties
    public float ObjectiveCompletionPercentage = 0.1f;
    /// <summary>
    /// Intensity and decay for the camera shake started on entering the special ability state.
    /// </summary>
    public float AbilityShakeIntensity = 0.1f;
    public float AbilityShakeDecay = 0.01f;
    
    // Overrides
    public override string Id { get { return kPig; } }
    public override string SpecialMovePurchasableId { get { return "PigAbilityRefill"; } }
    
    public const int StateSpecialAbility = 2;

    // State
    private List<Bubble> _clearBubblesOnScreen = new List<Bubble>();
    /// <summary>
    /// Waves effect started on entering the special ability state; it stays null until then, and
    /// both the use and cancel paths null-check it.
    /// </summary>
    private FXHelper.Effect _wavesFx;
    private int _specialAbilityOutState;
    
    #region Unity Methods
    protected override void Awake()
    {
        base.Awake();
        GameHUD.Instance.SetPowerMoveText(SellariaLocalization.Instance.GetValue("PigPowerMove_Activated_Message"));
	}
    #endregion

    #region Virtual Functions
    protected override string GetGameEndTriggerName(bool pass, LevelManager.WinAnimationLength length)
	{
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
        }
        
        return string.Empty;
	}
    
    protected override void ActivateSpecialMove()
    {
        base.ActivateSpecialMove();
        SetState(Pig.StateSpecialAbility);
        
        if (this.OnCharacterReady != null)
            this.OnCharacterReady();
    }
    #endregion
	
	#region Complete Objectives
    void CompleteObjectives()
    {
        // Feedback FX plays over every goal UI before any goal is processed; goal types other than
        // the four handled below get no progress.
        List<GoalBase> goals = LevelManager.Instance.Level.Goals;
        
        for (int i = 0; i < GameHUD.Instance.GoalContainer.GoalUIs.Count; ++i)
        {
            FXHelper.Instance.PlayInstantEffect("FX_ScoreFeedback_PigAbility", GameHUD.Instance.GoalContainer.GoalUIs[i].CachedTransform.position, Quaternion.identity, null);
        }
        
        for (int i = 0; i < goals.Count; ++i)
        {
            GoalBase goal = goals[i];
            if (goal is MatchGoal)
            {
                CompleteMatchGoal(goal as MatchGoal);
            }
            else if (goal is ClearObstacles)
            {
                CompleteClearObstacles(goal as ClearObstacles);
            }
            else if (goal is EarnMinimumScore)
            {
                CompleteEarnMinimumScore(goal as EarnMinimumScore);
            }
            else if (goal is BoovPowerGoal)
            {
                CompleteBoovPowerGoal(goal as BoovPowerGoal);
            }
        }
    }
    
    private void CompleteMatchGoal(MatchGoal Goal)
    {
        // Remaining is the target minus progress so far. Progress comes from GetCompletedValue for
        // active goals and from InactiveCompletedValue otherwise.
        int completionValue = Goal.GetCompletionValueForLevel(LevelManager.Instance.Level);
        completionValue -= (Goal.Active) ? Goal.GetCompletedValue() : Goal.InactiveCompletedValue;
        // At least one is granted, then the count is clamped to what remains. Example with 0.1: 18
        // remaining gives 1.8, rounded to 2. 3 remaining gives 0.3, rounded to 0 and raised to 1.
        // 0 remaining is clamped to 0, so nothing registers. Math.Round rounds halves to even, so
        // 25 remaining gives 2.
        int count = Math.Max(1, (int)Math.Round(completionValue * this.ObjectiveCompletionPercentage, 0));
        if (count > completionValue) count = completionValue;
        
        for (int i = 0; i < count; ++i)
        {
            LevelManager.Instance.RegisterBoovMatch(Goal.Color);
        }
        
        // Inactive goals take their progress from InactiveCompletedValue, so the granted count is
        // added there to keep the next remaining calculation in step.
        if (!Goal.Active)
        {
            Goal.InactiveCompletedValue += count;
        }
    }
    
    private void CompleteClearObstacles(ClearObstacles Goal)
    {
        // These obstacle types use the same remaining-based count as match goals, registered under
        // the enum value's name; obstacle types not listed here get nothing.
        switch (Goal.Obstacle)
        {
            case ClearObstacles.ObstacleType.Frozen:
            case ClearObstacles.ObstacleType.BoovCluster:
            case ClearObstacles.ObstacleType.ObjectDelivery:
            case ClearObstacles.ObstacleType.Bomb:
            case ClearObstacles.ObstacleType.BoovBaby:
            case ClearObstacles.ObstacleType.Switch:
            case ClearObstacles.ObstacleType.LineDestroyerObject:
            case ClearObstacles.ObstacleType.Bubble:
                int completionValue = Goal.GetCompletionValueForLevel(LevelManager.Instance.Level);
                completionValue -= (Goal.Active) ? Goal.GetCompletedValue() : Goal.InactiveCompletedValue;
                int count = Math.Max(1, (int)Math.Round(completionValue * this.ObjectiveCompletionPercentage, 0));
                if (count > completionValue) count = completionValue;
                
                for (int i = 0; i < count; ++i)
                {
                    LevelManager.Instance.RegisterObstacleMatch(Goal.Obstacle.ToString());
                }
                
                if (!Goal.Active)
                {
                    Goal.InactiveCompletedValue += count;
                }
                break;
            case ClearObstacles.ObstacleType.Gorg:
                // Every Gorg on the board is damaged by max(1, TotalHP × percentage): 20 HP gives
                // 2, and 5 HP gives 0.5, raised to 1. All Gorgs are collected first and damaged
                // afterwards.
                List<Gorg> gorgs = new List<Gorg>();
                List<LevelObject> objects = LevelManager.Instance.Objects;
                for (int i = 0; i < objects.Count; ++i)
                {
                    if (objects[i] is Gorg)
                    {
                        gorgs.Add(objects[i] as Gorg);
                    }
                }
                
                for (int i = 0; i < gorgs.Count; ++i)
                {
                    gorgs[i].CachedDamageable.Damage(Damageable.DamageContext.Initial(Damageable.DamageTypes.BoovMove, this), Math.Max(1.0f, (gorgs[i].CachedDamageable.TotalHP * this.ObjectiveCompletionPercentage)));
                }
                
                break;
        }
    }
    
    private void CompleteEarnMinimumScore(EarnMinimumScore Goal)
    {
        int completionValue = Goal.GetCompletionValueForLevel(LevelManager.Instance.Level);
        // Unlike the other goals, the count here comes from the full target and is clamped to the
        // remainder afterwards. Example: a target of 5000 with 4800 scored gives 500 at 0.1, which
        // is clamped to 200.
        int count = Math.Max(1, (int)Math.Round(completionValue * this.ObjectiveCompletionPercentage, 0));
        completionValue -= Goal.GetCompletedValue();
        if (count > completionValue) count = completionValue;
        
        LevelManager.Instance.GiveScore(count);
    }
    
    private void CompleteBoovPowerGoal(BoovPowerGoal Goal)
    {
        // Uses the same remaining and clamping rules as CompleteMatchGoal, but registers power
        // boov activations of the goal's color and power.
        int completionValue = Goal.GetCompletionValueForLevel(LevelManager.Instance.Level);
        completionValue -= (Goal.Active) ? Goal.GetCompletedValue() : Goal.InactiveCompletedValue;
        int count = Math.Max(1, (int)Math.Round(completionValue * this.ObjectiveCompletionPercentage, 0));
        if (count > completionValue) count = completionValue;
        
        for (int i = 0; i < count; ++i)
        {
            LevelManager.Instance.RegisterPowerBoovActivation(Goal.Color, Goal.BoovPower);
        }
        
        if (!Goal.Active)
        {
            Goal.InactiveCompletedValue += count;
        }
    }
	#endregion
    
    protected override void OnStateChanged(int oldState, int newState)
    {
        switch (newState)
        {
            case Pig.StateSpecialAbility:
                Animator.SetTrigger("Trigger_PigActive");
                GameHUD.Instance.SlidePowerupsToTheLeft();
                
                // Gather the clear bubbles on screen
                this._clearBubblesOnScreen.Clear();
                // The cleared list is replaced by the manager's list, so the bubbles damaged later
                // are the ones on screen at this moment.
                this._clearBubblesOnScreen = LevelManager.Instance.GetClearBubblesOnScreen();
                
                // Play the waves
                this._wavesFx = FXHelper.Instance.GetOrCreateEffect("FX_PigWavesUI", false);
                this._wavesFx.CachedTransform.position = GameHUD.Instance.GoalContainer.Background.transform.position;
                this._wavesFx.Fx.Play();
                
                // The shake is stopped by EndContinuousShake on both the use and cancel paths.
                GameCamera.Instance.Shake(this.AbilityShakeIntensity, this.AbilityShakeDecay, true);
                break;
        }
    }
    
    public override void UseSpecialMove()
    {
        base.UseSpecialMove();
        
        if (_wavesFx != null)
        {
            _wavesFx.Fx.Stop();
        }
        
        // Stop camera shake
        GameCamera.Instance.EndContinuousShake();
        // Shake the background (that bounces to hopefully not break animators for the level)
        GameHUD.Instance.GoalContainer.Background.GetComponent<Animation>().PlayQueued("UIBG_BounceAnimation");
        
        Animator.SetTrigger("Trigger_Released");
        
        // State is reset before the goals are completed, so the objective work runs with the
        // character already back in the normal state.
        _specialMoveActivated = false;
        SetState(StateNormal);
        SpecialAbilityUsed();
        
        CompleteObjectives();
        
        // Each bubble gathered on entering the special state takes one point of BoovMove damage
        // attributed to this character.
        for (int i = 0; i < this._clearBubblesOnScreen.Count; i++)
        {
            this._clearBubblesOnScreen[i].CachedDamageable.Damage(Damageable.DamageContext.Initial(Damageable.DamageTypes.BoovMove, this), 1.0f);
        }
        
        if (this.OnSpecialAbilityUsed != null)
        {
            this.OnSpecialAbilityUsed();
        }
        
        GameHUD.Instance.SlidePowerupsToTheRight();
        this.DeactivateSpecialMove();

        PlayHappy();
    }
    
    public override void CancelSpecialMove()
    {
        // Unlike the use path, this calls the base first and does not check the current state, so
        // it runs from any state.
        base.CancelSpecialMove();
        
        // Stop the waves
        if (_wavesFx != null)
        {
            _wavesFx.Fx.Stop();
        }
        
        // Stop camera shake
        GameCamera.Instance.EndContinuousShake();
        
        SetState(StateNormal);
    }

    protected override void SetNameHashes()
    {
        base.SetNameHashes();

        // Hash of the out state, added to the special move animation check below.
        _specialAbilityOutState = Animator.StringToHash("SpecialAbility.SpecialAbility_Out");
    }
    
    protected override bool IsInSpecialMoveAnims(int currentAnimState)
    {
        // Extends the base check so the out state also counts as part of the special move.
        return base.IsInSpecialMoveAnims(currentAnimState) ||
               currentAnimState == _specialAbilityOutState;
    }
}

/*
 * Runs a tutorial made of numbered steps, each split into substeps whose boovs must be chained in
 * order. Awake builds one entry per step and files every child Boov by its FTUEStep data, hiding
 * it. SetFirstStep must then be called to subscribe to LevelManager's selection and move events
 * and start step 0. Each played move runs SetStep for the next index, which recycles the previous
 * step's boovs, dims or highlights the new ones, and shows the banner and the hint hand. After the
 * last step, CoroutineEndTutorial unsubscribes and restores the level's settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class FTUESteppedSequenceBase : FTUEGameplaySequenceBase
{
    public enum StepType
    {
        MatchAll,
        MatchInSubsteps
    }

    /// <summary>
    /// Per-step data: every boov the step shows, plus its substeps in chain order, each listing the
    /// boovs to select.
    /// </summary>
    public class FTUEStepInfo
    {
        public StepType Type = StepType.MatchAll;

        public List<FTUESubStepInfo> SubSteps = new List<FTUESubStepInfo>();
        public List<Boov> AllBoovs = new List<Boov>();

        /// <summary>
        /// When true, SetStep recycles the previous step's boovs before this step starts.
        /// </summary>
        public bool ClearBoovsFromPreviousStep = true;

        public class FTUESubStepInfo
        {
            public List<Boov> ToMatch = new List<Boov>();
        }
    }

    /// <summary>
    /// −1 until the first SetStep finishes; SetStep checks it before clearing a previous step.
    /// </summary>
    protected int _currentStepIndex = -1;
    protected List<FTUEStepInfo> _stepInfos;

    protected abstract int NumberOfSteps { get; }

    private float _oldTimeBeforeHintShown = 5.0f;
    /// <summary>
    /// Handle to an in-progress SetStep, so a move played during its wait can stop it before
    /// starting the next.
    /// </summary>
    private Coroutine _currentSetStep;


    protected virtual void Awake()
    {
        // Must come first: PopulateStepInfo indexes the lists created here.
        CreateStepInfo();
        PopulateStepInfo();

        _oldTimeBeforeHintShown = LevelManager.Instance.TimeBeforeHintShown;
    }

    protected virtual void Start()
    {
        LevelManager.Instance.PreventSpawning = true;
        LevelManager.Instance.PreventUsingSemiTransparentBoovs = true;
        LevelManager.Instance.PreventPowerupAndSpecialMoveHUD = true;
        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = true;
    }

    protected void SetFirstStep()
    {
        LevelManager.Instance.OnSelectionChanged += OnSelectionChanged;
        LevelManager.Instance.OnMovePlayed += OnMovePlayed;

        _currentSetStep = StartCoroutine(SetStep(0, false));
    }

    protected void CreateStepInfo()
    {
        _stepInfos = new List<FTUEStepInfo>(NumberOfSteps);

        for (int i = 0; i < NumberOfSteps; i++)
        {
            _stepInfos.Add(new FTUEStepInfo());
        }
    }

    protected void PopulateStepInfo()
    {
        Boov[] boovs = gameObject.GetComponentsInChildren<Boov>();
        foreach (Boov boov in boovs)
        {
            FTUEStep step = boov.GetComponent<FTUEStep>();

            boov.gameObject.SetActive(false);
            // FTUEStep numbers are 1-based and Step must lie in 1..NumberOfSteps; a child Boov
            // without an FTUEStep component throws here.
            FTUEStepInfo stepInfo = _stepInfos[step.Step - 1];
            stepInfo.AllBoovs.Add(boov);
            if (step.ToMatch)
            {
                // Grows SubSteps up to this substep number, so boovs can arrive in any order; a
                // number with no boov to match leaves an empty substep.
                EnsureSize(stepInfo.SubSteps, step.SubStep);
                stepInfo.SubSteps[step.SubStep - 1].ToMatch.Add(boov);
            }

            boov.OnBoovRecycled += CleanKinematic;
        }
    }

    protected void EnsureSize<T>(List<T> list, int count) where T : new()
    {
        while (list.Count < count)
        {
            list.Add(new T());
        }
    }

    private void CleanKinematic(Boov boov)
    {
        // Unsubscribes itself, so the handler runs once per boov.
        boov.OnBoovRecycled -= CleanKinematic;
        boov.CachedRigidBody.isKinematic = false;
    }

    protected virtual void OnSelectionChanged()
    {
        int nbSelectedBoov = LevelManager.Instance.SelectedBoovs.Count;

        if (nbSelectedBoov > 0)
        {
            // Count and count − 1 map to different substeps only when the selection has just
            // entered a new substep, so the hand reappears for it; mid-chain the hand is removed.
            if (GetCurrentSubStepInfo(nbSelectedBoov) != GetCurrentSubStepInfo(nbSelectedBoov - 1))
            {
                ShowHandAnimation();
                UpdateBoovAlpha();
            }
            else
            {
                DestroyHand();
            }
        }
        else
        {
            ShowHandAnimation();
            UpdateBoovAlpha();
        }
    }

    /// <summary>
    /// Reports the step just finished, then either ends the tutorial after the last step or moves
    /// on. Any SetStep still waiting is stopped first, so two transitions never overlap.
    /// </summary>
    private void OnMovePlayed()
    {
        TriggerTutorialEvent(_currentStepIndex);
       
        if (_currentStepIndex == NumberOfSteps - 1)
        {
            StartCoroutine(CoroutineEndTutorial());
        }
        else
        {
            if (_currentSetStep != null)
            {
                StopCoroutine(_currentSetStep);
                _currentSetStep = null;
            }
            _currentSetStep = StartCoroutine(SetStep(_currentStepIndex + 1));
        }
    }

    /// <summary>
    /// Hook run before each transition; an override can clear wait to skip the pause.
    /// </summary>
    protected virtual void OnSetStep(int newStep, ref bool wait)
    {
    }

    private IEnumerator SetStep(int newStepIndex, bool wait = true)
    {
        DestroyHand();

        OnSetStep(newStepIndex, ref wait);

        // Matching stays locked for the whole transition and is reopened only after the new step's
        // boovs are set up.
        LevelManager.Instance.PreventMatching = true;

        if (wait)
        {
            // WaitForSeconds uses scaled time, unlike the hand animations.
            yield return new WaitForSeconds(1.5f);
        }

        // _currentStepIndex still holds the old step here; only boovs still in
        // LevelManager.Objects are recycled.
        if (_currentStepIndex >= 0 && _stepInfos[newStepIndex].ClearBoovsFromPreviousStep)
        {
            FTUEStepInfo stepInfo = _stepInfos[_currentStepIndex];

            for (int i = 0; i < stepInfo.AllBoovs.Count; i++)
            {
                if (LevelManager.Instance.Objects.Contains(stepInfo.AllBoovs[i]))
                {
                    stepInfo.AllBoovs[i].Recycle();
                }
            }
        }

        _currentStepIndex = newStepIndex;
        UpdateBoovAlpha();

        ShowGenericBannerForStep(_currentStepIndex);

        _currentSetStep = null;

        LevelManager.Instance.PreventMatching = false;

        ShowHandAnimation();
    }

    protected abstract void ShowGenericBannerForStep(int stepIndex);
    protected abstract void TriggerTutorialEvent(int stepIndex);

    protected void ShowHandAnimation()
    {
        FTUEStepInfo.FTUESubStepInfo subStepInfo = GetCurrentSubStepInfo(LevelManager.Instance.SelectedBoovs.Count);

        // A single boov with a current or pending power gets a tap animation; any other substep
        // gets a slide through its boovs in chain order.
        if (subStepInfo.ToMatch.Count == 1 && (subStepInfo.ToMatch[0].Power != Boov.Powers.None || subStepInfo.ToMatch[0].NextPower != Boov.Powers.None))
        {
            ShowPointAndClickHand(GetPositionInUICoordinates(subStepInfo.ToMatch[0]), 315.0f);
        }
        else
        {
            List<Vector3> points = new List<Vector3>();

            for (int i = 0; i < subStepInfo.ToMatch.Count; i++)
            {
                points.Add(GetPositionInUICoordinates(subStepInfo.ToMatch[i]));
            }

            SlideHandList(points, 315.0f);
        }
    }

    protected FTUEStepInfo.FTUESubStepInfo GetCurrentSubStepInfo(int nbSelectedBoovs)
    {
        FTUEStepInfo stepInfo = _stepInfos[_currentStepIndex];

        // No selection always means the first substep.
        if (nbSelectedBoovs == 0)
        {
            return stepInfo.SubSteps[0];
        }

        int nbExpectedChain = 0;

        // Each substep owns a range of selection counts: with substeps of 3 and 2 boovs the ranges
        // passed are 0–2 and 3–4. Counts past every range fall back to the last substep.
        for (int i = 0; i < stepInfo.SubSteps.Count; i++)
        {
            FTUEStepInfo.FTUESubStepInfo subStep = stepInfo.SubSteps[i];
            int nbStepBoov = subStep.ToMatch.Count;

            if (nbSelectedBoovs.Between(nbExpectedChain, nbExpectedChain + nbStepBoov - 1))
            {
                return subStep;
            }

            nbExpectedChain += nbStepBoov;
        }

        return stepInfo.SubSteps[stepInfo.SubSteps.Count - 1];
    }

    protected virtual void UpdateBoovAlpha()
    {
        FTUEStepInfo stepInfo = _stepInfos[_currentStepIndex];

        // Boovs hidden in PopulateStepInfo are activated on first display and their power visuals
        // refreshed; then every boov of the step is dimmed.
        for (int i = 0; i < stepInfo.AllBoovs.Count; i++)
        {
            if (!stepInfo.AllBoovs[i].gameObject.activeSelf)
            {
                stepInfo.AllBoovs[i].gameObject.SetActive(true);
                stepInfo.AllBoovs[i].UpdatePowerVisual();
            }
            stepInfo.AllBoovs[i].SetAlpha(0.5f);
        }

        FTUEStepInfo.FTUESubStepInfo currentSubStepInfo = GetCurrentSubStepInfo(LevelManager.Instance.SelectedBoovs.Count);
        int nbElementsToMatch = 0;

        // Substeps up to and including the current one are lit and their sizes summed into
        // MinimumMatchCount: with substeps of 3 and 2, reaching the second gives 5.
        for (int j = 0; j < stepInfo.SubSteps.Count; j++)
        {
            FTUEStepInfo.FTUESubStepInfo subStep = stepInfo.SubSteps[j];

            for (int i = 0; i < subStep.ToMatch.Count; i++)
            {
                subStep.ToMatch[i].SetAlpha(1.0f);
            }

            nbElementsToMatch += subStep.ToMatch.Count;

            if (subStep == currentSubStepInfo)
            {
                break;
            }
        }

        LevelManager.Instance.MinimumMatchCount = nbElementsToMatch;
    }

    private IEnumerator CoroutineEndTutorial()
    {
        // Unsubscribing first stops further selections or moves from restarting steps during the
        // closing wait.
        LevelManager.Instance.OnMovePlayed -= OnMovePlayed;
        LevelManager.Instance.OnSelectionChanged -= OnSelectionChanged;

        DestroyHand();

        for (int i = 0; i < _stepInfos.Count; i++)
        {
            for (int j = 0; j < _stepInfos[i].AllBoovs.Count; j++)
            {
                Boov boov = _stepInfos[i].AllBoovs[j];
                // Unity's bool check skips boovs already destroyed.
                if (boov)
                {
                    boov.SetAlpha(1.0f);
                    if (boov.CachedRigidBody != null)
                    {
                        boov.CachedRigidBody.isKinematic = false;
                    }
                }
            }
        }

        LevelManager.Instance.PreventMatching = true;

        yield return new WaitForSeconds(1.5f);

        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("16_use_multiple_rainbow_bubbles"));

        BannerManager.Instance.HideAllBanners();

        LevelManager.Instance.PreventSpawning = false;
        LevelManager.Instance.PreventUsingSemiTransparentBoovs = false;
        LevelManager.Instance.PreventPowerupAndSpecialMoveHUD = false;
        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = false;
        LevelManager.Instance.PreventMatching = false;
        // The match minimum is reset to 3 rather than to a value saved earlier, unlike the hint
        // delay.
        LevelManager.Instance.MinimumMatchCount = 3;
        LevelManager.Instance.PreventActivatingSinglePowerBoov = false;
        LevelManager.Instance.TimeBeforeHintShown = _oldTimeBeforeHintShown;

        LevelManager.Instance.EndFTUESequence();
    }
}

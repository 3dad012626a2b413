/*
 * Runs a one-step tutorial to save baby boovs, showing its banner and logging its analytics event
 * for step 0. Awake picks out the baby boov whose FTUEStep tag is noalpha, and the UpdateBoovAlpha
 * override keeps that boov fully opaque after the base has set alphas.
 */
using UnityEngine;

public class SavingBabies : FTUESteppedSequenceBase
{
    private Boov _noAlphaBabyBoov;

    protected override int NumberOfSteps
    {
        get
        {
            return 1;
        }
    }
    
    protected override void Awake()
    {
        base.Awake();

        for (int i=0; i<_stepInfos[0].AllBoovs.Count; i++)
        {
            Boov boov = _stepInfos[0].AllBoovs[i];
            // If several babies carry the tag, the last one in AllBoovs wins.
            if (boov is BoovBaby)
            {
                FTUEStep step = boov.GetComponent<FTUEStep>();
                if (!string.IsNullOrEmpty(step.Tag) && step.Tag == "noalpha")
                {
                    _noAlphaBabyBoov = boov;
                }
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        SetFirstStep();
    }
    
    protected override void ShowGenericBannerForStep(int stepIndex)
    {
        if (stepIndex == 0)
        {
            ShowGenericBanner("FTUE_SaveTheBoovBabies".Localize(), "FTUE_ByMatchingCloseByBubbles".Localize());
        }
    }
    
    protected override void TriggerTutorialEvent(int stepIndex)
    {
        if (stepIndex == 0)
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("17_save_the_boovlets"));
        }
    }
    
    protected override void UpdateBoovAlpha()
    {
        base.UpdateBoovAlpha();

        if (_noAlphaBabyBoov != null)
        {
            _noAlphaBabyBoov.SetAlpha(1f);
        }
    }
}

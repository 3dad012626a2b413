/*
 * Runs a one-step tutorial on walls: Awake paints the first UnfoompableBoov among step 0's targets
 * purple and starts the step, the banner shows for step 0, and no analytics event is logged.
 */
using UnityEngine;

public class UsingActivators : FTUESteppedSequenceBase
{
    private const int kMatchActivatorStepIndex = 0;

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

        UnfoompableBoov unfoompableBoov = _stepInfos[kMatchActivatorStepIndex].SubSteps[0].ToMatch.Find(b => b is UnfoompableBoov) as UnfoompableBoov;
        // Set before SetFirstStep starts the step.
        unfoompableBoov.Color = Boov.Colors.Purple;

        SetFirstStep();
    }

    protected override void ShowGenericBannerForStep(int stepIndex)
    {
        if (stepIndex == kMatchActivatorStepIndex)
        {
            ShowGenericBanner("FTUE_Walls".Localize(), "FTUE_Walls_Desc".Localize());
        }
    }
    
    protected override void TriggerTutorialEvent(int stepIndex)
    {
    }
}

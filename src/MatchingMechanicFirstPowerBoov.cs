/*
 * Sequences a four-step power-bubble tutorial on top of the stepped-sequence base: connect four to
 * make a power boov, tap it, then make longer chains. For Oh with the narration A/B feature on, a
 * tap-through narration runs first with matching blocked, and its final step hands over to
 * SetFirstStep. OnSetStep rebuilds step 1 from step 0's boovs, so the power boov just created
 * becomes the tap target. The banner and analytics overrides key their text and events off the
 * step constants.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatchingMechanicFirstPowerBoov : FTUESteppedSequenceBase
{
    private const int kMatch4BoovStepIndex = 0;
    private const int kTabOnPowerBubbleStepIndex = 1;
    private const int kLongMatchBoovStepIndex = 2;
    private const int kMatchPowerBoovs = 3;
    /// <summary>
    /// -1 means no narration is running; Update does nothing in that state.
    /// </summary>
    private int _currentNarrationStep = -1;

    protected override int NumberOfSteps
    {
        get 
        { 
            return 4; 
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.Narration) && LevelManager.Instance.CurrentCharacter is Oh)
        {
            SetNarrationStep(0);
        }
        else
        {
            SetFirstStep();
        }
    }

    private void SetNarrationStep(int narrationStepIndex)
    {
        switch (narrationStepIndex)
        {
            case 0:
            {
                // Matching stays blocked through the narration banners and is released in step 4.
                LevelManager.Instance.PreventMatching = true;
                LevelManager.Instance.CurrentCharacter.ActivateNarration();

                break;
            }
            case 1:
            {
                LevelManager.Instance.CurrentCharacter.Animator.SetTrigger("Trigger_IdleTooLong");
                ShowNarrativeBanner(string.Empty, "Narration_GameIntro_1".Localize());

                break;
            }
            case 2:
            {
                LevelManager.Instance.CurrentCharacter.PlayBeggingLoop();
                ShowNarrativeBanner(string.Empty, "Narration_GameIntro_2".Localize());

                break;
            }
            case 3:
            {
                LevelManager.Instance.CurrentCharacter.StopBeggingLoop();
                LevelManager.Instance.CurrentCharacter.PlayExcited();
                ShowNarrativeBanner(string.Empty, "Narration_GameIntro_3".Localize());

                break;
            }
            case 4:
            {
                BannerManager.Instance.HideAllBanners();
                
                LevelManager.Instance.CurrentCharacter.DeactivateNarration();
                LevelManager.Instance.PreventMatching = false;

                SetFirstStep();
                // Stored as -1 below, so Update stops advancing once narration is over.
                narrationStepIndex = -1;

                break;
            }
        }
        _currentNarrationStep = narrationStepIndex;
    }

    protected void Update()
    {
        // Step 0 advances when the character is ready to narrate, and steps 1 to 3 on each mouse
        // release; the check runs every frame.
        if ((_currentNarrationStep == 0 && LevelManager.Instance.CurrentCharacter.ReadyToNarrate) ||
            (_currentNarrationStep >= 1 && Input.GetMouseButtonUp(0)))
        {
            SetNarrationStep(_currentNarrationStep + 1);
        }
    }

    protected override void ShowGenericBannerForStep(int stepIndex)
    {
        if (stepIndex == kMatch4BoovStepIndex)
        {
            ShowGenericBanner("FTUE_Connect4Boovs".Localize(), "FTUE_ToCreatePowerUps".Localize());
        }
        else if (stepIndex == kTabOnPowerBubbleStepIndex)
        {
            ShowGenericBanner("FTUE_TapOnTheBoov".Localize(), "FTUE_ToActivateItsPower".Localize());
        }
        else if (stepIndex == kLongMatchBoovStepIndex)
        {
            ShowGenericBanner("FTUE_LongerMatches".Localize(), "FTUE_LongerYourChainMorePowerBubbles".Localize());
        }
        else if (stepIndex == kMatchPowerBoovs)
        {
            // Steps 2 and 3 share a title but differ in body text.
            ShowGenericBanner("FTUE_LongerMatches".Localize(), "FTUE_CreateMoreAndBetterPowerBubbles".Localize());
        }
    }

    protected override void OnSetStep (int newStep, ref bool wait)
    {
        base.OnSetStep (newStep, ref wait);

        if (newStep == kTabOnPowerBubbleStepIndex)
        {
            // Overrides whatever the base set, so the tap step starts without waiting.
            wait = false;
            EnsureSize(_stepInfos[kTabOnPowerBubbleStepIndex].SubSteps, 1);

            List<Boov> boovsFromPreviousSteps = _stepInfos[kMatch4BoovStepIndex].AllBoovs;
            List<Boov> steps0ToMatch = _stepInfos[kMatch4BoovStepIndex].SubSteps[0].ToMatch;
            // Step 1 starts with all of step 0's boovs; the loop below then drops the ones that
            // carry no power.
            _stepInfos[kTabOnPowerBubbleStepIndex].AllBoovs.AddRange(boovsFromPreviousSteps);

            for (int i=0; i<steps0ToMatch.Count; i++)
            {
                // A boov from step 0's first match stays as a target if it has a power now or one
                // pending; e.g. of four matched boovs, only the one that became the power boov
                // remains, and its presence keeps step 0's boovs from being cleared.
                if (steps0ToMatch[i].Power != Boov.Powers.None || steps0ToMatch[i].NextPower != Boov.Powers.None)
                {
                    _stepInfos[kTabOnPowerBubbleStepIndex].SubSteps[0].ToMatch.Add(steps0ToMatch[i]);
                    _stepInfos[kTabOnPowerBubbleStepIndex].ClearBoovsFromPreviousStep = false;
                }
                else
                {
                    _stepInfos[kTabOnPowerBubbleStepIndex].AllBoovs.Remove(steps0ToMatch[i]);
                }
            }
        }
        else if (newStep == kLongMatchBoovStepIndex)
        {
            // Entering step 2 sets this flag, which blocks activating a single power boov, so the
            // player has to build longer chains.
            LevelManager.Instance.PreventActivatingSinglePowerBoov = true;
        }
    }

    /// <summary>
    /// Step 3 logs no analytics event.
    /// </summary>
    protected override void TriggerTutorialEvent(int stepIndex)
    {
        if (stepIndex == kMatch4BoovStepIndex)
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("7_link_purple_bubbles_x4"));
        }
        else if (stepIndex == kTabOnPowerBubbleStepIndex)
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("8_activate_purple_power_bubble"));
        }
        else if (stepIndex == kLongMatchBoovStepIndex)
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("9_link_orange_bubbles_x20"));
        }
    }
}

public class IAPDisclaimer : View
{
    public tk2dSlicedSprite ConfirmButton;
    public UIAnimator CallToActionAnimator;

    private bool _lastState;

    private void Awake()
    {
        ConfirmButton.color = new UnityEngine.Color32(6, 22, 40, 159);
    }

    private void Update()
    {
        bool valid = AgeCheckCOPPA.Instance == null || AgeCheckCOPPA.Instance.AgeValid;
        if (valid != _lastState)
        {
            _lastState = valid;

            if (valid)
            {
                ConfirmButton.color = new UnityEngine.Color32(6, 22, 40, 0);
                CallToActionAnimator.Loop = true;
                CallToActionAnimator.EaseIn();
            }
            else
            {
                ConfirmButton.color = new UnityEngine.Color32(6, 22, 40, 159);
                CallToActionAnimator.Loop = false;
                CallToActionAnimator.Hide();
            }
        }
    }

    public override void OnBack()
    {
        // nothing
    }

    void OnNextButtonClick()
    {
        var ageCheck = AgeCheckCOPPA.Instance;
        if (ageCheck != null && !ageCheck.AgeValid)
        {
            // nothing
            return;
        }

        Close();
        bool isMinor = ageCheck != null ? ageCheck.IsMinor : AppPersistentData.General.IsAgeMinor;
        HelpshiftManager.Instance.EnableFullPrivacy = isMinor;
        AppPersistentData.General.IsAgeMinor = isMinor;
        AppPersistentData.General.IAPDisclaimerHasBeenSeen = true;

        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.AfterAgeGateEvent());
        // force uploading to Analytics server as it is important data
        UnityService<AnalyticsService>.Instance.ForceSendQueuedAnalytics();
#if !UNITY_XBOX
        ViewManager.Instance.ShowView("MainMenu");
#endif
    }
}

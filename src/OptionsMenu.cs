/*
 * Settings menu that keeps its check marks, Facebook login buttons and help-desk badge in step
 * with persisted settings and manager events while enabled, and runs the settings button actions.
 * OnEnable subscribes to the login and help-desk events and then calls the same handlers with the
 * current state, so the screen is right before any event arrives; OnDisable removes those
 * subscriptions. Toggles flip a persisted setting first, then redraw its check mark and apply it.
 * Most buttons go through a shared 0.35 second click cooldown.
 */
using UnityEngine;

public class OptionsMenu : View {
    public tk2dUIItem MusicBtn;
    public tk2dUIItem SoundBtn;
    public tk2dUIItem HowToPlayBtn;
    public tk2dUIItem AboutBtn;
    public tk2dUIItem RestoreBtn;
    public tk2dUIItem LogOutBtn;
    public tk2dUIItem LogInBtn;
    public GameObject FBIncentiveBanner;
    public GameObject MusicCheckMark;
    public GameObject SoundCheckMark;
    public GameObject ColorBlindCheckMark;
    public GameObject HelpshiftNotificationCount;

    /// <summary>
    /// Cached in Awake, along with the badge's child text mesh, so the lookups run once.
    /// </summary>
    private Transform _optTransform;
    private tk2dTextMesh _helpshiftNotificationCountText;
    /// <summary>
    /// Time of the last accepted click, in Time.timeSinceLevelLoad seconds; 0 means no click has
    /// been accepted yet.
    /// </summary>
    private float _buttonCooldown = 0;

    private void Awake() {
        _optTransform = transform;
        // Starts with zero x and y scale; z stays 1.
        _optTransform.localScale = new Vector3(0, 0, 1);
        _helpshiftNotificationCountText = HelpshiftNotificationCount.GetComponentInChildren<tk2dTextMesh>();
    }

    private void OnEnable() {
        ServerCommandManager.Instance.OnLoginFacebook += OnLoginStatusChange;
        // Subscribing alone would leave the buttons unset until the next login event, so the
        // current status is applied at once.
        OnLoginStatusChange(ServerCommandManager.Instance.IsLoggedInFacebook());
        UpdateMusicCheckmark();
        UpdateSoundCheckmark();
        UpdateColorBlindCheckmark();
        FBIncentiveBanner.SetActive(!AppPersistentData.General.LoggedToFacebookOnce);
        if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.Helpshift)) {
            HelpshiftManager.Instance.OnNotificationCountUpdate += OnHelpshiftNotificationCountUpdate;
            HelpshiftManager.Instance.OnHelpshiftSessionEnded += OnHelpshiftSessionEnded;
            // GetNotificationCount(false) returns a count that is shown at once; the badge is
            // otherwise driven only by OnNotificationCountUpdate.
            OnHelpshiftNotificationCountUpdate(HelpshiftManager.Instance.GetNotificationCount(false));
            // The return value is ignored here; the badge updates only when
            // OnNotificationCountUpdate fires.
            HelpshiftManager.Instance.GetNotificationCount(true);
        }
        else {
            HelpshiftNotificationCount.SetActive(false);
        }
    }

    private void OnDisable() {
        ServerCommandManager.Instance.OnLoginFacebook -= OnLoginStatusChange;
        // Unsubscribes under the same feature check used in OnEnable, so it removes only handlers
        // that were added.
        if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.Helpshift)) {
            HelpshiftManager.Instance.OnNotificationCountUpdate -= OnHelpshiftNotificationCountUpdate;
            HelpshiftManager.Instance.OnHelpshiftSessionEnded -= OnHelpshiftSessionEnded;
        }
    }

    protected override void OnShow() {
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SettingsMenuUIEvent(Analytics.SettingsMenuUIEvent.Types.Enter));
    }

    /// <summary>
    /// Returns true to swallow a click made within 0.35 s of the last accepted one; a swallowed
    /// click does not move the timestamp. Example: accepted at 10.0, a click at 10.2 is swallowed
    /// (0.2 &lt; 0.35), one at 10.4 is accepted and stores 10.4.
    /// </summary>
    private bool CheckButtonCooldownReturn() {
        if((_buttonCooldown) != 0 && (Time.timeSinceLevelLoad - _buttonCooldown) < 0.35f) {
            return true;
        }
        else {
            _buttonCooldown = Time.timeSinceLevelLoad;
            return false;
        }
    }

    private void OnHelpshiftSessionEnded() {
        // Asks again once a help-desk session ends; the new count arrives through
        // OnNotificationCountUpdate.
        HelpshiftManager.Instance.GetNotificationCount(true);
    }

    private void OnHelpshiftNotificationCountUpdate(int count) {
        // The badge shows only for a positive count; its text is still written when the count is
        // 0, so it is correct as soon as it reappears.
        HelpshiftNotificationCount.SetActive(count > 0);
        _helpshiftNotificationCountText.text = SellariaLocalization.Instance.GetFormattedInt(count);
        // A disabled feature overrides the count and keeps the badge hidden.
        if (!Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.Helpshift)) {
            HelpshiftNotificationCount.SetActive(false);
        }
    }

    /// <summary>
    /// Minors get neither button; otherwise exactly one of log in or log out is shown, opposite to
    /// the current status.
    /// </summary>
    private void OnLoginStatusChange(bool isLogedIn) {
        if (AppPersistentData.General.IsAgeMinor) {
            LogOutBtn.gameObject.SetActive(false);
            LogInBtn.gameObject.SetActive(false);
            return;
        }

        if (!isLogedIn) {
            LogOutBtn.gameObject.SetActive(false);
            LogInBtn.gameObject.SetActive(true);
        }
        else {
            LogOutBtn.gameObject.SetActive(true);
            LogInBtn.gameObject.SetActive(false);
        }
    }
    
    #region Buttons Handling
    private void OnMusicToggle() {
        // The persisted flag is flipped first; the check mark and the audio call both read the new
        // value.
        AppPersistentData.Settings.MusicOn = !AppPersistentData.Settings.MusicOn;
        UpdateMusicCheckmark();
        if (AppPersistentData.Settings.MusicOn) {
            AudioController.EnableMusic(true);
        } else {
            AudioController.EnableMusic(false);
        }
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SettingsMenuUIEvent(Analytics.SettingsMenuUIEvent.Types.MusicButton));
    }

    private void OnColorBlindToggle() {
        // This setting lives on the player profile, not in AppPersistentData like music and sound.
        HomePlayerProfile.Settings.ColorBlindOn = !HomePlayerProfile.Settings.ColorBlindOn;
        UpdateColorBlindCheckmark();
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SettingsMenuUIEvent(Analytics.SettingsMenuUIEvent.Types.MusicButton));
    }

    private void OnSoundToggle() {
        AppPersistentData.Settings.SoundOn = !AppPersistentData.Settings.SoundOn;
        UpdateSoundCheckmark();
        if (AppPersistentData.Settings.SoundOn) {
            // Muting is the inverse of SoundOn: SoundOn true unmutes.
            AudioController.MuteSound(false);
        } else {
            AudioController.MuteSound(true);
        }
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SettingsMenuUIEvent(Analytics.SettingsMenuUIEvent.Types.SoundButton));
    }

    private void UpdateMusicCheckmark() {
        MusicCheckMark.SetActive(AppPersistentData.Settings.MusicOn);
    }

    private void UpdateSoundCheckmark() {
        SoundCheckMark.SetActive(AppPersistentData.Settings.SoundOn);
    }

    private void UpdateColorBlindCheckmark() {
        ColorBlindCheckMark.SetActive(HomePlayerProfile.Settings.ColorBlindOn);
    }

    private void HelpClicked() {
        if (CheckButtonCooldownReturn()) return;
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SettingsMenuUIEvent(Analytics.SettingsMenuUIEvent.Types.HelpButton));
        // With the feature off, support goes through email instead of the in-app FAQ.
        if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.Helpshift)) {
            // When permission still has to be asked, the FAQ opens from the popup's close
            // callback, so it opens after the prompt whatever the answer.
            if (AppPersistentData.Permissions.MustAskNotificationPermission(AppPersistentDataPages.PagePermissions.NotificationPermission.Helpshift)) {
                NotificationConfirmationPopup notificationPopup = ViewManager.Instance.ShowView("NotificationConfirmationPopup", (View view) => {
                    ShowHelpshift();
                }) as NotificationConfirmationPopup;
                // Set after ShowView returns the popup instance; a failed cast would leave
                // notificationPopup null here.
                notificationPopup.NotificationPermission = AppPersistentDataPages.PagePermissions.NotificationPermission.Helpshift;
                notificationPopup.Description = SellariaLocalization.Instance.GetValue("GetNotified_Desc_Helpshift");
            }
            else {
                ShowHelpshift();
            }
        } else {
            SupportEmailHelper.OpenSupportEmail();
        }
    }

    private void ShowHelpshift() {
        // The user is identified by the active player's id and name; the email is passed as empty.
        HelpshiftManager.Instance.SetUserIdentifier(MirrorsCache.Instance.ActivePlayerId);
        HelpshiftManager.Instance.SetNameAndEmail(MirrorsCache.Instance.ActivePlayerName, string.Empty);
        // Device token registration follows the stored permission, so a refused permission also
        // unregisters an earlier token.
        if (AppPersistentData.Permissions.IsNotificationAllowed(AppPersistentDataPages.PagePermissions.NotificationPermission.Helpshift)) {
            HelpshiftManager.Instance.RegisterDeviceToken();
        }
        else {
            HelpshiftManager.Instance.UnregisterDeviceToken();
        }
        
        HelpshiftManager.ContactUs contactUsAfter = HelpshiftManager.ContactUs.AfterViewingFAQ;
        // Any past spending lets the player contact support right away; for example
        // TotalMoneySpent 0 keeps AfterViewingFAQ.
        if (HomePlayerProfile.Stats.TotalMoneySpent > 0) {
            contactUsAfter = HelpshiftManager.ContactUs.Always;
        }
        HelpshiftManager.Instance.ShowFAQs(contactUsAfter);
    }

    private void AboutClicked() {
        if (CheckButtonCooldownReturn()) return;
        ViewManager.Instance.ShowView("About");
    }

    private void HowToPlayClicked() {
    }

    private void RestoreClicked() {
        PurchasesManager.Instance.RestoreIAP();
    }

    private void LogInClicked() {
        if (CheckButtonCooldownReturn()) return;
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.SettingsMenuUIEvent(Analytics.SettingsMenuUIEvent.Types.FBButton));
        ViewManager.Instance.ShowView("PlayerProfileSwitchPopup");
    }

    private void LogOutClicked() {
        if (CheckButtonCooldownReturn()) return;
        // Unsubscribes before logging out, so login events raised during the logout do not run
        // OnLoginStatusChange on this menu.
        ServerCommandManager.Instance.OnLoginFacebook -= OnLoginStatusChange;
        bool logOutStarted = ServerCommandManager.Instance.LogOutFacebook();
        if (logOutStarted) {
            // When logout starts, the local profile is reloaded and the game flow returns to the
            // main menu.
            HomePlayerProfile.Instance.LoadLocalUserProfile();
            GameFlowManager.Instance.ResetToMainMenu();
        }
        else {
            // If logout did not start, the subscription is restored and the buttons are resynced
            // to the real status.
            ServerCommandManager.Instance.OnLoginFacebook += OnLoginStatusChange;
            OnLoginStatusChange(ServerCommandManager.Instance.IsLoggedInFacebook());
        }
    }

    private void ToSClicked() {
        if (CheckButtonCooldownReturn()) return;
        // The terms page is chosen by the current language name; French and FrenchCanadian share a
        // page, and any unmatched language gets the default page.
        switch (SellariaLocalization.Instance.CurrentLanguage) {
            case "French":
                Application.OpenURL("http://www.studio.example/legal-fr/");
                break;
            case "FrenchCanadian":
                Application.OpenURL("http://www.studio.example/legal-fr/");
                break;
            case "Italian":
                Application.OpenURL("http://www.studio.example/legal-it/");
                break;
            case "German":
                Application.OpenURL("http://www.studio.example/legal-de/");
                break;
            case "Spanish":
                Application.OpenURL("http://www.studio.example/legal-es/");
                break;
            case "Russian":
                Application.OpenURL("http://www.studio.example/legal-ru/");
                break;
            case "Dutch":
          Application.OpenURL("http://www.studio.example/legal-de/");
                break;
            case "Portuguese":
                Application.OpenURL("http://www.studio.example/legal-pt/");
                break;
            default:
                Application.OpenURL("http://www.studio.example/legal-en/");
                break;
        }
    }

    private void PrivacyPolicyClicked() {
        if (CheckButtonCooldownReturn()) return;
        // Same language mapping as ToSClicked, but for the privacy policy pages; unmatched
        // languages get the default page.
        switch (SellariaLocalization.Instance.CurrentLanguage) {
            case "French":
                Application.OpenURL("http://www.studio.example/privacy-fr/");
                break;
            case "FrenchCanadian":
                Application.OpenURL("http://www.studio.example/privacy-fr/");
                break;
            case "Italian":
                Application.OpenURL("http://www.studio.example/privacy-it/");
                break;
            case "German":
                Application.OpenURL("http://www.studio.example/privacy-de/");
                break;
            case "Spanish":
                Application.OpenURL("http://www.studio.example/privacy-es");
                break;
            case "Russian":
                Application.OpenURL("http://www.studio.example/privacy-ru/");
                break;
            case "Dutch":
        Application.OpenURL("http://www.studio.example/privacy-de/");
                break;
            case "Portuguese":
        Application.OpenURL("http://www.studio.example/privacy-pt/");
                break;
            default:
                Application.OpenURL("http://www.studio.example/pp-en/");
                break;     
        }
    }
    #endregion
}

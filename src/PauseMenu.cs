/*
 * In-level pause menu: it syncs its toggles from the saved settings, applies each toggle at once,
 * and routes restart and quit either straight to the level or through a warning popup.
 * _quitWindowsActivated records that a warning was opened; while it is set, closing neither
 * resumes the level nor restores the normal HUD, and the focus and close transitions stay
 * disabled. OnShow resets that flag and re-enables the transitions for each new showing.
 * OnRecoverFocus closes the menu whenever it regains focus.
 */
using UnityEngine;

public class PauseMenu : View {
    public GameObject WhiteOverlay;
    public tk2dUIToggleButton MusicToggleBtn;
    public tk2dUIToggleButton SFXToggleBtn;
    public tk2dUIToggleButton ColorBlindToggleBtn;
    public tk2dTextMesh LevelNumber;
    public tk2dTextMesh SlushiousTitle;

    private bool _quitWindowsActivated;
    private LevelQuitWarning _warnPopup;
    private float _buttonCooldown = 0;

    private void Awake() {
        // Every close, by any path, resumes the level through ResumeGame unless a warning flow has
        // started.
        OnClosing += ResumeGame;
    }

    private void Start() {
        SlushiousChallengeLevel challengeLevel = LevelManager.Instance.Level as SlushiousChallengeLevel;
        // The challenge title shows only for a SlushiousChallengeLevel; the level number shows
        // only when the level is neither a minimap level nor a challenge.
        SlushiousTitle.gameObject.SetActive(challengeLevel != null);
        
        if (LevelManager.Instance.Level.isMiniMapLevel) {
            LevelNumber.gameObject.SetActive(false);
        }
        else {
            LevelNumber.gameObject.SetActive(challengeLevel == null);
        }

        if (challengeLevel != null) {
            SlushiousTitle.text = challengeLevel.Title;
        }
        else {
            // Non-challenge levels are cast to Level for their number; the template and the number
            // each get an inline style code prefix.
            LevelNumber.text = string.Format("^Gad2be2fff716f1ff" + SellariaLocalization.Instance.GetValue("SelectChar_Level"), "^Gcf4400fffb7853ff" + (LevelManager.Instance.Level as Level).LevelNumber);
        }
    }

    private void OnEnable() {
        // Resynced on every enable, so toggles reflect changes made elsewhere, such as in the
        // options menu.
        MusicToggleBtn.IsOn = AppPersistentData.Settings.MusicOn;
        SFXToggleBtn.IsOn = AppPersistentData.Settings.SoundOn;
        ColorBlindToggleBtn.IsOn = HomePlayerProfile.Settings.ColorBlindOn;
    }

    protected override void OnShow() {
        // Undoes the disabling done when a restart or quit warning was opened during an earlier
        // showing.
        _recoverFocusTransition.EnableAnimation(true);
        _closeTransition.EnableAnimation(true);

        _quitWindowsActivated = false;
        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.LifeAndCurrency, false);

        base.OnShow();

        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PauseMenuUIEvent(Analytics.PauseMenuUIEvent.Types.Enter));
    }

    private bool CheckButtonCooldownReturn() {
        if((_buttonCooldown) != 0 && (Time.timeSinceLevelLoad - _buttonCooldown) < 0.35f) {
            return true;
        }
        else {
            _buttonCooldown = Time.timeSinceLevelLoad;
            return false;
        }
    }
    
    public override void Close() {
        // While a warning flow is active the HUD is left as it is instead of returning to the
        // normal top bar.
        if (!_quitWindowsActivated) {
            GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal, false);
        }
        base.Close();
    }
    
    private void ResumeGame(View view) {
        if (!_quitWindowsActivated) {
            LevelManager.Instance.Resume();
        }
    }

    #region Buttons Handling
    private void OnMusicToggle(tk2dUIToggleButton btn) {
        AppPersistentData.Settings.MusicOn = btn.IsOn;
        AudioController.EnableMusic(btn.IsOn);
        // The audio cue for the new state is requested after music is enabled or disabled.
        SellariaAudioManager.PlayEvent(!btn.IsOn ? "AudioObjectEvent_Music_Off" : "AudioObjectEvent_Music_On");
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PauseMenuUIEvent(Analytics.PauseMenuUIEvent.Types.MusicButton));
    }

    private void OnSoundToggle(tk2dUIToggleButton btn) {
        AppPersistentData.Settings.SoundOn = btn.IsOn;
        AudioController.MuteSound(!btn.IsOn);
        SellariaAudioManager.PlayEvent(!btn.IsOn ? "AudioObjectEvent_SFX_Off" : "AudioObjectEvent_SFX_On");
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.PauseMenuUIEvent(Analytics.PauseMenuUIEvent.Types.SoundButton));
    }

    private void OnColorBlindToggle(tk2dUIToggleButton btn) {
        HomePlayerProfile.Settings.ColorBlindOn = btn.IsOn;
        // Redraws every Boov object in the level and the goal UI so the new palette shows at once.
        if (LevelManager.Instance != null) {
            for (int i = 0; i < LevelManager.Instance.Objects.Count; i++) {
                var boov = LevelManager.Instance.Objects[i] as Boov;
                if (boov != null) {
                    boov.UpdateSprite();
                    boov.UpdatePowerVisual();
                }
            }
        }
        if (GameHUD.Instance != null) {
            GameHUD.Instance.GoalContainer.ResetGoalUiVisuals();
        }
        // Runs after the sprite and goal updates, so a refreshed capture includes them.
        BlurController.RefreshScreenShot();
    }

    private void HowToPlayClicked() {
    }

    private void OnRestartClicked() {
        if (CheckButtonCooldownReturn()) return;
        // With limited lives, restarting goes through a warning; the flag and disabled transitions
        // keep the level paused and the menu closing without animation.
        if (!HomePlayerProfile.Player.UnlimitedLives) {
            _quitWindowsActivated = true;
            ShowRestartWarning();
            _recoverFocusTransition.EnableAnimation(false);
            _closeTransition.EnableAnimation(false);
        }
        else {
            Close();
            LevelManager.Instance.RestartLevel();
        }
    }

    private void ShowRestartWarning() {
        AudioController.Play("sfx_crowd_hoo");
        _warnPopup = ViewManager.Instance.ShowView("LevelQuitWarning") as LevelQuitWarning;
        _warnPopup.IsRestartWarning = true;
    }

    private void OnQuitClicked() {
        if (CheckButtonCooldownReturn()) return;
        if (!HomePlayerProfile.Player.UnlimitedLives) {
            _quitWindowsActivated = true;
            ShowQuitWarning();
            _recoverFocusTransition.EnableAnimation(false);
            _closeTransition.EnableAnimation(false);
        } else {
            // GoBackToMap runs on this close and then removes itself, so the map exit happens
            // once.
            OnClosed += GoBackToMap;
            LevelManager.Instance.ForceLevelEnd();
            Close();
        }
    }

    private void GoBackToMap(View view) {
        OnClosed -= GoBackToMap;
        GameFlowManager.Instance.ExitCurrentLevel(false, true);
    }

    private void ShowQuitWarning() {
        AudioController.Play("sfx_crowd_hoo");
        _warnPopup = ViewManager.Instance.ShowView("LevelQuitWarning") as LevelQuitWarning;
        _warnPopup.IsRestartWarning = false;
    }

    protected override void OnRecoverFocus() {
        Close();
    }
    #endregion
}

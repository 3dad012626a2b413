/// <summary>
/// Confirmation popup over a level that asks either to quit or to restart, depending on
/// IsRestartWarning. Every close resumes the level through the handler added in Awake. Quit and
/// restart each add one more OnClosed handler before closing; it runs after the resume and then
/// removes itself. A restart needs two lives; without them the buy-lives view opens, and the
/// restart goes ahead only if that view closes with enough lives.
/// </summary>
public class LevelQuitWarning : View
{
    public tk2dTextMesh Verify1;
    public tk2dTextMesh Verify2;
    public tk2dTextMesh Warn1;
    public tk2dTextMesh Warn2;
    public tk2dTextMesh Warn3;

    public UnityEngine.GameObject RestartGO;
    public UnityEngine.GameObject QuitGO;

    #region Restart Mode

    private bool _isRestartWarning = false;

    public bool IsRestartWarning
    {
        get
        {
            return _isRestartWarning;
        }
        set
        {
            // Toggling both groups keeps exactly one of the restart and quit button groups active.
            _isRestartWarning = value;
            this.RestartGO.SetActive(_isRestartWarning);
            this.QuitGO.SetActive(!_isRestartWarning);
        }
    }

    #endregion

    void Awake()
    {
        this.Verify1.text = SellariaLocalization.Instance.GetValue("LevelQuit_Verify1");
        this.Verify2.text = SellariaLocalization.Instance.GetValue("LevelQuit_Verify2");
        this.Warn1.text = SellariaLocalization.Instance.GetValue("LevelQuit_Warn1");
        this.Warn2.text = SellariaLocalization.Instance.GetValue("LevelQuit_Warn2");
        this.Warn3.text = SellariaLocalization.Instance.GetValue("LevelQuit_Warn3");

        // Commit rebuilds each text mesh after its text changes; without it the localized strings
        // would not appear.
        this.Verify1.Commit();
        this.Verify2.Commit();
        this.Warn1.Commit();
        this.Warn2.Commit();
        this.Warn3.Commit();

        // Subscribed once here, so every later close of this view resumes the level, including
        // closes from the back button and the X.
        this.OnClosed += this.ResumeGame;
    }

    private void ResumeGame(View view)
    {
        LevelManager.Instance.Resume();
    }

    void OnQuitClicked()
    {
		// Added before ForceLevelEnd and Close, so the close event carries the return to the map
		// after the resume handler has run.
		this.OnClosed += this.GoBackToMap;
        LevelManager.Instance.ForceLevelEnd();
        this.Close();
    }

    void OnLifeRemoveConfirmed()
    {
        if (this.IsRestartWarning)
        {
            this.OnRestartConfirmed();
        }
        else
        {
            this.OnQuitClicked();
        }
    }

    void OnRestartConfirmed()
    {
        // Example: with one life, HasEnoughLives(2) fails and the buy-lives view opens while this
        // popup stays open.
        if (HomePlayerProfile.Player.HasEnoughLives(2))
        {
            this.ActivateRestart();
        }
        else
        {
            UnityEngine.Debug.Log("doesn't have enough life...");
            var view = ViewManager.Instance.ShowView("BuyLivesMenu", null);
            view.OnClosed += this.OnBuyLivesMenuClose;
        }
    }

    void OnBuyLivesMenuClose(View view)
    {
        // Detached first, so a later close of that same buy-lives view cannot start a second
        // restart.
        view.OnClosed -= this.OnBuyLivesMenuClose;
        //Open buy lives menu, if doesn't have enough life after this, nothing happens, otherwise retry level (the usual way)
        if (HomePlayerProfile.Player.HasEnoughLives(2))
        {
            this.ActivateRestart();
        }
    }

    void ActivateRestart()
    {
        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal, false);
        this.OnClosed += this.RestartLevel;
        this.Close();
    }

    void RestartLevel(View view)
    {
        LevelManager.Instance.RestartLevel();
		// view is this popup, because the handler was added to its own OnClosed; removing it stops
		// a later close from restarting again.
		view.OnClosed -= this.RestartLevel;
    }

    void GoBackToMap(View view)
    {
		GameFlowManager.Instance.ExitCurrentLevel(false, true);
		
		this.OnClosed -= this.GoBackToMap;
    }

    void CloseX()
    {
        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.Normal, false);
        this.Close();
    }

    public override void Close()
    {
        base.Close();
    }

    public override void OnBack()
    {
        // Back acts like the X button: the HUD returns to normal and a plain close runs, which
        // only resumes the level.
        this.CloseX();
    }
}

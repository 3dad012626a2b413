/*
 * Runs the title screen's boot sequence and the start of play. When a boot is needed, a server
 * version check, then a bundle check, then player profile loading must each finish. Three flags
 * record this progress: Update starts the profile step once the first two are set, and UpdateUI
 * shows either the loading icon or the login, guest and play buttons. Without a boot, all flags
 * start set and only the Facebook name and picture are fetched. Starting play runs the NPC's Exit
 * animation; once the NPC passes local x 650, a coroutine plays the loading transition and opens
 * the map screen.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;
using System.IO;

public class MainMenu : View
{
	public AnimationCurve BtnXCurve;
	public AnimationCurve BtnYCurve;
	public AnimationCurve PlayButtonScale;
	
	public GameObject LoadingIcon;
	public GameObject PlayButton;
	public GameObject LoginButton;
	public GameObject ProfilePic;
	public GameObject PlayAsGuestButton;
	
	public tk2dTextMesh ProfileName;
	public tk2dTextMesh VersionLabel;

	public Animator NPC;
	
	public ParticleSystem PlayButtonActivatedVFX;
	public GameObject CarBubbleJets;

	public Transform FacebookButtonDots;

    public GameObject PlayAsGuestButtonOnDownCover;
    public GameObject LoginButtonOnDownCover;

    public TransitionSlideToTop FBBanner;
    public Renderer ProfilePicRenderer;

    private Transform _npcTransform;

    private Transform _playTransform;
	private Transform _loginTransform;

	private float _timer;
	
	/// <summary>
	/// Update sees the NPC past x 650 on many frames, so this flag lets the exit coroutine start
	/// only once; it is cleared just before the map screen is shown.
	/// </summary>
	private bool _playClickedCoroutineStarted;

	#region
	/// <summary>
	/// Set in Awake, so Instance returns the MainMenu that woke most recently.
	/// </summary>
	private static MainMenu sInstance;
	public static MainMenu Instance
	{
		get { return sInstance; }
	}
	#endregion

    // Colliders
    private Collider _cachedPlayBtnCollider;
    private Collider _cachedPlayAsGuestBtnCollider;
    private Collider _cachedLoginBtnCollider;

    // Ready To Play bools
    private bool _newVersionChecked = false;
    /// <summary>
    /// IsReadyToPlay needs the version, bundle and profile flags all true;
    /// _playerProfileInitializing stops Update from starting another profile load while one is
    /// pending.
    /// </summary>
    private bool _bundlesChecked = false;
    private bool _playerProfileInitializing = false;
    private bool _playerProfileReady = false;

    /// <summary>
    /// Read in Init before any login; OnProfileLoaded compares it with the current Facebook state
    /// to spot a login made on this screen.
    /// </summary>
    private bool _wasLoggedInAtLaunch;

    void Awake()
    {
        sInstance = this;

        _playTransform = PlayButton.transform;
        _loginTransform = LoginButton.transform;
        _npcTransform = this.NPC.transform;

        _cachedPlayBtnCollider = PlayButton.GetComponent<Collider>();
        _cachedLoginBtnCollider = LoginButton.GetComponent<Collider>();
        _cachedPlayAsGuestBtnCollider = PlayAsGuestButton.GetComponentInChildren<Collider>();

        BlurController.SetBlurChannel(BlurController.Channel.MainCamera);
    }

    public override void Init(ViewManager viewManager)
    {
        base.Init(viewManager);

        this._wasLoggedInAtLaunch = AppPersistentData.General.LoggedFacebook;

        if (GameFlowManager.Instance.NeedGameBoot)
        {
            GameFlowManager.Instance.ActivateLoginFlowAnalyticEvent();

            // The handler is attached before the request, so the reply reaches
            // OnNewVersionChanged.
            ServerCommandManager.Instance.OnNewVersion += this.OnNewVersionChanged;
            ServerCommandManager.Instance.AskServerNewVersion();

            if (!GamePlatformServicesManager.Instance.IsPlayerAuthenticated)
            {
                // A silent platform login is tried if one succeeded before, or else if
                // PokeGooglePlay asks to try again; failures in the second case go to
                // AuthenticateFailedPoke.
                if (AppPersistentData.General.LoggedAutoGamePlatform)
                {
                    GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess += this.AuthenticateSuccess;
                    GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail += this.AuthenticateFailed;
                    GamePlatformServicesManager.Instance.Login();
                }
                else if (AppPersistentData.General.PokeGooglePlay)
                {
                    GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess += this.AuthenticateSuccess;
                    GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail += this.AuthenticateFailedPoke;
                    GamePlatformServicesManager.Instance.Login();
                }
            }
        }
        else
        {
            // With all three flags set, Update never calls InitPlayerProfile and IsReadyToPlay is
            // true at once.
            this._newVersionChecked = this._bundlesChecked = this._playerProfileReady = true;
            this._playerProfileInitializing = false;
            if (!AppPersistentData.General.LoggedFacebook)
            {
                GameFlowManager.Instance.ActivateLoginFlowAnalyticEvent();
            }

            ServerCommandManager.Instance.OnGetFacebookPersonalInfosCompleted += SetFBPersonalInfos;
            ServerCommandManager.Instance.GetFacebookPersonalInfos();
        }

        this.UpdateUI();

		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.MainScreenUIEvent(Analytics.MainScreenUIEvent.Types.Enter));
    }

    protected override void OnShow()
    {
        AudioController.Play("sfx_car_motor_idle");
        AudioController.Play("sfx_car_bubble");
        AudioController.Play("sfx_car_motor_start");

        GL.Clear(true, true, Color.white);
        BlurController.SetBlurChannel(BlurController.Channel.MainCamera);

        if (GameFlowManager.Instance.NeedGameBoot)
        {
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("1_loading"));
        }
    }

    /// <summary>
    /// Detaches handlers added during boot and login; removing a handler that was never added does
    /// nothing.
    /// </summary>
    void OnDisable()
    {
        ServerCommandManager.Instance.OnNewVersion -= this.OnNewVersionChanged;
        BundleManager.OnBundleManagerStatusChange -= this.OnBundleStatusChange;

        ServerCommandManager.Instance.OnLoginFacebook -= this.OnFacebookLogin;
        HomePlayerProfile.Instance.OnProfileLoaded -= this.OnProfileLoaded;

        if (GamePlatformServicesManager.Instance != null)
        {
            GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess -= this.AuthenticateSuccess;
            GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail -= this.AuthenticateFailed;
            GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail -= this.AuthenticateFailedPoke;
        }

        ServerCommandManager.Instance.OnGetFacebookPersonalInfosCompleted -= this.SetFBPersonalInfos;
    }

    void Update()
    {
        // The profile step starts once, after the version and bundle checks; the initializing flag
        // stays true until OnProfileLoaded, so later frames skip this.
        if (!this._playerProfileInitializing && !this._playerProfileReady && this._newVersionChecked && this._bundlesChecked)
        {
            this.InitPlayerProfile();
        }

        if (NPC.GetCurrentAnimatorStateInfo(0).IsName("Exit"))
        {
            // Exit is the animator state started by Play; the coroutine waits until the NPC has
            // moved past local x 650.
            if (_npcTransform.localPosition.x > 650 && !_playClickedCoroutineStarted)
            {
                _playClickedCoroutineStarted = true;
                StartCoroutine("PlayClickedAnimation");
            }
        }

        // Both button scales are sampled from their curves at _timer, which adds the scaled frame
        // time on every Update.
        _loginTransform.localScale = new Vector3(BtnXCurve.Evaluate(_timer), BtnYCurve.Evaluate(_timer), 1);
        float scale = PlayButtonScale.Evaluate(this._timer);
        _playTransform.localScale = new Vector3(scale, scale, 1);

        this._timer += Time.deltaTime;
    }

    #region Google Authentication

    private void AuthenticateSuccess()
    {
        // Remembering the success makes later launches take the silent login branch in Init.
        AppPersistentData.General.LoggedAutoGamePlatform = true;
        AppPersistentData.General.PokeGooglePlay = false; // if for some reason this was set to poke user again, can turn it off now
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess -= this.AuthenticateSuccess;
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail -= this.AuthenticateFailed;
    }

    private void AuthenticateFailed(string message)
    {
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess -= this.AuthenticateSuccess;
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail -= this.AuthenticateFailed;
    }

    private void AuthenticateFailedPoke(string message)
    {
        // if you're not connected to internet, it's probably failing for no reason
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // A failure while online clears the poke flag so no further attempt is made; a failure
            // while offline keeps it for a later launch.
            AppPersistentData.General.PokeGooglePlay = false;
        }

        GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess -= this.AuthenticateSuccess;
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail -= this.AuthenticateFailedPoke;
    }

    #endregion

    #region New Version Check

    /// <summary>
    /// Static, so it outlives each MainMenu instance and the Depreciated popup appears at most once
    /// while the app runs.
    /// </summary>
    private static bool _popupUpdatedNewVersion;

    private void OnNewVersionChanged(ServerCommandManager.NewVersionResult result)
    {
        // Detached first; results outside the four handled values subscribe again and wait for the
        // next reply.
        ServerCommandManager.Instance.OnNewVersion -= this.OnNewVersionChanged;

        if (result == ServerCommandManager.NewVersionResult.NoResponse || result == ServerCommandManager.NewVersionResult.Ok)
        {
            this.OnNewVersionCheckDone();
        }
        else if (result == ServerCommandManager.NewVersionResult.Invalid)
        {
            // Invalid never calls OnNewVersionCheckDone, so the version flag stays false and the
            // buttons stay hidden behind the forced update.
            var newVersion = (ViewManager.Instance.ShowView("NewVersion") as NewVersion);
            newVersion.ForceUpdate();
        }
        else if (result == ServerCommandManager.NewVersionResult.Depreciated)
        {
            // When the popup has already been shown, the version check completes at once on this
            // screen.
            if (!_popupUpdatedNewVersion)
            {
                // OnNewVersionCheckDone is passed as the view callback, which matches its optional
                // View parameter.
                ViewManager.Instance.ShowView("NewVersion", this.OnNewVersionCheckDone);
                _popupUpdatedNewVersion = true;
            }
            else
            {
                this.OnNewVersionCheckDone();
            }
        }
        else
        {
            ServerCommandManager.Instance.OnNewVersion += this.OnNewVersionChanged;
        }
    }

    private void OnNewVersionCheckDone(View view = null)
    {
        this._newVersionChecked = true;

        if (!this.IsBundleReady())
        {
            BundleData.CurrentDownloadMode = BundleData.DownloadMode.GenericUpdate;
            BundleManager.OnBundleManagerStatusChange += this.OnBundleStatusChange;

            // If the status is already NeedDownloading, no change event may follow, so the handler
            // is called directly with ValidatingDatabase as the old status.
            if (BundleManager.GetStatus() == BundleManager.BundlesStatus.NeedDownloading)
            {
                this.OnBundleStatusChange(BundleManager.BundlesStatus.NeedDownloading, BundleManager.BundlesStatus.ValidatingDatabase);
            }
        }
        else
        {
            // OnBundleCheckDone also removes a handler that was not added on this path, which C#
            // events ignore.
            this.OnBundleCheckDone(null);
        }
    }

    #endregion

    #region Bundle Check

    private void OnBundleStatusChange(BundleManager.BundlesStatus newStatus, BundleManager.BundlesStatus newOld)
    {
        if (newStatus == BundleManager.BundlesStatus.NeedDownloading)
        {
            // The CDN_Downloading view gets OnBundleCheckDone as its callback; any other status
            // finishes the check only when IsBundleReady is true.
            ViewManager.Instance.ShowView("CDN_Downloading", this.OnBundleCheckDone);
        }
        else if (this.IsBundleReady())
        {
            this.OnBundleCheckDone(null);
        }
    }

    private void OnBundleCheckDone(View view = null)
    {
        BundleManager.OnBundleManagerStatusChange -= this.OnBundleStatusChange;
        this._bundlesChecked = true;
        this.UpdateUI();
    }

    #endregion

    #region Profile Check

    private void InitPlayerProfile()
    {
        this._playerProfileInitializing = true;
        this._playerProfileReady = false;

        // Guests boot and load the local profile. Facebook users boot and wait for
        // OnFacebookLogin, which is attached before GameBoot so a result raised during that call
        // still arrives.
        if (!AppPersistentData.General.LoggedFacebook)
        {
            ServerCommandManager.Instance.GameBoot();
            HomePlayerProfile.Instance.OnProfileLoaded += this.OnProfileLoaded;
            HomePlayerProfile.Instance.LoadLocalUserProfile();
        }
        else
        {
            ServerCommandManager.Instance.OnLoginFacebook += this.OnFacebookLogin;
            ServerCommandManager.Instance.GameBoot();
        }
    }

    private void OnFacebookLogin(bool loggedIn)
    {
        ServerCommandManager.Instance.OnLoginFacebook -= this.OnFacebookLogin;
        HomePlayerProfile.Instance.OnProfileLoaded += this.OnProfileLoaded;

        // Branches on the stored login state. With no Facebook login, the local profile loads and
        // the server-down popup opens. With a current access token, the profile "fb_" plus the
        // user id (for example fb_12345) loads and the name and picture are refreshed. Otherwise
        // the latest profile loads with the cached name and the picture from disk.
        if (!AppPersistentData.General.LoggedFacebook)
        {
            //Canceled login
            HomePlayerProfile.Instance.LoadLocalUserProfile();
            ViewManager.Instance.ShowView("ServerDownPopup");
        }
        else if (AccessToken.CurrentAccessToken != null)
        {
            HomePlayerProfile.Instance.LoadProfile("fb_" + AccessToken.CurrentAccessToken.UserId);

            ServerCommandManager.Instance.OnGetFacebookPersonalInfosCompleted += SetFBPersonalInfos;
            ServerCommandManager.Instance.GetFacebookPersonalInfos();
        }
        else
        {
            HomePlayerProfile.Instance.LoadLatestProfile();

            ProfileName.text = AppPersistentData.General.FBName;
            DownloadFBPicture(string.Empty);
        }
    }

    void OnProfileLoaded()
    {
        HomePlayerProfile.Instance.OnProfileLoaded -= this.OnProfileLoaded;

        // A schema conflict shows the forced update and returns with the initializing flag still
        // true and the ready flag false, so the buttons stay hidden and Update does not retry.
        if (HomePlayerProfile.Instance.PendingLoadedProfileHasSchemaConflicts)
        {
            var newVersion = (ViewManager.Instance.ShowView("NewVersion") as NewVersion);
            newVersion.ForceUpdate();
            return;
        }
        else
        {
            HomePlayerProfile.Instance.ActivatePendingLoadedProfile();
        }

        HomeLocalNotificationManager.Instance.RecreateAllNotifications();

        this._playerProfileReady = true;
        this._playerProfileInitializing = false;

        this.UpdateUI();

        // True only after a Facebook login made from this screen, which then starts play without
        // another tap.
        if (!this._wasLoggedInAtLaunch && AppPersistentData.General.LoggedFacebook)
        {
            this.Play();
        }
    }

    #endregion

    private void UpdateUI()
    {
        bool readyToPlay = this.IsReadyToPlay();

        this.LoadingIcon.SetActive(!readyToPlay);
        // Example: when ready, not logged in and not a minor, login and guest are shown; when
        // logged in or a minor, only Play is shown; when not ready, only the loading icon is
        // shown.
        this.LoginButton.gameObject.SetActive(readyToPlay && !AppPersistentData.General.LoggedFacebook && !AppPersistentData.General.IsAgeMinor);
        this.PlayAsGuestButton.SetActive(readyToPlay && !AppPersistentData.General.LoggedFacebook && !AppPersistentData.General.IsAgeMinor);
        this.PlayButton.SetActive(readyToPlay && (AppPersistentData.General.LoggedFacebook || AppPersistentData.General.IsAgeMinor));
    }

    #region Events Handling

    void PlayAsGuestClick()
    {
        if (!this.IsReadyToPlay())
            return;

        this.Play();
    }

    void LogInClicked()
    {
        if (!this.IsReadyToPlay())
            return;

		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.MainScreenUIEvent(Analytics.MainScreenUIEvent.Types.FBButton));

        // Marking the profile as initializing hides the buttons and keeps Update from calling
        // InitPlayerProfile during the login; OnFacebookLogin then loads the profile.
        this._playerProfileInitializing = true;
        this._playerProfileReady = false;
        this.UpdateUI();

        ServerCommandManager.Instance.OnLoginFacebook += this.OnFacebookLogin;
        ServerCommandManager.Instance.LoginAndSyncToFacebook(false); // facebook click
    }

    void PlayClick()
    {
        if (!this.IsReadyToPlay())
            return;

        PlayButtonActivatedVFX.gameObject.SetActive(true);
        Play();
    }

    private void Play()
    {
        // The profile id LocalUser marks a guest session for the login flow analytics.
        if (HomePlayerProfile.Instance.CurrentProfile.Id == "LocalUser")
        {
            GameFlowManager.Instance.LoginFlowAnalyticEvent.LoggedAsGuest = true;
        }

        GameFlowManager.Instance.StartGameSession();

        // Colliders are switched off so further taps cannot start Play again while the NPC leaves.
        this.SetButtonsColliderEnabled(false);
        CarBubbleJets.SetActive(true);
        // Update watches for this Exit state to start PlayClickedAnimation.
        NPC.Play("Exit");
        AudioController.Play("sfx_car_motor_move");
        AudioController.Stop("sfx_car_motor_idle", 0.3f);
        AudioController.Stop("sfx_car_bubble", 0.7f);
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.MainScreenUIEvent(Analytics.MainScreenUIEvent.Types.PlayButton));
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("2_tap_play_button"));
    }

    private IEnumerator PlayClickedAnimation()
    {
        yield return new WaitForSeconds(0.5f);
        
        bool loadedAnimation = false;
        // The callback sets the local flag; the loop below yields one frame at a time until it
        // does.
        Loading.Instance.StartLoading(Loading.InTransition.Normal, 1, delegate() { loadedAnimation = true; });

        while (!loadedAnimation)
        {
            yield return null;
        }

        _playClickedCoroutineStarted = false;
        // The map view is shown after StartLoading's callback has fired and before FinishLoading
        // runs.
        this._viewManager.ShowView("MapScreen");

        Loading.Instance.FinishLoading(Loading.OutTransition.Normal, 0.5f, 15);
    }
    private void PlayAsGuestButtonOnDown()
    {
        PlayAsGuestButtonOnDownCover.SetActive(true);
    }

    private void LoginButtonOnDown()
    {
        LoginButtonOnDownCover.SetActive(true);
    }

    private void PlayAsGuestButtonOnUp()
    {
        PlayAsGuestButtonOnDownCover.SetActive(false);
    }

    private void LoginButtonOnUp()
    {
        LoginButtonOnDownCover.SetActive(false);
    }

    private void SetButtonsColliderEnabled(bool value)
    {
        _cachedLoginBtnCollider.enabled = value;
        _cachedPlayAsGuestBtnCollider.enabled = value;
        _cachedPlayBtnCollider.enabled = value;
    }

    #endregion

    void SpecialOffersClicked()
    {
    }

    protected override void OnLostFocus()
    {
        GameFlowManager.Instance.NeedGameBoot = false; // if you exit the app while waiting for boot, don't boot it again
    }

    #region Back Events

    public override void OnBack()
    {
        // Confirming the generic popup quits the application; the null argument gives no action
        // for the other choice.
        ViewManager.Instance.ShowGenericPopup(SellariaLocalization.Instance.GetValue("QuitConfirmation_Title"),
                                              SellariaLocalization.Instance.GetValue("QuitConfirmation_Body"),
                                              delegate { Application.Quit(); },
                                              null);
    }

    #endregion

    #region Check Helper Methods

    private bool IsBundleReady()
    {
        BundleManager.BundlesStatus BundleStats = BundleManager.GetStatus();
        // Initing, ValidatingDatabase, NeedDownloading and FinishedDownloading count as not ready;
        // every other status counts as ready.
        if (BundleStats == BundleManager.BundlesStatus.Initing || BundleStats == BundleManager.BundlesStatus.ValidatingDatabase || BundleStats == BundleManager.BundlesStatus.NeedDownloading || BundleStats == BundleManager.BundlesStatus.FinishedDownloading)
        {
            return false;
        }
        return true;
    }

    private bool IsReadyToPlay()
    {
        return this._newVersionChecked && this._bundlesChecked && this._playerProfileReady;
    }

    #endregion

    #region Facebook Info

    void SetFBPersonalInfos(string name, string pictureUrl)
    {
        ServerCommandManager.Instance.OnGetFacebookPersonalInfosCompleted -= SetFBPersonalInfos;

        // Names longer than 20 characters keep their first 20 and are padded with dots to 23; a
        // 25-character name becomes its first 20 plus three dots.
        if (name.Length > 20)
        {
            name = name.Substring(0, 20);
            name = name.PadRight(23, '.');
        }

        ProfileName.text = name;
        // Stored so that a later login without an access token can show the name again in
        // OnFacebookLogin.
        AppPersistentData.General.FBName = name;

        DownloadFBPicture(pictureUrl);
    }

    public void DownloadFBPicture(string url)
    {
        // A URL requests the picture from the server into ProfilePicRenderer; an empty one reads
        // the PNG that SetFBUserPicture cached under persistentDataPath.
        if (!string.IsNullOrEmpty(url))
        {
            ServerCommandManager.Instance.OnFacebookPictureLoadedIntoTexture += SetFBUserPicture;
            ServerCommandManager.Instance.GetFacebookPictureIntoTexture(url, ref ProfilePicRenderer);
        }
        else
        {
            // A failed read, such as a missing cache file, is swallowed, and then neither the
            // picture nor the banner changes.
            try
            {
                byte[] bytes = File.ReadAllBytes(Application.persistentDataPath + "/FBProfilePic.png");
                if (bytes != null)
                {
                    // LoadImage replaces the 128 by 128 starting size with the image's own size.
                    Texture2D loadTexture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
                    loadTexture.LoadImage(bytes);
                    ProfilePicRenderer.material.mainTexture = loadTexture;

                    FBBanner.StartEffect(null);
                }
            }
            catch (System.Exception)
            {

            }
        }
    }

    void SetFBUserPicture(Texture2D texture)
    {
        ServerCommandManager.Instance.OnFacebookPictureLoadedIntoTexture -= SetFBUserPicture;

        try
        {
            // The received texture is saved as PNG for the empty-URL path of DownloadFBPicture; a
            // failed write is ignored and the banner still starts.
            byte[] bytes = texture.EncodeToPNG();
            File.WriteAllBytes(Application.persistentDataPath + "/FBProfilePic.png", bytes);
        }
        catch (System.Exception)
        {

        }
        FBBanner.StartEffect(null);
    }

    #endregion // FACEBOOK INFO
}

/*
 * Runs the scrolling level map: it lays out level and gate elements from the world and profile
 * data, lets the player drag the map vertically with rubber-band limits and inertia, and switches
 * between the normal map and a mini map. Init fills the elements, places the end clouds, draws
 * paths and scrolls to the current level, then waits for the loading transition before calling
 * StartProgressionAnimation. Each pass of that method may show one interstitial and then runs
 * ContinueProgressionAnimation, which picks the first pending popup or animation in a fixed
 * priority order. Most of those popups call StartProgressionAnimation again when closed, so the
 * chain repeats until no branch is left. Shared fields such as _lastLevelAvailable, _maxLevelShown
 * and _dontShowLastLevelInfo tie the element updates, icon placement and animations together, so
 * their update order matters.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Facebook.MiniJSON;
using System;
using ICSharpCode.SharpZipLib.BZip2;
using System.Linq;


using Swrve;
using Swrve.Resources.Promotions;



/// <summary>
/// The component also runs in the editor, which is why Awake and Start only touch runtime objects
/// when Application.isPlaying is true.
/// </summary>
[ExecuteInEditMode]
public class MapScreen : View
{
    /// <summary>
    /// Passed with CurrentLevelYCurve to every level and mini level element through
    /// SetAnimationCurves in UpdateLevelMapElements.
    /// </summary>
    public AnimationCurve CurrentLevelXCurve = null;
    public AnimationCurve CurrentLevelYCurve = null;
    public AnimationCurve ParallaxLoadingCurve = null;

    public Collider DragCollider = null;

    /// <summary>
    /// Upper bound for the Offset local Y while dragging; Update pulls the map back toward it when
    /// it goes past.
    /// </summary>
    public float TargetMaxY = 0.0f;
    /// <summary>
    /// Lower scroll bound; the inspector value is replaced in PlaceCloudsAtEndOfLevels by a value
    /// computed from the last shown level.
    /// </summary>
    public float TargetMinY = -8600.0f;
    /// <summary>
    /// Scale of the rubber-band overshoot in Update: a drag past a bound is compressed so the map
    /// never moves more than this many units past it.
    /// </summary>
    public float Extent = 70.0f;

    /// <summary>
    /// The transform that actually scrolls; Update writes its local position every frame and
    /// AutoScroll sets it directly.
    /// </summary>
    public Transform Offset = null;

    public tk2dUILayout TopBarMiddleLayout = null;

    public Camera MapCamera = null;
    public tk2dCameraAnchor MapCameraAnchor = null;
    public GameObject AnchorPointLeft = null;
    public GameObject AnchorPointRight = null;

    /// <summary>
    /// Indexed by level number minus one, as GetMapElementFromLevelNumber and
    /// CoroutineShowFriendIcons assume.
    /// </summary>
    public List<LevelMapElement> LevelMapElements = new List<LevelMapElement>();
    /// <summary>
    /// Awake binds Gates[i] to the gate numbered i + 1, so list order must follow gate numbering.
    /// </summary>
    public List<ProgressionGateMapElement> Gates = new List<ProgressionGateMapElement>();
    public FriendIcon FriendIconPrefab = null;

    public GameObject PlayerIcon = null;

    public ParticleSystem RevealVFXPrefab = null;
    public ParticleSystem SelectedLevelVFXPrefab = null;

    public MapParallax CloudParallax = null;

    /// <summary>
    /// Static, so one setting covers every map instance; when false, Update keeps the Offset X at
    /// zero.
    /// </summary>
    public static bool UseAccelerometerParallax = false;

    public Animator CarNPC = null;
    public GameObject CarLevelBubbles = null;

    public BoxCollider Blocker = null;

    public MapPath MapPath = null;
    public GameObject TheaterButton = null;

    public GameObject MessageCenter = null;

    public RisingStarsFTUE RisingStarsFTUEComponent = null;

    /// <summary>
    /// Each value is used as an index into SpecialButtons and _specialButtonsActivated, so the
    /// array must hold the buttons in this order.
    /// </summary>
    public enum SpecialButtonsIndex
    {
        MiniMap,
        Promotion,
        SpecialOffer,
        Theater,
        ProfileConflict,
    }

    public tk2dUILayoutContainerSizer SpecialButtonLayout = null;

    /// <summary>
    /// Layouts added to SpecialButtonLayout in index order by RefreshSpecialButtonsLayout; its
    /// length sizes _specialButtonsActivated in Awake.
    /// </summary>
    public tk2dUILayout[] SpecialButtons = null;


    private GameObject _carCachedGameObject = null;

    private Transform _cachedTransform = null;
    /// <summary>
    /// Lazily caches this.transform on first access and returns the cached value afterwards.
    /// </summary>
    public Transform CachedTransform
    {
        get
        {
            if (_cachedTransform == null)
                _cachedTransform = this.transform;

            return _cachedTransform;
        }
    }

    private Camera _unityCamera = null;
    private Transform _cachedPlayerIconTransform = null;
    private MapParallax _cachedPlayerIconParallax = null;
    /// <summary>
    /// True until the first ContinueProgressionAnimation pass finishes; the automatic special-offer
    /// and theater popups are only offered while it is true.
    /// </summary>
    bool _isFirstPassInProgressionAnimation = true;

    /// <summary>
    /// Finger Y in the Offset frame at press time; dragging moves the map by the finger's distance
    /// from this point.
    /// </summary>
    private float _touchPosY = 0.0f;
    private float _currentPosY = 0.0f;
    /// <summary>
    /// Offset local Y at press time, the base that the drag distance is added to.
    /// </summary>
    private float _targetOriginalPosY = 0.0f;
    /// <summary>
    /// Smoothed drag velocity in units per second, carried into the inertia branch of Update after
    /// release.
    /// </summary>
    private float _speedY = 0.0f;
    /// <summary>
    /// Makes the first drag frame after a press take the raw speed instead of blending with the
    /// previous gesture's speed.
    /// </summary>
    private bool _resetSpeedY = false;
    /// <summary>
    /// Set when focus is lost or recovered so a press that is still held cannot keep dragging the
    /// map; the next press clears it.
    /// </summary>
    private bool _breakCurrentMouseDown = false;

    /// <summary>
    /// Accelerometer target X, only replaced when the new reading differs by more than one unit.
    /// </summary>
    private float _destinationParallaxX = 0.0f;
    public float AccelerationSensitivy = 30.0f;
    /// <summary>
    /// Highest level number treated as visible; IsLevelMapElementShown, GetNextMapElement and
    /// UpdateMapElementProgress read it, and several methods overwrite it, so its value depends on
    /// which of them ran last.
    /// </summary>
    private int _maxLevelShown = 0;

    /// <summary>
    /// Limits the life-refill notification prompt to one per map instance.
    /// </summary>
    private bool _hasAskedForLivesNotification = false;

    /// <summary>
    /// Set when the promotion branch of ContinueProgressionAnimation fires;
    /// StartProgressionAnimation clears it.
    /// </summary>
    public bool InAppMessageMustStartProgressionAnimation { get; set; }

    /// <summary>
    /// One flag per SpecialButtonsIndex value; true means the button takes a slot in the layout.
    /// </summary>
    private bool[] _specialButtonsActivated = null;


    public static MapScreen Instance;
    /// <summary>
    /// Element that currently holds the player icon on the normal map, assigned in
    /// UpdateMapElementProgress; CreatePath, AutoScroll and ShowPlayerIcon rely on it being set
    /// before they run.
    /// </summary>
    private LevelMapElement _lastLevelAvailable;
    /// <summary>
    /// Gate completed this session, taken from GameFlowManager by
    /// FillLastCompletedProgressionGateInfo and cleared once ShowCompletedGateAnimation runs.
    /// </summary>
    private string _lastCompletedProgressionGateId = null;
    /// <summary>
    /// While non-null, IsLevelMapElementShown hides every level from the world after this gate's
    /// world.
    /// </summary>
    private ProgressionGateMapElement _lastCompletedProgressionGateElement = null;
    /// <summary>
    /// When true, UpdateMapElementProgress still records the icon element but shows it without its
    /// requirement state or player icon, so the level is not shown as current before an animation
    /// reaches it.
    /// </summary>
    private bool _dontShowLastLevelInfo = false;
        
    private List<FriendIcon> FriendList = new List<FriendIcon>();
    /// <summary>
    /// Ids of available special offers not among the last ones shown automatically; filled in Init
    /// and used to order and trigger the offer popup.
    /// </summary>
    private List<string> _unseenSpecialOffers = null;

    /// <summary>
    /// True once the interstitial reported a successful show, so a later show-failed event is
    /// ignored in favour of the close event.
    /// </summary>
    private bool _interstitialIsDisplaying = false;
    /// <summary>
    /// Allows at most one interstitial attempt per Init, since StartProgressionAnimation clears it
    /// before trying.
    /// </summary>
    private bool _canShowInterstitial = true;


 // New features for Mini Game.

    public GameObject NormalMap = null;
    public GameObject StarArea = null;
    public GameObject MiniMap = null;
    public GameObject MiniMapHeading = null;
    
    /// <summary>
    /// Mini world number copied from GameFlowManager in UpdateLevelMapElements; zero or less means
    /// no mini map elements are filled.
    /// </summary>
    private int _miniWorldNumber;
    /// <summary>
    /// Number of mini elements filled, capped at the size of LevelMiniMapElements.
    /// </summary>
    private int _minilevelLimit;
    

    /// <summary>
    /// Set during the first-time animation so IsLevelMapElementShown hides every level after level
    /// 1.
    /// </summary>
    private bool _onlyShowFirstLevel = false;

    /// <summary>
    /// Levels waiting to grow in after a gate is completed; ShowCompletedGateAnimation fills it and
    /// waits until RevealNextLevelForWorldUnlockAnimation or EndWorldUnlockAnimation empties it.
    /// </summary>
    private Queue<LevelMapElement> _toRevealAfterWorldUnlock = null;
    /// <summary>
    /// Single selection particle instance reused by SetSelectedLevelVFX.
    /// </summary>
    private ParticleSystem _selectedLevelVFX = null;

    public List<LevelMapElement> LevelMiniMapElements = new List<LevelMapElement>();   

    /// <summary>
    /// Offset local position applied every frame by Update whenever the current map type is not the
    /// normal map.
    /// </summary>
    Vector3 MiniMapPos = new Vector3(0.0f, -230.0f, 0);

    /// <summary>
    /// Mini map counterpart of _lastLevelAvailable, also assigned in UpdateMapElementProgress.
    /// </summary>
    private LevelMapElement _lastMiniLevelAvailable;
    
     

    /// <summary>
    /// Instance is set even in the editor; everything after it needs the scene objects and WorldMap
    /// and only runs in play mode.
    /// </summary>
    public void Awake()
    {
        Instance = this;

        if (Application.isPlaying)
        {
            // The car is hidden until ShowFirstTimeEverAnimation turns it on.
            _carCachedGameObject = CarNPC.gameObject;
            _carCachedGameObject.SetActive(false);

            Offset.localPosition = Vector3.zero;

            _cachedPlayerIconTransform = PlayerIcon.transform;
            _cachedPlayerIconParallax = PlayerIcon.GetComponent<MapParallax>();

            // A disabled Blocker means map input is allowed; see BlockMapInteractions.
            Blocker.enabled = false;

            // A null gate from WorldMap leaves that element's Gate as it was.
            for (int i = 0; i < Gates.Count; ++i)
            {
                ProgressionGate progressionGate = WorldMap.Instance.GetGateByNumber(i + 1);
                if (progressionGate != null)
                    Gates[i].Gate = progressionGate;
            }

            // Update converts mouse positions with this camera, so a scene without a UICamera
            // tagged object leaves it null.
            GameObject uiCamera = GameObject.FindWithTag("UICamera");
            if (uiCamera != null)
                _unityCamera = uiCamera.GetComponent<Camera>();

            // All special buttons start active; Start then turns the theater slot on or off.
            _specialButtonsActivated = new bool[this.SpecialButtons.Length];
            for (int i = 0; i < this.SpecialButtons.Length; ++i)
                _specialButtonsActivated[i] = true;

            InAppMessageMustStartProgressionAnimation = false;
        }
    }


    /// <summary>
    /// Both toggles rebuild the whole layout, so the remaining visible buttons close up with no
    /// gap.
    /// </summary>
    public void DeactivateSpecialButton(SpecialButtonsIndex specialButton)
    {
        this._specialButtonsActivated[(int)specialButton] = false;
        this.RefreshSpecialButtonsLayout();
    }

    public void ActivateSpecialButton(SpecialButtonsIndex specialButton)
    {
        this._specialButtonsActivated[(int)specialButton] = true;
        this.RefreshSpecialButtonsLayout();
    }

    /// <summary>
    /// Clears the layout and re-adds the active buttons in enum order with fixed-size items, then
    /// refreshes it so positions are recomputed.
    /// </summary>
    private void RefreshSpecialButtonsLayout()
    {
        this.SpecialButtonLayout.layoutItems.Clear();
        for (int i = 0; i < this._specialButtonsActivated.Length; ++i)
        {
            if (this._specialButtonsActivated[i])
                this.SpecialButtonLayout.AddLayout(this.SpecialButtons[i], tk2dUILayoutItem.FixedSizeLayoutItem());
        }
        this.SpecialButtonLayout.Refresh();
    }

    /// <summary>
    /// The message center button follows an A/B feature each time the view is enabled; nothing is
    /// changed if the database is not ready yet.
    /// </summary>
    void OnEnable()
    {
        if (Database.Instance != null)
        {
            MessageCenter.SetActive(Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.MessageCenter));
        }
    }

    /// <summary>
    /// Undoes the picture-downloaded subscription made in Init.
    /// </summary>
    private void OnDisable()
    {
        if (ServerCommandManager.Instance != null)
        {
            ServerCommandManager.Instance.OnPictureDownloaded -= PictureDownloaded;
        }
    }

    /// <summary>
    /// The result flag is ignored; the icons are rebuilt from the server's current friend list.
    /// </summary>
    private void PictureDownloaded(bool result)
    {
        StartCoroutine(CoroutineShowFriendIcons(ServerCommandManager.Instance.FriendList));
    }

    /// <summary>
    /// With enable true every element counts as shown; with false the shown count is capped by
    /// WorldMap.MaxLevel and the downloaded bundle's max level. The cap drives the element updates
    /// and cloud placement in between, and the method ends by setting _maxLevelShown to the active
    /// list's count. Example: 120 elements, MaxLevel 100 and bundle max 80 give 80, so the clouds
    /// sit after level 80 and the mode is DownloadLevel if the bundle's last released level is
    /// completed, else Locked.
    /// </summary>
    public void EnableDisableUnreleasedLevels(bool enable)
    {
        MapEndCloud.CloudMode cloudMode = MapEndCloud.CloudMode.ComingSoon;

        _maxLevelShown = LevelMapElements.Count;

        if (!enable)
        {
            // Starting value only; the out parameter always overwrites it.
            int numOfLevelsInReleasedBundle = 9999;
            int maxLevelFromBundle = BundleData.GetMaxLevelFromDownloadedBundle(out numOfLevelsInReleasedBundle);

            if (_maxLevelShown > WorldMap.Instance.MaxLevel)
            {
                _maxLevelShown = WorldMap.Instance.MaxLevel;
            }

            if (_maxLevelShown > maxLevelFromBundle)
            {
                _maxLevelShown = maxLevelFromBundle;
                if (HomePlayerProfile.Progression.GetLevelIsCompleted(numOfLevelsInReleasedBundle, false))
                {
                    cloudMode = MapEndCloud.CloudMode.DownloadLevel;
                }
                else
                {
                    cloudMode = MapEndCloud.CloudMode.Locked;
                }
            }
        }


        // When nothing was capped the clouds mark the end of the content as coming soon, whatever
        // mode was picked above.
        if (_maxLevelShown == LevelMapElements.Count)
        {
            cloudMode = MapEndCloud.CloudMode.ComingSoon;
        }

        // Updates every element under the capped value, which also sets _lastLevelAvailable before
        // PlaceCloudsAtEndOfLevels and CreatePath run.
        for (int i = 0; i < LevelMapElements.Count; ++i)
        {
            UpdateMapElementProgress(LevelMapElements[i]);
        }

        this.PlaceCloudsAtEndOfLevels(cloudMode);

        // Mini elements are only updated when a mini world exists; this call also sets
        // _maxLevelShown to the mini element count.
        if (_miniWorldNumber > 0)
        {
            UpdateAllMiniMapelementProgress();
        }
        
        // The final assignment follows the map on screen, replacing the capped value used above.
        if (GameFlowManager.Instance._currentMapType == GameFlowManager.MapType.MiniMap)
        {
            _maxLevelShown = LevelMiniMapElements.Count;

            MiniMap.SetActive(true);
            MiniMapHeading.SetActive(true);
            NormalMap.SetActive(false);
            StarArea.SetActive(false);
        }
        else
        {
            _maxLevelShown = LevelMapElements.Count;

            MiniMap.SetActive(false);
            MiniMapHeading.SetActive(false);
            NormalMap.SetActive(true);
            StarArea.SetActive(true);
        }
    }

    /// <summary>
    /// Places the end clouds above the last shown level and derives TargetMinY from it. The top
    /// screen edge is converted to world space, then into the local space of that level's parent,
    /// and lowered by parallaxDelta. Reversing the level's parallax gives the Offset Y at which the
    /// clouds line up: (cloudY - originalY) / ratio - parallaxAnchor. Example: cloudY 500,
    /// originalY 3000, ratio 0.5 give (500 - 3000) / 0.5 - 125 = -5125. _maxLevelShown must be at
    /// least 1 here.
    /// </summary>
    private void PlaceCloudsAtEndOfLevels(MapEndCloud.CloudMode mode)
    {
        LevelMapElement lastLevelInTheMap = LevelMapElements[_maxLevelShown - 1];

        // Update map camera anchor.
        MapCameraAnchor.ForceUpdateTransform();
        // Extra scroll past the computed point, subtracted from the minimum Y.
        const float parallaxAnchor = 125.0f;
        // Vertical gap between the top-of-screen point and the clouds; the clouds' original Y is
        // raised by the same amount below.
        const float parallaxDelta = 200.0f;

        // Retrieve its parallax.
        MapParallax lastLevelMapParallax = lastLevelInTheMap.GetComponent<MapParallax>();

        // Create a new world position for the clouds.
        Vector3 someCloudsScreenPositionAtTop = MapCamera.ScreenToWorldPoint(new Vector3(0, Screen.height));
        // Uses the parent of the level's transform so the result is in the same space as the
        // parallax original positions.
        Vector3 localCloudPosition = lastLevelMapParallax.gameObject.transform.parent.InverseTransformPoint(someCloudsScreenPositionAtTop);
        localCloudPosition.y -= parallaxDelta;


        // The clouds may lack a MapEndCloud component, in which case only their parallax is
        // changed.
        MapEndCloud clouds = CloudParallax.GetComponent<MapEndCloud>();

        if (clouds != null)
            clouds.SetMode(mode);



        // Compute the parallax.
        float targetMinY = (localCloudPosition.y - lastLevelMapParallax.OriginalLocalPositionY) / lastLevelMapParallax.MovementRatio - parallaxAnchor;

        // Overwrites the inspector value, so every call moves the scroll limit to the current last
        // shown level.
        TargetMinY = targetMinY;

        // Apply to clouds.
        CloudParallax.MovementRatio = lastLevelMapParallax.MovementRatio;
        // Giving the clouds the level's ratio makes them scroll with that level and stay
        // parallaxDelta above it.
        CloudParallax.OriginalLocalPositionY = lastLevelMapParallax.OriginalLocalPositionY + parallaxDelta;
    }

    /// <summary>
    /// Hides the theater button for minors or when no map videos are ready, then subscribes to the
    /// ad manager events that keep the button and rewards current.
    /// </summary>
    public void Start()
    {
        if (Application.isPlaying)
        {
            // Both conditions are checked again in ShowTheaterButton whenever new videos become
            // available.
            bool enableTheaterButton = SupersonicAdsManager.Instance.MapScreenVideosAreAvailable && !AppPersistentData.General.IsAgeMinor;
            TheaterButton.SetActive(enableTheaterButton);
            if (enableTheaterButton)
                this.ActivateSpecialButton(SpecialButtonsIndex.Theater);
            else
                this.DeactivateSpecialButton(SpecialButtonsIndex.Theater);

            SupersonicAdsManager.Instance.OnNewVideosAvailable += ShowTheaterButton;
            SupersonicAdsManager.Instance.OnSmekCoinsCredited += GiveTheaterSmekCoins;
            SupersonicAdsManager.Instance.OnNoMoreVideosAvailable += HideTheaterButton;
            SupersonicAdsManager.Instance.OnVideoAdClosed += OnVideoAdClosed;
        }
    }

    /// <summary>
    /// Undoes the Start subscriptions when the ad manager still exists.
    /// </summary>
    public void OnDestroy()
    {
        if (SupersonicAdsManager.Instance != null)
        {
            SupersonicAdsManager.Instance.OnNewVideosAvailable -= ShowTheaterButton;
            SupersonicAdsManager.Instance.OnSmekCoinsCredited -= GiveTheaterSmekCoins;
            SupersonicAdsManager.Instance.OnNoMoreVideosAvailable -= HideTheaterButton;
            SupersonicAdsManager.Instance.OnVideoAdClosed -= OnVideoAdClosed;
        }
    }

    /// <summary>
    /// Prepares the map each time the view opens. Order matters: the completed-gate info must be
    /// loaded before elements are updated because it hides levels, element levels must be assigned
    /// before their progress is read, and progress must run before CreatePath because it sets
    /// _lastLevelAvailable. The progression chain only starts after the loading transition
    /// finishes.
    /// </summary>
    public override void Init(ViewManager viewManager)
    {
        base.Init(viewManager);

        //To remove last level info when progression gate is blocking but was just triggered
        //and to do this before checking for First Time Ever
        _dontShowLastLevelInfo = false;

        GameFlowManager.Instance.ForceCheckCountry();

        // Reads the completed gate before any visibility check so levels of the newly unlocked
        // world stay hidden until the gate animation runs.
        FillLastCompletedProgressionGateInfo();

        base.enabled = true;
        base.gameObject.SetActive(true);

        // Fires the map-shown trigger half a second later rather than immediately.
        StartCoroutine(LogTriggerEvent());

        // When the icon is about to move, or on the first visit, the current level's info is
        // hidden until the animation reveals it, unless a progression gate is blocking.
        if (MustMovePlayerIconToNextLevel() || HomePlayerProfile.Progression.FirstTimeEver)
        {
            if (!HomePlayerProfile.Progression.ProgressionGate)
            {
                _dontShowLastLevelInfo = true;
            }
        }

        // Temporary cap; EnableDisableUnreleasedLevels replaces it below.
        _maxLevelShown = WorldMap.Instance.MaxLevel;

        UpdateLevelMapElements();
        EnableDisableUnreleasedLevels(false);
        CreatePath();

        // Allows one interstitial attempt for this showing of the map.
        _canShowInterstitial = true;
        _unseenSpecialOffers = new List<string>();
        // Offers already shown by the last automatic popup are left out, so only newly available
        // offers count as unseen.
        for (int i = 0; i < SpecialOffersManager.Instance.AvailableOffers.Count; ++i)
        {
            string specialOfferId = SpecialOffersManager.Instance.AvailableOffers[i].Id;
            if (!GameFlowManager.Instance.LastAutomaticSpecialOffersShown.Contains(specialOfferId))
            {
                _unseenSpecialOffers.Add(specialOfferId);
            }
        }

        // Starting the chain after the loading transition keeps popups and animations from playing
        // under the loading screen.
        StartCoroutine(DelayStartProgressionAnimationAfterLoadingTransition());


        // Only the normal map is scrolled here; on the mini map Update pins the Offset anyway.
        if ((LevelMapElements != null) && (LevelMapElements.Count > 0) && (GameFlowManager.Instance._currentMapType == GameFlowManager.MapType.NormalMap))
        {
            AutoScroll();
        }

        // Logged on every Init, not only the first visit.
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("3_entering_map"));

        BundleManager.UpdateAllLoadedMaterial();

        // Subscribes for future downloads and also builds the icons at once if the picture is
        // already there, so icons appear in both cases.
        if (ServerCommandManager.Instance != null)
        {
            ServerCommandManager.Instance.OnPictureDownloaded += PictureDownloaded;

            if (ServerCommandManager.Instance.IsPictureDownloaded())
            {
                PictureDownloaded(true);
            }
        }
    }

    /// <summary>
    /// Keeps the map blocked while the loading animation ratio is non-zero, then unblocks and
    /// starts the first pass.
    /// </summary>
    private IEnumerator DelayStartProgressionAnimationAfterLoadingTransition()
    {
        this.BlockMapInteractions();
        while (Loading.Instance.LoadingAnimationRatio != 0)
        {
            yield return null;
        }

        this.UnblockMapInteractions();

        StartProgressionAnimation();
    }

    /// <summary>
    /// Takes the completed gate id from GameFlowManager and clears it there, so a gate is picked up
    /// only once even though both Init and StartProgressionAnimation call this.
    /// </summary>
    private void FillLastCompletedProgressionGateInfo()
    {
        if (!string.IsNullOrEmpty(GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession))
        {
            _lastCompletedProgressionGateId = GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession;
            // May stay null if no gate element has this id, which keeps the gate branch of
            // ContinueProgressionAnimation from running.
            _lastCompletedProgressionGateElement = GetGateMapElement(_lastCompletedProgressionGateId);
            GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession = string.Empty;
        }
    }

    /// <summary>
    /// Since &amp;&amp; binds tighter than ||, this is three alternatives: the gate prompt (A/B
    /// flag off, gate request pending, permission still to ask), the life-refill prompt (not asked
    /// yet here, no lives, permission still to ask), or the high-score prompt (request pending,
    /// permission still to ask, logged in to Facebook). ShowNotificationConfirmationPopup tests the
    /// same cases in the same order.
    /// </summary>
    private bool MustShowNotificationConfirmationPopup()
    {
        return !Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.OSControlledNotifications)
                && GameFlowManager.Instance.AskForProgressionGateNotificationPermission && AppPersistentData.Permissions.MustAskNotificationPermission(AppPersistentDataPages.PagePermissions.NotificationPermission.ProgressionGate)
            || !_hasAskedForLivesNotification && !HomePlayerProfile.Player.HasEnoughLives(1) && AppPersistentData.Permissions.MustAskNotificationPermission(AppPersistentDataPages.PagePermissions.NotificationPermission.LifeRefill)
            || GameFlowManager.Instance.AskForHighScorePushNotificationPermission && AppPersistentData.Permissions.MustAskNotificationPermission(AppPersistentDataPages.PagePermissions.NotificationPermission.HighScore)
                                                                              && ServerCommandManager.Instance.IsLoggedInFacebook();
    }

    /// <summary>
    /// Clears each request flag before showing its popup so a later pass will not pick the same
    /// branch again. The gate popup's close handler refreshes the gate notifications before
    /// continuing the chain; the other two continue it directly.
    /// </summary>
    private IEnumerator ShowNotificationConfirmationPopup()
    {
        // Waits one frame so the popup opens after the current pass of
        // ContinueProgressionAnimation has returned.
        yield return null;

        if (GameFlowManager.Instance.AskForProgressionGateNotificationPermission)
        {
            GameFlowManager.Instance.AskForProgressionGateNotificationPermission = false;

            if (AppPersistentData.Permissions.MustAskNotificationPermission(AppPersistentDataPages.PagePermissions.NotificationPermission.ProgressionGate))
            {
                NotificationConfirmationPopup popup = ViewManager.Instance.ShowView("NotificationConfirmationPopup", OnProgressionGateNotificationConfirmationPopupClosed) as NotificationConfirmationPopup;
                popup.NotificationPermission = AppPersistentDataPages.PagePermissions.NotificationPermission.ProgressionGate;
                popup.Description = SellariaLocalization.Instance.GetValue("GetNotified_Desc_ProgressionGate");
            }
        }
        else if (!_hasAskedForLivesNotification && !HomePlayerProfile.Player.HasEnoughLives(1)
                 && AppPersistentData.Permissions.MustAskNotificationPermission(AppPersistentDataPages.PagePermissions.NotificationPermission.LifeRefill))
        {
            // Set before the popup opens so the close callback's next pass does not ask again.
            _hasAskedForLivesNotification = true;
            NotificationConfirmationPopup popup = ViewManager.Instance.ShowView("NotificationConfirmationPopup", (view) => StartProgressionAnimation()) as NotificationConfirmationPopup;
            popup.NotificationPermission = AppPersistentDataPages.PagePermissions.NotificationPermission.LifeRefill;
            popup.Description = SellariaLocalization.Instance.GetValue("GetNotified_Desc_NewLives");
        }
        else if (GameFlowManager.Instance.AskForHighScorePushNotificationPermission)
        {
            GameFlowManager.Instance.AskForHighScorePushNotificationPermission = false;

            if (AppPersistentData.Permissions.MustAskNotificationPermission(AppPersistentDataPages.PagePermissions.NotificationPermission.HighScore)
                && ServerCommandManager.Instance.IsLoggedInFacebook())
            {
                NotificationConfirmationPopup popup = ViewManager.Instance.ShowView("NotificationConfirmationPopup", (view) => StartProgressionAnimation()) as NotificationConfirmationPopup;
                popup.NotificationPermission = AppPersistentDataPages.PagePermissions.NotificationPermission.HighScore;
                popup.Description = SellariaLocalization.Instance.GetValue("GetNotified_Desc_HighScoreBeaten");
            }
        }
    }

    /// <summary>
    /// Each of the popup coroutines below waits one frame and then opens a view whose close
    /// callback runs StartProgressionAnimation, which continues the chain.
    /// </summary>
    IEnumerator ShowGiveLivesPopup()
    {
        yield return null;

        ViewManager.Instance.ShowView("GiveLivesPopup", (view) => StartProgressionAnimation());
    }

    private IEnumerator ShowPlayerProfileConflictPopup()
    {
        yield return null;

        ViewManager.Instance.ShowView("PlayerProfileConflictPopup", (view) => StartProgressionAnimation());
    }

    IEnumerator ShowIncentiveFBConnect()
    {
        yield return null;

        ViewManager.Instance.ShowView("IncentiveFacebookConnectPopup", (view) => StartProgressionAnimation());
    }

    IEnumerator ShowIncentiveFBInvite()
    {
        yield return null;

        ViewManager.Instance.ShowView("IncentiveFacebookInviteFriendsPopup", (view) => StartProgressionAnimation());
    }

    IEnumerator ShowTheaterPopup()
    {

        yield return null;

        ViewManager.Instance.ShowView("TheaterPopup", (view) => StartProgressionAnimation());
    }

    /// <summary>
    /// The offers arrive already ordered with unseen ones first, as built in
    /// ContinueProgressionAnimation.
    /// </summary>
    IEnumerator ShowSpecialOfferPopup(List<SpecialOffersData.SpecialOffer> specialOffers)
    {
        yield return null;

        SpecialOfferMenu specialOfferPopup = ViewManager.Instance.ShowView("SpecialOfferMenu", (view) => StartProgressionAnimation()) as SpecialOfferMenu;
        specialOfferPopup.SetSpecialOffers(specialOffers);
    }


    /// <summary>
    /// Only enables the tutorial component; the chain does not continue from here, and
    /// StartProgressionAnimation turns the component off again.
    /// </summary>
    IEnumerator ShowRisingStarsTutorial()
    {
        yield return null;

        this.RisingStarsFTUEComponent.enabled = true;
    }
    
    /// <summary>
    /// Waits until the current view is the map, marks the last level as completed so the icon logic
    /// treats it as finished, and shows the coming-soon popup with both buttons continuing the
    /// chain.
    /// </summary>
    IEnumerator ShowEndGameMessage()
    {
        yield return null;

        // Waiting until the map is done loading.
        while (ViewManager.Instance.CurrentView == null || ViewManager.Instance.CurrentView.Name != "MapScreen")
        {
            yield return null;
        }

        GameFlowManager.Instance.LastLevelCompleted = WorldMap.Instance.MaxLevel;

        ViewManager.Instance.ShowGenericPopup(SellariaLocalization.Instance.GetValue("WorldMap_More_Level_Line1"),
                                                SellariaLocalization.Instance.GetValue("WorldMap_Coming_Soon_Line2"),
                                                StartProgressionAnimation, StartProgressionAnimation);
    }


    /// <summary>
    /// Show failed: if the ad never displayed, the chain continues now; if it did display, the
    /// close event will continue it instead.
    /// </summary>
    private void InterstitialFailedToLoad(SupersonicError error)
    {
        SupersonicEvents.onInterstitialShowFailedEvent -= InterstitialFailedToLoad;

        // NOTE: Prevents SDK issue causing both OnClose and OnShowFail event responses.
        if (!_interstitialIsDisplaying)
        {
            SupersonicEvents.onInterstitialCloseEvent -= InterstitialDismissed;
            IntersticialDone();
        }
    }

    /// <summary>
    /// Close after a successful show: drops every interstitial handler and continues the chain.
    /// </summary>
    private void InterstitialDismissed()
    {
        _interstitialIsDisplaying = false;

        SupersonicEvents.onInterstitialShowFailedEvent -= InterstitialFailedToLoad;
        SupersonicEvents.onInterstitialCloseEvent -= InterstitialDismissed;
        SupersonicEvents.onInterstitialShowSuccessEvent -= InterstitialDisplay;

        IntersticialDone();
    }

    /// <summary>
    /// Successful show: switches from the success handler to the close handler so
    /// InterstitialDismissed finishes the flow.
    /// </summary>
    private void InterstitialDisplay()
    {
        _interstitialIsDisplaying = true;

        SupersonicEvents.onInterstitialShowSuccessEvent -= InterstitialDisplay;
        SupersonicEvents.onInterstitialCloseEvent += InterstitialDismissed;
    }

    /// <summary>
    /// Common end of every interstitial path; unsubscribing all three handlers keeps them from
    /// firing during a later attempt.
    /// </summary>
    private void IntersticialDone()
    {
        SupersonicEvents.onInterstitialShowFailedEvent -= InterstitialFailedToLoad;
        SupersonicEvents.onInterstitialCloseEvent -= InterstitialDismissed;
        SupersonicEvents.onInterstitialShowSuccessEvent -= InterstitialDisplay;

        ContinueProgressionAnimation();
    }

  

    /// <summary>
    /// Entry point of each pass of the chain. It first loads any gate completed this session, then
    /// on the first pass after Init tries an interstitial. If the interstitial starts, the handlers
    /// call ContinueProgressionAnimation later; otherwise the pass continues at once.
    /// </summary>
    public void StartProgressionAnimation()
    {
        InAppMessageMustStartProgressionAnimation = false;
        // Turns off the tutorial started by ShowRisingStarsTutorial once the chain moves on.
        this.RisingStarsFTUEComponent.enabled = false;

        FillLastCompletedProgressionGateInfo();

        if (_canShowInterstitial)
        {
            _canShowInterstitial = false;
            _interstitialIsDisplaying = false;

            if (Supersonic.Agent != null && SupersonicIntersticials.IsReady)
            {
                // Removing the handlers before adding them keeps each from being registered twice.
                SupersonicEvents.onInterstitialShowFailedEvent -= InterstitialFailedToLoad;
                SupersonicEvents.onInterstitialCloseEvent -= InterstitialDismissed;
                SupersonicEvents.onInterstitialShowSuccessEvent -= InterstitialDisplay;

                SupersonicEvents.onInterstitialShowFailedEvent += InterstitialFailedToLoad;
                SupersonicEvents.onInterstitialShowSuccessEvent += InterstitialDisplay;

                // A true result means the ad is being shown and the interstitial handlers now own
                // the continuation.
                if (SupersonicIntersticials.ShowInterstitial(false))
                {
                    return;
                }

                // The show call failed at once, so the handlers are removed and the chain
                // continues below.
                SupersonicEvents.onInterstitialShowFailedEvent -= InterstitialFailedToLoad;
                SupersonicEvents.onInterstitialCloseEvent -= InterstitialDismissed;
                SupersonicEvents.onInterstitialShowSuccessEvent -= InterstitialDisplay;
            }
        }

        ContinueProgressionAnimation();
    }

    /// <summary>
    /// Runs only the first matching branch of a fixed priority list. Popup branches clear their
    /// flag or bump their counter first, and most popups call StartProgressionAnimation when
    /// closed, so each pass moves one step further down. When nothing matches, the last branch may
    /// show special offers or the theater popup on the first pass, then moves or places the player
    /// icon. The tail always runs, including after the goto jumps.
    /// </summary>
    private void ContinueProgressionAnimation()
    {
        bool blockingPopupShown = false;

        // The profile conflict popup is the only branch that marks blockingPopupShown, which skips
        // the login analytics at the end of this pass.
        if (HomePlayerProfile.Instance.CurrentProfileHasConflicts && !HomePlayerProfile.Instance.IsProfileOnlineSyncing && !GameFlowManager.Instance.PlayerProfileConflictWarningShownOnce)
        {
            blockingPopupShown = true;
            StartCoroutine(ShowPlayerProfileConflictPopup());
        }
        else if (HomePlayerProfile.Progression.FirstTimeEver)
        {
            StartCoroutine(ShowFirstTimeEverAnimation());
        }
        else if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.LifeGifting)
             && ServerCommandManager.Instance.IsLoggedInFacebook() && Facebook.Unity.FB.IsLoggedIn
             && !AppPersistentData.General.IsAgeMinor
             && GameFlowManager.Instance.ShowGiveLifePopup
             && HomePlayerProfile.LifeGifting.GiveLivesPopupShownThisWeekCounter < 2)
        {
            GameFlowManager.Instance.ShowGiveLifePopup = false;
            
            HomePlayerProfile.LifeGifting.IncrementGiveLivesPopupShownThisWeekCounter();

            StartCoroutine(ShowGiveLivesPopup());
        }
        else if (!AppPersistentData.General.IsAgeMinor
            && !ServerCommandManager.Instance.IsLoggedInFacebook() && !AppPersistentData.General.LoggedToFacebookOnce && GameFlowManager.Instance.ShowIncentiveFBConnect && HomePlayerProfile.Stats.IncentiveFBConnectWasShownCount < 4)
        {
            GameFlowManager.Instance.ShowIncentiveFBConnect = false;

            HomePlayerProfile.Stats.IncrementIncentiveFBConnectWasShownCount();

            StartCoroutine(ShowIncentiveFBConnect());
        }
        else if (!AppPersistentData.General.IsAgeMinor
            && ServerCommandManager.Instance.IsLoggedInFacebook() && Facebook.Unity.FB.IsLoggedIn && GameFlowManager.Instance.ShowIncentiveFBInvite)
        {
            GameFlowManager.Instance.ShowIncentiveFBInvite = false;

            // Records when the invite incentive was last shown, in UTC.
            HomePlayerProfile.Stats.FBIncentiveInviteFriendsLastShownDate = DateTime.UtcNow;

            StartCoroutine(ShowIncentiveFBInvite());
        }
        else if (MustShowNotificationConfirmationPopup())
        {
            StartCoroutine(ShowNotificationConfirmationPopup());
        }
        else if (GameFlowManager.Instance.ReachedEndGame)
        {
            GameFlowManager.Instance.ReachedEndGame = false;

            StartCoroutine(ShowEndGameMessage());
        }
        else if (GameFlowManager.Instance.ShowRisingStarsTutorial)
        {
            StartCoroutine(ShowRisingStarsTutorial());
            GameFlowManager.Instance.ShowRisingStarsTutorial = false;            
        }
        else if (GameFlowManager.Instance.LastLevelCompleted > 0 && RewardFeedBackManager.Instance.HasPendingFeedback && GameFlowManager.Instance.LastLevelCompletedType == 0) // normal Map
        {
            MapElement normalMapElement = GetMapElementFromLevelNumber(GameFlowManager.Instance.LastLevelCompleted);
            StartCoroutine(ShowUnlockGiftAnimation(normalMapElement));
        }
        else if (GameFlowManager.Instance.LastMiniLevelCompleted > 0 && RewardFeedBackManager.Instance.HasPendingFeedback && GameFlowManager.Instance.LastLevelCompletedType == 1)
        {
            MapElement mapElement = GetMiniMapElementFromLevelNumber(GameFlowManager.Instance.LastMiniLevelCompleted);
            StartCoroutine(ShowUnlockGiftAnimation(mapElement));
        }
        else if (GameFlowManager.Instance.ShowAppRatingPopup)
        {
            StartCoroutine(ShowRateMyApp());
        }
        else if (Database.Instance.ABTestingData.Promotion != null && !HomePlayerProfile.ExternalPromotions.PromotionWasShown(Database.Instance.ABTestingData.Promotion.Id)
                 && SwrveService.Instance.SDK.GetMessageForEvent(Analytics.InAppMessageTrigger.GetSwrveEventName(Analytics.InAppMessageTrigger.Triggers.ShowPromotion), null) != null)
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.InAppMessageTrigger(Analytics.InAppMessageTrigger.Triggers.ShowPromotion));
            HomePlayerProfile.ExternalPromotions.SetAsShown(Database.Instance.ABTestingData.Promotion.Id);
            // No coroutine is started here; the flag stays true until the next
            // StartProgressionAnimation clears it.
            InAppMessageMustStartProgressionAnimation = true;
        }
        else if (!string.IsNullOrEmpty(_lastCompletedProgressionGateId) && _lastCompletedProgressionGateElement != null)
        {
            // The gate animation only plays while both the id and the element are set;
            // ShowCompletedGateAnimation clears them.
            StartCoroutine(ShowCompletedGateAnimation(_lastCompletedProgressionGateElement));
        }
        else
        {
            // Automatic offers appear on the first pass when the cooldown since the last automatic
            // popup has passed or when any offer is new, and only after the in-app purchase data
            // is loaded.
            if (_isFirstPassInProgressionAnimation && (SpecialOffersManager.Instance.AvailableOffers.Count > 0))
            {
                if (DateTime.Now > GameFlowManager.Instance.LastAutomaticSpecialOfferPopupShown.AddSeconds(Database.Instance.SpecialOffersData.AutoAppearanceFrequency)
                    || _unseenSpecialOffers.Count > 0)
                {
                    if (SpecialOffersHelper.AreIAPSpecialOffersLoaded(SpecialOffersManager.Instance.AvailableOffers))
                    {
                        // Unseen offers are inserted at the front in their original order and seen
                        // ones appended. Example: available [A, B, C] with B and C unseen gives
                        // [B, C, A].
                        int numOfNotSeenOffers = 0;
                        List<SpecialOffersData.SpecialOffer> availableOffersOrderdByPriority = new List<SpecialOffersData.SpecialOffer>();
                        List<string> lastAutomaticSpecialOffersShown = new List<string>();
                        foreach (SpecialOffersData.SpecialOffer offer in SpecialOffersManager.Instance.AvailableOffers)
                        {
                            if (_unseenSpecialOffers.Contains(offer.Id))
                            {
                                availableOffersOrderdByPriority.Insert(numOfNotSeenOffers, offer);
                                lastAutomaticSpecialOffersShown.Insert(numOfNotSeenOffers, offer.Id);
                                ++numOfNotSeenOffers;
                            }
                            else
                            {
                                availableOffersOrderdByPriority.Add(offer);
                                lastAutomaticSpecialOffersShown.Add(offer.Id);
                            }
                        }

                        StartCoroutine(ShowSpecialOfferPopup(availableOffersOrderdByPriority));
                        GameFlowManager.Instance.LastAutomaticSpecialOfferPopupShown = DateTime.Now;
                        // The order shown becomes the new seen list, so the same offers count as
                        // seen on the next Init.
                        GameFlowManager.Instance.LastAutomaticSpecialOffersShown = lastAutomaticSpecialOffersShown;
                        // Skips the theater popup and icon placement for this pass; the offer
                        // popup continues the chain when it closes.
                        goto MustReturnFromFunction;
                    }
                }
            }

            if (_isFirstPassInProgressionAnimation)
            {
                // Automatic theater popup on the first pass only, when its cooldown has passed,
                // the player has spent no more than the non-paying threshold, and videos are
                // ready.
                if ((DateTime.Now > GameFlowManager.Instance.LastAutomaticVideoAdPopupShown.AddSeconds(Database.Instance.VideoAdData.MapScreenAutoAppearanceFrequency)) &&
                    (HomePlayerProfile.Stats.TotalMoneySpent <= Database.Instance.VideoAdData.NonPayingUserThresholdForAutoAppearance) &&
                    (SupersonicAdsManager.Instance.MapScreenVideosAreAvailable))
                {
                    StartCoroutine(ShowTheaterPopup());

                    GameFlowManager.Instance.LastAutomaticVideoAdPopupShown = DateTime.Now;
                    goto MustReturnFromFunction;
                }
            }

            // Animates the icon from the completed level to the next one, on the map the completed
            // level belongs to.
            if (MustMovePlayerIconToNextLevel())
            {
                if (GameFlowManager.Instance.LastLevelCompletedType == 0)
                {
                    MapElement mapElement = GetMapElementFromLevelNumber(GameFlowManager.Instance.LastLevelCompleted);
                    // May return a gate element or the same element; see GetNextMapElement.
                    MapElement next = GetNextMapElement(mapElement);                                
                    StartCoroutine(ShowProgressionToNextLevelAnimation(mapElement, next));
                }
                else
                {
                    MapElement miniMapElement = GetMiniMapElementFromLevelNumber(GameFlowManager.Instance.LastMiniLevelCompleted);
                    // If no mini element has that number, the lookup falls back to the first mini
                    // element, so the icon then stays on the completed one.
                    MapElement next = GetMiniMapElementFromLevelNumber(GameFlowManager.Instance.LastMiniLevelCompleted + 1);
                    // The cast holds because GetMiniMapElementFromLevelNumber only returns entries
                    // of LevelMiniMapElements.
                    if (((LevelMapElement)next).Level.LevelNumber != GameFlowManager.Instance.LastMiniLevelCompleted + 1)
                        next = miniMapElement;

                    StartCoroutine(ShowProgressionToNextLevelAnimation(miniMapElement, next));
                }
            }
            else if (GameFlowManager.Instance._currentMapType == GameFlowManager.MapType.NormalMap)
            {
                ProgressionGateMapElement gateElement = GetGateMapElement(HomePlayerProfile.Progression.ProgressionGateId);
                if (HomePlayerProfile.Progression.ProgressionGate && gateElement != null)
                {
                    ShowPlayerIcon(gateElement);
                }
                else
                {
                    ShowPlayerIcon(_lastLevelAvailable);
                }
            }
            else
            {
                // Mini map: places the icon on the last available mini level.
                this.IconUpdation(true);
            }
        }

    MustReturnFromFunction:

        if (!blockingPopupShown) // This is being shown in the parts handling non-blocking popups.
            GameFlowManager.Instance.SendLoginFlowAnalyticEvent();

        // Registers the device for push when high-score notifications are allowed or the OS
        // controls notifications. Models not starting with the six-character prefix register
        // through GCMPushNotification; models with it, except the one exact model string excluded,
        // register through ADMPushNotification.
        if (AppPersistentData.Permissions.IsNotificationAllowed(AppPersistentDataPages.PagePermissions.NotificationPermission.HighScore)
            || Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.OSControlledNotifications))
        {
            if (SystemInfo.deviceModel.Substring(0, 6) != "Amazon")
            {
                GCMPushNotification.Instance.StartCoroutine("RegisterAndroidPhoneId");
            }
            else if (SystemInfo.deviceModel.Substring(0, 6) == "Amazon"
                     && SystemInfo.deviceModel != "Amazon Kindle Fire") // <3rd Gen
            {
                ADMPushNotification.Instance.StartCoroutine("RegisterAmazonDeviceId");
            }
        }

        // Cleared at the end of every pass, including the jumps, so offers and the theater popup
        // are only auto-shown once per map instance.
        _isFirstPassInProgressionAnimation = false;
    }

    /// <summary>
    /// Unsubscribes itself so a reused popup view cannot trigger the chain twice.
    /// </summary>
    private void OnRateThisAppPopupClosed(View view)
    {
        view.OnClosed -= OnRateThisAppPopupClosed;

        StartProgressionAnimation();
    }

    /// <summary>
    /// Shows the view and routes the blur to the map camera channel.
    /// </summary>
    protected override void OnShow()
    {
        base.enabled = true;
        base.gameObject.SetActive(true);
        BlurController.SetBlurChannel(BlurController.Channel.MapCamera);
    }

    /// <summary>
    /// Builds friend avatars on the map from the server friend list. It waits until level elements
    /// exist, then for each friend with an avatar, an atlas entry and a saved "r" value it creates
    /// an icon whose mesh UVs point at the friend's slot in the avatar atlas. Icons are grouped by
    /// that level string, and each visible level gets at most three of them placed on its
    /// FriendIconLocation slots.
    /// </summary>
    private IEnumerator CoroutineShowFriendIcons(MirrorsPlayer.FriendsList friendsList)
    {
        if (friendsList == null)
            yield break;

        // A friend whose value names the level after the last one is grouped on the last level
        // instead, e.g. with MaxLevel 100 "Level 101" becomes "Level 100".
        string level = "Level " + (WorldMap.Instance.MaxLevel + 1);
        string currLevel = "Level " + WorldMap.Instance.MaxLevel;

        while ((LevelMapElements == null) || (LevelMapElements.Count == 0))
        {
            yield return null;
        }

        // Setting the texture on the shared material makes every icon instance sample the avatar
        // atlas.
        FriendIconPrefab.CachedRenderer.sharedMaterial.mainTexture = AvatarImageManager.Instance.Atlas;

        Dictionary<string, List<FriendIcon>> friendLocationHash = new Dictionary<string, List<FriendIcon>>();
        List<MirrorsPlayer.Friend> friendListResult = friendsList.Result;

        for (int i = 0; i < friendListResult.Count; ++i)
        {
            MirrorsPlayer.Friend friend = friendListResult[i];
            AvatarImageManager.PlayerEntry entry = AvatarImageManager.Instance.GetPlayerEntry(friend.Id);
            
            if (!String.IsNullOrEmpty(friend.AvatarImageUrl) && entry != null)
            {
                MirrorsPlayer.State friendState = friend.GetState();
                if (friendState != null)
                {
                    if (friendState.Data.ContainsKey("r"))
                    {
                        string levelBeaten = friendState.Data["r"].ToString();

                        if (levelBeaten == level)
                        {
                            levelBeaten = currLevel;
                        }

                        FriendIcon icon = Instantiate(FriendIconPrefab) as FriendIcon;
                        icon.name  = "FriendIcon_" + friend.Name;
                        icon.CachedMapParallax.Map = this;
                        // Icons share the player icon's parent so they scroll with the same
                        // parallax layer.
                        icon.CachedTransform.parent = this._cachedPlayerIconTransform.parent;

                        Vector2[] uvs = icon.CachedMeshFilter.mesh.uv;
                        Vector2[] outUvs = new Vector2[uvs.Length];

                        for (int j = 0; j < uvs.Length; ++j)
                        {
                            // Maps each UV from the whole texture into the atlas rectangle: uv *
                            // size + origin. Example: rectangle x 0.25, y 0.5, width and height
                            // 0.25 turn (1, 1) into (0.5, 0.75).
                            outUvs[j] = new Vector2(uvs[j].x * entry.AltasUVs.width + entry.AltasUVs.x, uvs[j].y * entry.AltasUVs.height + entry.AltasUVs.y);
                        }

                        icon.CachedMeshFilter.mesh.uv = outUvs;

                        List<FriendIcon> friendList = null;
                        if (friendLocationHash.TryGetValue(levelBeaten, out friendList) == false)
                        {
                            friendList = new List<FriendIcon>();
                            friendLocationHash[levelBeaten] = friendList;
                        }

                        friendList.Add(icon);

                        // On the mini map the icons are created hidden; FBFriendInMap shows them
                        // again when the player returns to the normal map.
                        if (GameFlowManager.Instance._currentMapType == GameFlowManager.MapType.MiniMap)
                        {
                            icon.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        foreach (KeyValuePair<string, List<FriendIcon>> pair in friendLocationHash)
        {
            string key = pair.Key;
            // Groups whose text does not parse to a level inside the element list are skipped.
            int levelInt = key.Replace("Level ", string.Empty).ToInt();

            if (levelInt < 1 || levelInt > LevelMapElements.Count)
            {
                continue;
            }

            LevelMapElement levelElement = LevelMapElements[levelInt - 1];

            if (!IsLevelMapElementShown(levelElement))
            {
                continue;
            }

            List<FriendIcon> friendIcons = pair.Value;
            // At most three icons per level because GetTransformForFriendIcon only has three
            // slots.
            int max = Mathf.Min(3, friendIcons.Count);

            for (int i = 0; i < max; ++i)
            {
                Transform tran = GetTransformForFriendIcon(levelElement, i);
                this.SetPosition(tran, friendIcons[i].CachedTransform, friendIcons[i].CachedMapParallax);
                // Only placed icons are tracked, so FBFriendInMap toggles just those.
                this.FriendList.Add(friendIcons[i]);
            }
        }
    }

    /// <summary>
    /// Shows or hides every placed friend icon, used when switching between the normal and mini
    /// maps.
    /// </summary>
    private void FBFriendInMap(bool isActivate)
    {
        foreach (FriendIcon friend in this.FriendList)
        {
            friend.gameObject.SetActive(isActivate);
        }
    }

    /// <summary>
    /// Returns one of the three slot transforms for indexes 0 to 2 and null for any other index.
    /// </summary>
    private Transform GetTransformForFriendIcon(LevelMapElement mapElement, int index)
    {
        if (index == 0)
            return mapElement.FriendIconLocation1.transform;

        if (index == 1)
            return mapElement.FriendIconLocation2.transform;

        if (index == 2)
            return mapElement.FriendIconLocation3.transform;

        return null;
    }

    /// <summary>
    /// Creates the selection particles once and afterwards stops, moves and replays the same
    /// instance, so only one level is highlighted at a time.
    /// </summary>
    public void SetSelectedLevelVFX(LevelMapElement mapElement)
    {

        if (_selectedLevelVFX == null)
        {
            _selectedLevelVFX = Instantiate(SelectedLevelVFXPrefab) as ParticleSystem;
        }
        else
        {
            _selectedLevelVFX.Stop();
        }
        // Parenting under the level icon with zero local position makes the effect follow the
        // icon's parallax.
        _selectedLevelVFX.transform.parent = mapElement.LevelIcon.transform;
        _selectedLevelVFX.transform.localPosition = Vector3.zero;

        _selectedLevelVFX.Play();
    }

    private IEnumerator LogTriggerEvent()
    {
        yield return new WaitForSeconds(0.5f);

        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.InAppMessageTrigger(Analytics.InAppMessageTrigger.Triggers.MapShown));
    }

    /// <summary>
    /// Draws a path segment between each pair of consecutive levels up to the last available one. A
    /// segment is centred between the two elements, rotated along the line between them, and given
    /// the average of their parallax original positions so it scrolls with them. When the gate
    /// right after the earlier level is the player's current gate and no next world is awaited, the
    /// segment ends at the gate element instead.
    /// </summary>
    private void CreatePath()
    {
        // With the last available level at 1 or below there is no pair to connect.
        if (_lastLevelAvailable.Level.LevelNumber <= 1)
        {
            return;
        }

        int lastLevelNumber = _lastLevelAvailable.Level.LevelNumber;

        LevelMapElement lastMapElement = LevelMapElements[0];
        LevelMapElement mapElement = null;
        for (int i = 1; i < lastLevelNumber; ++i)
        {
            mapElement = LevelMapElements[i];

            Transform t = mapElement.CachedTransform;
            MapParallax mapParallax = mapElement.CachedMapParallax;

            ProgressionGate gate = WorldMap.Instance.GetGateRightAfterLevel(lastMapElement.Level.LevelNumber);

            if (gate != null && HomePlayerProfile.Progression.ProgressionGateId == gate.Id && !HomePlayerProfile.Progression.WaitingNextWorld)
            {
                var gateMapElement = GetGateMapElement(gate.Id);
                if (gateMapElement != null)
                {
                    t = gateMapElement.gameObject.transform;

                    var gateMapParallax = gateMapElement.GetComponent<MapParallax>();
                    if (gateMapParallax != null)
                        mapParallax = gateMapParallax;
                }
            }

            MapPath path = Instantiate(this.MapPath) as MapPath;
            path.GameObject.SetActive(true);
            path.GameObject.name = "MapPath_" + i + "_" + (i + 1);
            path.Transform.parent = t.parent;

            path.Transform.position = (lastMapElement.CachedTransform.position + t.position) / 2.0f;

            Vector3 delta = lastMapElement.CachedTransform.position - t.position;
            // Angle of the line from the later element to the earlier one. Example: earlier at (0,
            // 0) and later at (100, 100) gives delta (-100, -100) and -135 degrees.
            float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
            path.Transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

            path.MapParallax.OriginalLocalPositionX = (lastMapElement.CachedMapParallax.OriginalLocalPositionX + mapParallax.OriginalLocalPositionX) / 2.0f;
            path.MapParallax.OriginalLocalPositionY = (lastMapElement.CachedMapParallax.OriginalLocalPositionY + mapParallax.OriginalLocalPositionY) / 2.0f;
            path.MapParallax.UpdateParallax();

            // The next segment starts from the level element even when this one ended at the gate.
            lastMapElement = LevelMapElements[i];
        }

    }

    /// <summary>
    /// Losing focus ends any drag and disables Update until focus returns; recovering focus ends
    /// the drag again so a held press does not resume it.
    /// </summary>
    protected override void OnLostFocus()
    {
        _breakCurrentMouseDown = true;
        base.enabled = false;
    }

    protected override void OnRecoverFocus()
    {
        _breakCurrentMouseDown = true;
        base.enabled = true;
    }

    /// <summary>
    /// Decides whether the icon must animate to the next level. The first visit always moves it;
    /// otherwise the last completed mini or normal level, chosen by LastLevelCompletedType, moves
    /// it only if the following level is not yet completed. Example: level 12 just completed and
    /// level 13 not completed returns true. Finishing the last world level with no gate pending
    /// returns false because there is no next level.
    /// </summary>
    private bool MustMovePlayerIconToNextLevel()
    {
        if (HomePlayerProfile.Progression.FirstTimeEver)
        {
            return true;
        }
        else if (GameFlowManager.Instance.LastMiniLevelCompleted > 0 && GameFlowManager.Instance.LastLevelCompletedType == 1)
        {
            return !HomePlayerProfile.Progression.GetMiniLevelIsCompleted(GameFlowManager.Instance.LastMiniLevelCompleted + 1, true);
        }

        else if (GameFlowManager.Instance.LastLevelCompleted > 0 && GameFlowManager.Instance.LastLevelCompletedType == 0)
        {
            if (GameFlowManager.Instance.LastLevelCompleted == WorldMap.Instance.MaxLevel && !HomePlayerProfile.Progression.ProgressionGate)
                return false;

            return !HomePlayerProfile.Progression.GetLevelIsCompleted(GameFlowManager.Instance.LastLevelCompleted + 1, true);
        }

        return false;
    }

    /// <summary>
    /// Yields every frame until the loading animation ratio reaches exactly zero.
    /// </summary>
    IEnumerator WaitForLoadingAnimationToFinish()
    {
        while (Loading.Instance.LoadingAnimationRatio != 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// The Blocker collider doubles as the lock flag: while enabled, Update ignores touches and
    /// OnBack does nothing.
    /// </summary>
    private bool AreMapInteractionsBlocked()
    {
        return this.Blocker.enabled;
    }

    public void BlockMapInteractions()
    {
        this.Blocker.enabled = true;
    }

    public void UnblockMapInteractions()
    {
        this.Blocker.enabled = false;
    }

    /// <summary>
    /// First visit: shows the car and its speech bubbles, reveals only level 1, shows its info,
    /// then enters level 1. FirstTimeEver is cleared right after loading so later passes and
    /// visibility checks no longer treat this as the first visit.
    /// </summary>
    IEnumerator ShowFirstTimeEverAnimation()
    {
        BlockMapInteractions();

        yield return StartCoroutine(WaitForLoadingAnimationToFinish());

        HomePlayerProfile.Progression.FirstTimeEver = false;

        _carCachedGameObject.SetActive(true);
        CarLevelBubbles.SetActive(true);

        ParticleSystem carBubbles = CarNPC.GetComponentInChildren<ParticleSystem>();

        // Waits until the car's particle system has played its full duration.
        while (carBubbles.time < carBubbles.duration)
        {
            yield return null;
        }

        _onlyShowFirstLevel = true;

        yield return StartCoroutine(ShowRevealEffect(GetMapElementFromLevelNumber(1)));

        _dontShowLastLevelInfo = false;
        UpdateMapElementProgress(_lastLevelAvailable);

        yield return new WaitForSeconds(0.75f);

        GameFlowManager.Instance.SelectedLevel = LevelMapElements[0].Level;
        GameFlowManager.Instance.EnterSelectedLevel();
    }
    
    /// <summary>
    /// Uses OnClosed instead of a view callback, so OnRateThisAppPopupClosed continues the chain
    /// and removes itself.
    /// </summary>
    IEnumerator ShowRateMyApp()
    {
        yield return null;

        var popup = ViewManager.Instance.ShowView("RateThisAppPopup");
        popup.OnClosed += OnRateThisAppPopupClosed;
        GameFlowManager.Instance.ShowAppRatingPopup = false;
    }

    /// <summary>
    /// Moves the icon in a straight line from start to end over 0.75 seconds, reveals the end
    /// element, shows its info, then clicks it. Each frame the icon's parallax original position is
    /// reset to its new local position so the parallax does not pull it back. Both completed-level
    /// counters are cleared afterwards so the move is not repeated on the next pass.
    /// </summary>
    IEnumerator ShowProgressionToNextLevelAnimation(MapElement start, MapElement end)
    {
        BlockMapInteractions();

        yield return StartCoroutine(WaitForLoadingAnimationToFinish());

        float elapsedTime = 0.0f;
        float animationTime = 0.75f;

        // Positions are taken at the parallax rest point so start and end agree whatever the
        // current scroll.
        Vector3 startPosition = GetPositionWithParallax(start.GetPlayerIconTransform(), true);
        Vector3 endPosition = GetPositionWithParallax(end.GetPlayerIconTransform(), true);

        _cachedPlayerIconTransform.position = startPosition;

        while (elapsedTime < animationTime)
        {
            yield return null;

            elapsedTime += Time.deltaTime;
            // Clamping makes the last frame land exactly on the end position.
            if (elapsedTime > animationTime)
                elapsedTime = animationTime;

            _cachedPlayerIconTransform.position = Vector3.Lerp(startPosition, endPosition, elapsedTime / animationTime);
                
            _cachedPlayerIconParallax.OriginalLocalPositionX = _cachedPlayerIconTransform.localPosition.x;
            _cachedPlayerIconParallax.OriginalLocalPositionY = _cachedPlayerIconTransform.localPosition.y;
            _cachedPlayerIconParallax.UpdateParallax();
        }

        yield return StartCoroutine(ShowRevealEffect(end));

        _dontShowLastLevelInfo = false;

        // Type 1 means the completed level was on the mini map, so the mini icon element is
        // refreshed instead.
        if (GameFlowManager.Instance.LastLevelCompletedType == 1)
        {
            UpdateMapElementProgress(_lastMiniLevelAvailable);
        }
        else
        {
            UpdateMapElementProgress(_lastLevelAvailable);
        }

        yield return new WaitForSeconds(0.75f);

        end.PerformClick();

        GameFlowManager.Instance.LastLevelCompleted = 0;
        GameFlowManager.Instance.LastMiniLevelCompleted = 0;

        UnblockMapInteractions();
    }


    /// <summary>
    /// Toggles between the two maps. Leaving the mini map shows the normal map objects, restores
    /// the normal shown count and level info, scrolls and places the icon, and shows friend icons.
    /// Entering the mini map is only possible when a mini level is active; it swaps the objects,
    /// highlights the last mini level, places the icon there, hides friend icons and logs the
    /// click.
    /// </summary>
    public void MiniButtonCLick()
    {
        if (GameFlowManager.Instance._currentMapType == GameFlowManager.MapType.MiniMap)
        {
            GameFlowManager.Instance.IsUserOnMiniMap = false;
            MiniMap.SetActive(false);
            MiniMapHeading.SetActive(false);
            NormalMap.SetActive(true);
            StarArea.SetActive(true);

            _maxLevelShown = LevelMapElements.Count;
            _dontShowLastLevelInfo = false;
                        
            // Without a last available level the scroll and icon steps are skipped, but the map
            // type still switches.
            if (_lastLevelAvailable != null)
            {
                UpdateMapElementProgress(_lastLevelAvailable);
                AutoScroll();

                IconUpdation(false);
                FBFriendInMap(true);
            }
            GameFlowManager.Instance._currentMapType = GameFlowManager.MapType.NormalMap;
        }

        else if (GameFlowManager.Instance.isMiniLevelActive)
        {
            MiniMap.SetActive(true);
            MiniMapHeading.SetActive(true);
            NormalMap.SetActive(false);
            StarArea.SetActive(false);

            _maxLevelShown = LevelMiniMapElements.Count;

            UpdateMapElementProgress(_lastMiniLevelAvailable);
            SetSelectedLevelVFX(_lastMiniLevelAvailable);

            this.IconUpdation(true);
            FBFriendInMap(false);
            
            GameFlowManager.Instance.IsUserOnMiniMap = true;

            GameFlowManager.Instance._currentMapType = GameFlowManager.MapType.MiniMap;

            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.MiniLevelIconClick(GameFlowManager.Instance.MiniWorldNumber));
        }
    }
    

    /// <summary>
    /// Plays the reveal particles just in front of the element, parented to it, and waits 1.1
    /// seconds; the particle object stays attached afterwards.
    /// </summary>
    IEnumerator ShowRevealEffect(MapElement element)
    {
        ParticleSystem revealParticle = Instantiate(RevealVFXPrefab) as ParticleSystem;
        revealParticle.transform.parent = element.transform;
        revealParticle.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
        revealParticle.Play();

        yield return new WaitForSeconds(1.1f);
    }

    /// <summary>
    /// Grows an element from zero to full scale over 0.5 seconds using unscaled time, so it also
    /// runs while the game is paused. Each step is capped at Time.maximumDeltaTime, so one long
    /// frame cannot finish the animation at once. Vector3.Lerp clamps the factor, so the last step
    /// ends at exactly one.
    /// </summary>
    private IEnumerator CoroutineScaleLevelMapElement(LevelMapElement mapElement)
    {
        float elapsedTime = 0;
        float mapElementScaleDuration = 0.5f;

        while (elapsedTime < mapElementScaleDuration)
        {
            elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
            mapElement.CachedTransform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, elapsedTime / mapElementScaleDuration);
            yield return null;
        }
    }

    /// <summary>
    /// Plays the unlock of a completed gate. If the gate was unlocked through
    /// LastGateUnlockedWithSlushious, the new-world popup is shown first with input allowed. The
    /// icon is placed on the gate world's last level, the gate plays its animation, the stored gate
    /// info is cleared, and up to ten following levels are shrunk to zero and queued. The coroutine
    /// waits until the queue is emptied elsewhere, then moves the icon to the first new level.
    /// </summary>
    IEnumerator ShowCompletedGateAnimation(ProgressionGateMapElement gateElement)
    {
        BlockMapInteractions();

        yield return StartCoroutine(WaitForLoadingAnimationToFinish());

        if (ProgressionGateManager.Instance.LastGateUnlockedWithSlushious)
        {
            yield return null;

            bool closed = false;
            this.UnblockMapInteractions();
            // Input is unblocked only while the popup is open, so the player can close it.
            ViewManager.Instance.ShowView("NewWorldUnlockedPopup", (view) => { closed = true; });

            while (!closed)
                yield return null;

            this.BlockMapInteractions();
        }

        int startLevelNumber = WorldMap.Instance.GetWorldLastLevel(gateElement.Gate.WorldNumber).LevelNumber;

        MapElement start = GetMapElementFromLevelNumber(startLevelNumber);

        ShowPlayerIcon(start);
        gateElement.ShowProgressionGateCompletedAnimation();

        int MinPoint = 9999;
        int maxFromBundle = BundleData.GetMaxLevelFromDownloadedBundle(out MinPoint);

        // Example: start level 20, 200 elements and bundle max 25 give min(200, 30) = 30 and then
        // min(25, 30) = 25, so levels 21 to 25 are queued.
        int maxLevelNumber = Mathf.Min(LevelMapElements.Count, startLevelNumber + 10);

        maxLevelNumber = Mathf.Min(maxFromBundle, maxLevelNumber);

        
        // Clearing these lifts the next-world hiding in IsLevelMapElementShown and stops the gate
        // branch from running again.
        _lastCompletedProgressionGateId = string.Empty;
        _lastCompletedProgressionGateElement = null;

        // Hides the current level's info while new levels still lie ahead in the bundle.
        _dontShowLastLevelInfo = (startLevelNumber < maxFromBundle);

        UpdateAllMapElementProgress();

        _toRevealAfterWorldUnlock = new Queue<LevelMapElement>();

        if (startLevelNumber <= maxFromBundle)
        {
            for (int i = startLevelNumber; i < maxLevelNumber; ++i)
            {
                // Index i holds level i + 1; queueing stops at the first level that is not shown.
                if (!IsLevelMapElementShown(LevelMapElements[i]))
                    break;

                _toRevealAfterWorldUnlock.Enqueue(LevelMapElements[i]);
                LevelMapElements[i].CachedTransform.localScale = Vector3.zero;
            }

            // Only RevealNextLevelForWorldUnlockAnimation and EndWorldUnlockAnimation dequeue, so
            // this waits on those public calls; an empty queue passes at once.
            while (_toRevealAfterWorldUnlock.Count > 0)
            {
                yield return null;
            }

            if (startLevelNumber < maxLevelNumber)
            {
                MapElement end = GetMapElementFromLevelNumber(startLevelNumber + 1);
                yield return StartCoroutine(ShowProgressionToNextLevelAnimation(start, end));
            }
        }

        this.UnblockMapInteractions();
    }

    /// <summary>
    /// Grows every remaining queued level at the same time, which also releases the wait in
    /// ShowCompletedGateAnimation.
    /// </summary>
    public void EndWorldUnlockAnimation()
    {
        if (_toRevealAfterWorldUnlock == null)
            return;

        while (_toRevealAfterWorldUnlock.Count > 0)
        {
            StartCoroutine(CoroutineScaleLevelMapElement(_toRevealAfterWorldUnlock.Dequeue()));
        }

        _toRevealAfterWorldUnlock.Clear();
    }

    /// <summary>
    /// Grows only the next queued level; does nothing when the queue is missing or empty.
    /// </summary>
    public void RevealNextLevelForWorldUnlockAnimation()
    {
        if (_toRevealAfterWorldUnlock == null ||
            _toRevealAfterWorldUnlock.Count == 0)
            return;

        LevelMapElement nextElement = _toRevealAfterWorldUnlock.Dequeue();
        StartCoroutine(CoroutineScaleLevelMapElement(nextElement));
    }

    /// <summary>
    /// Puts the icon on the completed level, asks the reward manager for its next feedback,
    /// refreshes that element, and restarts the chain once the reward popup is no longer the
    /// current view.
    /// </summary>
    IEnumerator ShowUnlockGiftAnimation(MapElement start)
    {
        BlockMapInteractions();

        yield return StartCoroutine(WaitForLoadingAnimationToFinish());

        ShowPlayerIcon(start);

        UnblockMapInteractions();

        RewardFeedBackManager.Instance.ShowNextRewardFeedback();

        // The cast fails for gate elements, in which case no progress refresh is done.
        LevelMapElement levelMapElement = start as LevelMapElement;

        if (levelMapElement != null)
        {
            UpdateMapElementProgress(levelMapElement);
        }

        while (IsUnlockPopupBeingShown())
        {
            yield return null;
        }
        StartProgressionAnimation();
    }

    private bool IsUnlockPopupBeingShown()
    {
        return ViewManager.Instance.CurrentView != null && ViewManager.Instance.CurrentView.Name == "RewardItemPopup";
    }

    /// <summary>
    /// Level numbers start at 1, so level n is at index n - 1.
    /// </summary>
    private MapElement GetMapElementFromLevelNumber(int levelNumber)
    {
        return LevelMapElements[levelNumber - 1];
    }


    /// <summary>
    /// Linear search by level number; when nothing matches it returns the first mini element, which
    /// callers must check for.
    /// </summary>
    private MapElement GetMiniMapElementFromLevelNumber(int levelNumber)
    {
        for (int i = 0; i < LevelMiniMapElements.Count; i++)
        {
            if (LevelMiniMapElements[i].Level.LevelNumber == levelNumber)
            {
                return LevelMiniMapElements[i];
            }
        }

        return LevelMiniMapElements[0];
    }



    /// <summary>
    /// Picks where the icon goes after a level. If the gate right after it is the player's current
    /// gate, that gate element is returned. Otherwise the next level is returned while the current
    /// one is below both _maxLevelShown and the bundle max. In every other case, including
    /// non-level elements, the same element is returned. Example: level 30 with its following gate
    /// current returns the gate.
    /// </summary>
    private MapElement GetNextMapElement(MapElement mapElement)
    {
        LevelMapElement levelMapElement = mapElement as LevelMapElement;
        if (levelMapElement != null)
        {
            int numOfLevelsInReleasedBundle = 0;
            int maxLevelFromBundle = BundleData.GetMaxLevelFromDownloadedBundle(out numOfLevelsInReleasedBundle);

            int currLevelNumber = levelMapElement.Level.LevelNumber;

            ProgressionGate gate = WorldMap.Instance.GetGateRightAfterLevel(currLevelNumber);

            if (gate != null && HomePlayerProfile.Progression.ProgressionGateId == gate.Id)
            {
                return GetGateMapElement(HomePlayerProfile.Progression.ProgressionGateId);
            }
            if (currLevelNumber < this._maxLevelShown && currLevelNumber < maxLevelFromBundle)
            {
                return GetMapElementFromLevelNumber(currLevelNumber + 1);
            }
        }

        return mapElement;
    }

    /// <summary>
    /// Inactive elements are skipped so the icon never lands on a hidden level.
    /// </summary>
    private void ShowPlayerIcon(MapElement element)
    {
        if (element.gameObject.activeInHierarchy)
        {
            SetPosition(element.GetPlayerIconTransform(), _cachedPlayerIconTransform, _cachedPlayerIconParallax);
        }
    }

    /// <summary>
    /// Moves a transform onto the rest position of a target and stores the new local position as
    /// its parallax original, so UpdateParallax keeps it there instead of shifting it back.
    /// </summary>
    private void SetPosition(Transform positionToMoveToTransform, Transform transformToMove, MapParallax mapParallaxToMove)
    {
        Vector3 finalPosition = GetPositionWithParallax(positionToMoveToTransform);

        transformToMove.position = new Vector3(finalPosition.x, finalPosition.y, finalPosition.z);
        mapParallaxToMove.OriginalLocalPositionX = transformToMove.localPosition.x;
        mapParallaxToMove.OriginalLocalPositionY = transformToMove.localPosition.y;
        mapParallaxToMove.UpdateParallax();

    }

    /// <summary>
    /// Gives the position a transform has with its parallax offset removed: X and Z are the current
    /// world values, but Y is built from the parallax original Y. With parallaxInParent true the
    /// parallax sits on the parent, so Y is grandparent Y plus the parent's original local Y plus
    /// the transform's local Y. Example: grandparent -500, original 1200 and local 40 give 740.
    /// </summary>
    private Vector3 GetPositionWithParallax(Transform transform, bool parallaxInParent = true)
    {
        MapParallax mapParallax = parallaxInParent ? transform.parent.GetComponent<MapParallax>() : transform.GetComponent<MapParallax>();
        mapParallax.UpdateParallax();

        return new Vector3(transform.position.x, parallaxInParent ? (transform.parent.parent.position.y + mapParallax.OriginalLocalPositionY + transform.localPosition.y)
                                        : (transform.parent.position.y + mapParallax.OriginalLocalPositionY), transform.position.z);
    }

    /// <summary>
    /// Drives scrolling and parallax each frame. A press records the finger and Offset Y; while
    /// held, the map follows the finger with a rubber band past the bounds and the velocity is
    /// tracked. After release the velocity decays and any overshoot springs back. The X offset
    /// follows the accelerometer when enabled, and on the mini map the Offset is pinned to
    /// MiniMapPos whatever was computed.
    /// </summary>
    public void Update()
    {
        Vector3 offsetLocalPosition = Offset.localPosition;

        if (Input.GetMouseButtonDown(0) && !AreMapInteractionsBlocked())
        {
            // Converts the mouse through the UI camera and into the Offset's frame so the drag is
            // measured in the same units as the Offset's local Y.
            _touchPosY = Offset.TransformPoint(_unityCamera.ScreenToWorldPoint(Input.mousePosition) - Offset.position).y;
            _currentPosY = _touchPosY;
            _targetOriginalPosY = Offset.localPosition.y;

            _resetSpeedY = true;
            _breakCurrentMouseDown = false;
        }

        if (Input.GetMouseButton(0) && !AreMapInteractionsBlocked() && !_breakCurrentMouseDown)
        {
            float lastPosY = _currentPosY;

            _currentPosY = Offset.TransformPoint(_unityCamera.ScreenToWorldPoint(Input.mousePosition) - Offset.position).y;
            offsetLocalPosition.y = _targetOriginalPosY + (_currentPosY - _touchPosY);

            // An overshoot d past a bound becomes Extent * (1 - 1 / (d / Extent + 1)), which is
            // always less than Extent. Example: Extent 70 with d 70 gives 35 and d 210 gives 52.5.
            if (offsetLocalPosition.y < TargetMinY)
                offsetLocalPosition.y = TargetMinY - Extent * (1.0f - 1.0f / (((TargetMinY - offsetLocalPosition.y) / Extent) + 1.0f));

            if (offsetLocalPosition.y > TargetMaxY)
                offsetLocalPosition.y = TargetMaxY + Extent * (1.0f - 1.0f / (((offsetLocalPosition.y - TargetMaxY) / Extent) + 1.0f));

            float deltaY = _currentPosY - lastPosY;
            // Dividing by at least 1/60 of a second keeps very short frames from producing huge
            // speeds.
            float speedY = deltaY / Mathf.Max(Time.deltaTime, 0.01666667f);

            if (_resetSpeedY)
            {
                _speedY = speedY;
                _resetSpeedY = false;
            }
            else
            {
                // Exponential smoothing that keeps 80 percent of the old speed, so a single jerky
                // frame barely changes the fling.
                _speedY = _speedY * 0.8f + speedY * 0.2f;
            }
        }
        else
        {
            if (_speedY != 0.0f)
            {
                // Linear friction of 400 units per second squared; speeds smaller than one step
                // stop at once instead of reversing.
                float speedDecression = 400.0f * Time.deltaTime;

                if (Mathf.Abs(_speedY) <= speedDecression)
                {
                    _speedY = 0.0f;
                }
                else
                {
                    _speedY -= Mathf.Sign(_speedY) * speedDecression;
                }

                float deltaY = _speedY * Time.deltaTime;

                offsetLocalPosition.y = offsetLocalPosition.y + deltaY;
            }

            // Fraction of the overshoot kept this frame, independent of frame rate: 0.0001 per
            // second, so about 0.858 at 60 frames per second.
            float remainingProportion = Mathf.Pow(0.0001f, Time.deltaTime);

            if (offsetLocalPosition.y < TargetMinY)
            {
                offsetLocalPosition.y = TargetMinY - remainingProportion * (TargetMinY - offsetLocalPosition.y);

                // Velocity that points further past a bound is dropped so the spring is not
                // fought.
                if (_speedY < 0.0f)
                {
                    _speedY = 0.0f;
                }
            }

            if (offsetLocalPosition.y > TargetMaxY)
            {
                offsetLocalPosition.y = TargetMaxY + remainingProportion * (offsetLocalPosition.y - TargetMaxY);

                if (_speedY > 0.0f)
                {
                    _speedY = 0.0f;
                }
            }
        }
        
        if (UseAccelerometerParallax)
        {
            // Tilt sets a target X; ignoring changes of one unit or less keeps sensor noise from
            // restarting the ease, which closes about 5 * deltaTime of the gap each frame.
            float destinationParallaxX = Input.acceleration.x * AccelerationSensitivy;

            if (Mathf.Abs(destinationParallaxX - _destinationParallaxX) > 1.0f)
            {
                _destinationParallaxX = destinationParallaxX;
            }

            offsetLocalPosition.x = Mathf.Lerp(Offset.localPosition.x, _destinationParallaxX, Time.deltaTime * 5);
        }
        else
        {
            offsetLocalPosition.x = 0;
        }

        offsetLocalPosition.z = 0;


        if (GameFlowManager.Instance._currentMapType != GameFlowManager.MapType.NormalMap)
        {
            Offset.localPosition = MiniMapPos;
        }
        else if (Offset.localPosition != offsetLocalPosition)
        {
            Offset.localPosition = offsetLocalPosition;
        }
        
    }

    /// <summary>
    /// Assigns a level to every normal element from WorldMap by number; where WorldMap has no
    /// level, the element reuses the previous element's level so unreleased slots repeat the last
    /// downloaded one. When a mini world exists, it also activates and fills up to the available
    /// mini levels, capped at the mini element count, and registers the last mini level number with
    /// the rewardables data.
    /// </summary>
    private void UpdateLevelMapElements()
    {
        Level level;
        Level previousLevel = null;
        int i;
        LevelMapElement element;

        for (i = 0; i < LevelMapElements.Count; ++i)
        {
            level = WorldMap.Instance.GetLevelByNumber(i + 1);
            
            element = LevelMapElements[i];
            element.Level = (level == null) ? previousLevel : level; //Fill empty spaces with the latest level downloaded
            element.SetAnimationCurves(CurrentLevelXCurve, CurrentLevelYCurve);

            previousLevel = element.Level;
        }


        // A zero or negative mini world number leaves the mini elements untouched.
        _miniWorldNumber = GameFlowManager.Instance.MiniWorldNumber;
        
        WorldMap.Instance.MiniLevelSelector();
        
        int miniMapCount = 0;

        if (_miniWorldNumber > 0)
        {
            WorldMap.Instance.MiniLevelSelector();

            _minilevelLimit = WorldMap.Instance.MiniMapCount();


            if (_minilevelLimit > LevelMiniMapElements.Count)
            {
                _minilevelLimit = LevelMiniMapElements.Count;
            }
            
            for (i = 0; i < _minilevelLimit; ++i)
            {
                level = WorldMap.Instance.GetMiniLevelByNumber(i + 1);
                element = LevelMiniMapElements[i];
                element.gameObject.SetActive(true);
                // previousLevel carries over from the normal loop, so a missing first mini level
                // would reuse the last normal level.
                element.Level = (level == null) ? previousLevel : level; //Fill empty spaces with the latest level downloaded
                element.SetAnimationCurves(CurrentLevelXCurve, CurrentLevelYCurve);
       
                // Ends as the level number of the last filled mini element and stays 0 when none
                // are filled.
                miniMapCount = element.Level.LevelNumber;
            }

            Database.Instance.RewardablesData.AddMiniMapGiftsLevel(miniMapCount);
        }
    }

    /// <summary>
    /// Decides whether a normal level element is visible, checking in order: debug unlock shows
    /// all, the first visit hides all, a level whose world gate was not yet triggered or is the
    /// current gate is hidden, levels past the downloaded bundle are hidden, levels from the world
    /// after a just-completed gate are hidden until its animation, the first-visit animation shows
    /// level 1 only, and finally the level must not exceed _maxLevelShown.
    /// </summary>
    private bool IsLevelMapElementShown(LevelMapElement mapElement)
    {
        if (HomePlayerProfile.Progression.DebugAllLevelsUnlocked)
            return true;

        if (HomePlayerProfile.Progression.FirstTimeEver)
            return false;

        WorldMap.World world = WorldMap.Instance.GetWorld(mapElement.Level.WorldNumber - 1);
        if (world != null)
        {
            if (world.Gate != null)
            {
                //HomePlayerProfile.Progression.ProgressionGateWasAlreadyTriggered(element.Gate.Id) will appear true
                //only after ContinueProgressionAnimation (when progression gate was not the reason of endgame).
                if (!HomePlayerProfile.Progression.ProgressionGateWasAlreadyTriggered(world.Gate.Id) || HomePlayerProfile.Progression.ProgressionGateId == world.Gate.Id)
                    return false;
            }
        }
        int levelNumberFromLevelMapElement = mapElement.Level.LevelNumber;

        int numOfLevelsInReleasedBundle = 0;
        int maxLevelFromBundle = BundleData.GetMaxLevelFromDownloadedBundle(out numOfLevelsInReleasedBundle);

        if (levelNumberFromLevelMapElement > maxLevelFromBundle)
        {
            return false;
        }

        //HomePlayerProfile.Progression.ProgressionGateWasAlreadyTriggered(gate.Id) will appear true
        //only after ContinueProgressionAnimation (when progression gate was not the reason of endgame).
        //to don't show levels on the world that has not been unlocked by the progression gate
        //after entering the map screen after a new world is unlocked and before the animation starts.
        if (_lastCompletedProgressionGateElement != null
            && _lastCompletedProgressionGateElement.Gate != null)
        {
            Level firstLevelOnNextGateWorld = WorldMap.Instance.GetWorldFirstLevel(_lastCompletedProgressionGateElement.Gate.WorldNumber + 1);
            if (firstLevelOnNextGateWorld != null && levelNumberFromLevelMapElement >= firstLevelOnNextGateWorld.LevelNumber)
            {
                return false;
            }
        }

        if (_onlyShowFirstLevel && levelNumberFromLevelMapElement > 1)
            return false;

        return levelNumberFromLevelMapElement <= _maxLevelShown;
    }

    /// <summary>
    /// Scrolls so the last played normal-map level, or else the last available level, sits near the
    /// top. The selection effect marks the last played level unless the icon is about to move;
    /// otherwise it is stopped. The Offset Y is min(0, -(y - 100)): an element at 2500 gives -2400
    /// and one at 50 gives 0. TargetMinY is not applied here, so Update's spring pulls the map back
    /// if the result lies below it.
    /// </summary>
    private void AutoScroll()
    {
        float positionY = 0.0f;

        LevelMapElement mapElement = null;


        if (GameFlowManager.Instance.LastLevelPlayed != null && GameFlowManager.Instance.LastLevelPlayed is Level)
        {
            Level level = GameFlowManager.Instance.LastLevelPlayed as Level;

            for (int i = 0; i < LevelMapElements.Count; ++i)
            {

                // Mini levels can share numbers with normal levels, so they are excluded
                // explicitly.
                if (LevelMapElements[i].Level.LevelNumber == level.LevelNumber && !level.isMiniMapLevel)
                {
                    mapElement = LevelMapElements[i];
                    break;
                }
            }
        }

        // Unity's implicit bool check on the component, false when no element was found.
        if (mapElement)
        {
            positionY = mapElement.CachedMapParallax.OriginalLocalPositionY;
            // Particules don't show up at loading because this function is only called at the Map start.
            if (!MustMovePlayerIconToNextLevel())
                SetSelectedLevelVFX(mapElement);
        }
        else
        {
            positionY = _lastLevelAvailable.CachedMapParallax.OriginalLocalPositionY;
            if (_selectedLevelVFX != null)
                _selectedLevelVFX.Stop();
        }

        Offset.localPosition = new Vector3(Offset.localPosition.x, Mathf.Min(0.0f, -(positionY - 100.0f)), Offset.localPosition.z);
    }

    /// <summary>
    /// Runs EnableDisableUnreleasedLevels, which already updates each element under the capped
    /// count, then updates them again with _maxLevelShown set back to the active map's element
    /// count.
    /// </summary>
    public void UpdateAllMapElementProgress()
    {
        EnableDisableUnreleasedLevels(false);
        
        foreach (LevelMapElement mapElement in LevelMapElements)
        {
            UpdateMapElementProgress(mapElement);

        }
    }

    /// <summary>
    /// On the mini map only the icon is moved, if a mini level is available; on the normal map the
    /// view also scrolls to the current level first.
    /// </summary>
    public void IconUpdation(bool isMiniLevel)
    {
        if (isMiniLevel)
        {
            if (_lastMiniLevelAvailable != null)
            {
                this.ShowPlayerIcon(_lastMiniLevelAvailable);
            }
        }
        else
        {
            this.AutoScroll();
            this.ShowPlayerIcon(_lastLevelAvailable);
        }
    }

    /// <summary>
    /// Only mini elements activated by UpdateLevelMapElements are refreshed.
    /// </summary>
    public void UpdateAllMiniMapelementProgress()
    {
        _maxLevelShown = LevelMiniMapElements.Count;
        foreach (LevelMapElement mapElement in LevelMiniMapElements)
        {
           
            if (mapElement.gameObject.activeInHierarchy)
            {
                UpdateMapElementProgress(mapElement);
            }
        }
    }

    /// <summary>
    /// Refreshes one element and records where the player icon belongs. The icon goes on a level
    /// whose requirements are met ignoring the gate and that is not completed, or on the level
    /// equal to _maxLevelShown once it is completed. The qualifying element becomes
    /// _lastLevelAvailable or _lastMiniLevelAvailable; callers loop in list order, so the last
    /// qualifying one wins. Normal levels are then shown or hidden and their following gate is
    /// shown or hidden.
    /// </summary>
    public void UpdateMapElementProgress(LevelMapElement mapElement)
    {
     
        bool levelAlreadyPlayed       = HomePlayerProfile.Progression.GetLevelAlreadyPlayed(mapElement.Level.isMiniMapLevel, mapElement.Level.LevelNumber);
        bool areRequirementsMet       = mapElement.Level.AreRequirementsMet();
        bool areRequirementsMetAlt    = mapElement.Level.AreRequirementsMetIgnoreProgressionGate(true);


        // Mini levels have no star rating, so they always pass 0.
        int  starRating               = mapElement.Level.isMiniMapLevel ? 0 : HomePlayerProfile.Progression.GetLevelStarRating(mapElement.Level.LevelNumber);
        bool levelIsCompleted         = mapElement.Level.isMiniMapLevel ? HomePlayerProfile.Progression.GetMiniLevelIsCompleted(mapElement.Level.LevelNumber, true) : HomePlayerProfile.Progression.GetLevelIsCompleted(mapElement.Level.LevelNumber, true);

        // Same lookup as levelIsCompleted but with false as the second argument; the result is
        // passed to the element as gift availability.
        bool levelIsGiftAvaliable     = mapElement.Level.isMiniMapLevel ? HomePlayerProfile.Progression.GetMiniLevelIsCompleted(mapElement.Level.LevelNumber, false) : HomePlayerProfile.Progression.GetLevelIsCompleted(mapElement.Level.LevelNumber, false);



        bool showPlayerIcon           = areRequirementsMetAlt && !levelIsCompleted;
        int levelNumber = mapElement.Level.LevelNumber;

        if (!showPlayerIcon && levelNumber == _maxLevelShown)
        {
            if (levelIsCompleted)
            {
                showPlayerIcon = true;
            }
        }

        if (showPlayerIcon == true)
        {

            if (mapElement.Level.isMiniMapLevel)
            {
                _lastMiniLevelAvailable = mapElement;

            }
            else
            {
                _lastLevelAvailable = mapElement;
            }


            // The element is still recorded as current, but it is drawn without requirements or
            // icon until the running animation reveals it.
            if (_dontShowLastLevelInfo)
            {
                areRequirementsMet = false;
                showPlayerIcon = false;
            }
        }

        mapElement.UpdateProgress(areRequirementsMet, levelIsGiftAvaliable, levelAlreadyPlayed, starRating, showPlayerIcon);
        
        if (!mapElement.Level.isMiniMapLevel)
        {

            if (!IsLevelMapElementShown(mapElement))
            {
                mapElement.CachedGameObject.SetActive(false);
            }
            else
            {
                mapElement.CachedGameObject.SetActive(true);

                ProgressionGate gate = WorldMap.Instance.GetGateRightAfterLevel(mapElement.Level.LevelNumber);
                // A gate is only handled for levels within the shown count.
                if (gate != null && mapElement.Level.LevelNumber <= _maxLevelShown)
                {
                    ProgressionGateMapElement gateMapElement = GetGateMapElement(gate.Id);
                    // The gate shows while its level is not completed, holds the icon, or leads to
                    // the player's current gate, unless the next world is awaited.
                    if (!levelIsCompleted || showPlayerIcon || HomePlayerProfile.Progression.ProgressionGateId == gate.Id)
                    {
                        if (!HomePlayerProfile.Progression.WaitingNextWorld)
                        {
                            gateMapElement.ShowGateOnMap();
                        }
                        else
                        {
                            // Inside this branch WaitingNextWorld is true, so false is always
                            // passed here.
                            gateMapElement.HideGateOnMap(!HomePlayerProfile.Progression.WaitingNextWorld);
                        }
                    }
                    else
                    {
                        gateMapElement.HideGateOnMap(!HomePlayerProfile.Progression.WaitingNextWorld);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Linear search of Gates by id with exact string match; null when no element has it.
    /// </summary>
    public ProgressionGateMapElement GetGateMapElement(string id)
    {
        foreach (ProgressionGateMapElement element in Gates)
        {
            if (element.Gate.Id == id)
            {
                return element;
            }
        }

        return null;
    }

    /// <summary>
    /// Refreshes the gate unlock and next-challenge notifications after the permission prompt, then
    /// continues the chain.
    /// </summary>
    private void OnProgressionGateNotificationConfirmationPopupClosed(View view)
    {
        HomeLocalNotificationManager.Instance.UpdateProgressionGateAutoUnlockNotification();
        HomeLocalNotificationManager.Instance.UpdateProgressionGateNextChallengeNotification();

        StartProgressionAnimation();
    }

    /// <summary>
    /// Back is ignored while map interactions are blocked, so animations cannot be interrupted.
    /// </summary>
    public override void OnBack()
    {
        if (Blocker != null && this.Blocker.enabled)
            return;

        GameFlowManager.Instance.ResetToMainMenu();
    }

    // Theater button

    private void ShowTheaterButton()
    {
        // Rechecks video availability and age, since the event only signals that new videos
        // arrived.
        if (SupersonicAdsManager.Instance.MapScreenVideosAreAvailable && !AppPersistentData.General.IsAgeMinor)
        {
            TheaterButton.SetActive(true);
            ActivateSpecialButton(SpecialButtonsIndex.Theater);
        }
    }

    private void HideTheaterButton()
    {
        TheaterButton.SetActive(false);
        DeactivateSpecialButton(SpecialButtonsIndex.Theater);
    }

    /// <summary>
    /// Credits rewardedCredits to the virtual currency and opens the reward popup. The text and
    /// sprite come from the reward type currently set in VideoAdData; a type not listed leaves both
    /// empty. Nothing happens for zero or negative credits.
    /// </summary>
    private void GiveTheaterSmekCoins(int rewardedCredits)
    {
        if (rewardedCredits > 0)
        {
            HomePlayerProfile.Player.AddVirtualCurrency(rewardedCredits, false);

            RewardItemPopup rewardItemPopup = ViewManager.Instance.ShowView("RewardItemPopup") as RewardItemPopup;
            string titleText = SellariaLocalization.Instance.GetValue("UnlockSystem_TitleGeneric");
            string nameText = string.Empty;
            string descriptionText = string.Empty;
            string spriteName = string.Empty;
            string livesText = string.Format(SellariaLocalization.Instance.GetValue("TheaterPopup_Message_Life"), rewardedCredits);
            string powerupText = string.Format(SellariaLocalization.Instance.GetValue("TheaterPopup_Message_Powerup"), rewardedCredits);
            // The coin case shows the plain number, the life case the lives text, and each
            // power-up case the power-up text with its own sprite.
            switch (Database.Instance.VideoAdData.CurrentMapScreenReward.RewardItem)
            {
                case VideoAdData.RewardType.Coin:
                    {
                        nameText = rewardedCredits.ToString();
                        spriteName = "CoinsGift";
                        break;
                    }
                case VideoAdData.RewardType.Life:
                    {
                        nameText = string.Format(SellariaLocalization.Instance.GetValue("UnlockSystem_CoinsName"), livesText);
                        spriteName = "LivesBig";
                        break;
                    }
                case VideoAdData.RewardType.RainbowfyPowerUp:
                    {
                        nameText = string.Format(SellariaLocalization.Instance.GetValue("UnlockSystem_CoinsName"), powerupText);
                        spriteName = "RainbowfyBig";
                        break;
                    }
                case VideoAdData.RewardType.CrossClearPowerUp:
                    {
                        nameText = string.Format(SellariaLocalization.Instance.GetValue("UnlockSystem_CoinsName"), powerupText);
                        spriteName = "CrossClearBig";
                        break;
                    }
                case VideoAdData.RewardType.MagneticPowerUp:
                    {
                        nameText = string.Format(SellariaLocalization.Instance.GetValue("UnlockSystem_CoinsName"), powerupText);
                        spriteName = "MagneticBig";
                        break;
                    }
                case VideoAdData.RewardType.AllPowerUps:
                    {
                        nameText = string.Format(SellariaLocalization.Instance.GetValue("UnlockSystem_CoinsName"), powerupText);
                        spriteName = "PowerupsAllBig";
                        break;
                    }
            }

            // Every video reward shows through the popup's video-reward layout.
            rewardItemPopup.SetContent(titleText, spriteName, nameText, descriptionText, false, isVideoReward: true);

            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.CurrencyGivenEvent(PurchasablesData.VirtualCurrency.Coin, rewardedCredits));
            // Logged before the flag is cleared so the event still reports whether this was the
            // first claimed theater reward.
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.VideoAdFlowEvent(Analytics.VideoAdFlowEvent.Contexts.MapScreen, Analytics.VideoAdFlowEvent.FlowPoints.RewardClaimed, HomePlayerProfile.VideoAd.FirstTimeTheaterVideoRewardClaimed));

            HomePlayerProfile.VideoAd.FirstTimeTheaterVideoRewardClaimed = false;
        }
    }

    /// <summary>
    /// Logs the close and hides the button when no map videos are left.
    /// </summary>
    private void OnVideoAdClosed()
    {
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.VideoAdFlowEvent(Analytics.VideoAdFlowEvent.Contexts.MapScreen, Analytics.VideoAdFlowEvent.FlowPoints.VideoClosed));

        if (!SupersonicAdsManager.Instance.MapScreenVideosAreAvailable)
        {
            HideTheaterButton();
        }
    }
    private void OnTheaterButtonClick()
    {
        AudioController.Play("sfx_ui_select");
        ViewManager.Instance.ShowView("TheaterPopup");
    }

    /// <summary>
    /// Sets the download mode before opening CDN_MoreLevel; OnWheelOfSmekClick opens the same view
    /// with the WheelOfSmek mode.
    /// </summary>
    private void DownloadNow()
    {
        BundleData.CurrentDownloadMode = BundleData.DownloadMode.Level;
        ViewManager.Instance.ShowView("CDN_MoreLevel");
    }

    private void OnWheelOfSmekClick()
    {
        // Nothing opens while the wheel is locked.
        if (HomePlayerProfile.WheelOfSmek.IsWheelUnlocked)
        {
            BundleData.CurrentDownloadMode = BundleData.DownloadMode.WheelOfSmek;
            ViewManager.Instance.ShowView("CDN_MoreLevel");
        }
    }

    private void OnMessageCenterClick()
    {
        ViewManager.Instance.ShowView("MessageCenterPopup");
    }

}

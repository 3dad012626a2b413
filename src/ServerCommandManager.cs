using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SellariaMiniJSON;
using Facebook.Unity;
using UnityEngine;

public class ServerCommandManager : MonoBehaviour
{
	/// <summary>
	/// Classifies the object id carried by a Facebook request; GetFBObjectType gives Unknown for
	/// anything matching neither configured id, and the request handler then queues or grants
	/// nothing.
	/// </summary>
	private enum FBObjectType
	{
		ProgressionGateKey = 0,
		Life = 1,
		Unknown = 2
	}

	/// <summary>
	/// Cached answer of the revision check. NotAskedYet and NoResponse let AskServerNewVersion send
	/// a new check; the other three values stop further checks for this instance.
	/// </summary>
	public enum NewVersionResult
	{
		NotAskedYet = 0,
		NoResponse = 1,
		Ok = 2,
		Invalid = 3,
		Depreciated = 4
	}

	public delegate void OnBasicCallback(bool sucess);

	public delegate void OnBasicLeaderboardCallback(bool sucess, int ID, MirrorsPlayer.Leaderboard leaderboard);

	public delegate void OnBasicNewVersionCallback(NewVersionResult sucess);

	/// <summary>
	/// Cap on the merged social leaderboard; OnRequestLeaderboard keeps only the first ten entries
	/// after ranking.
	/// </summary>
	private const int MAX_LeaderboardEntry = 10;

	/// <summary>
	/// Notification ids put in push payloads: 2 for an overtaken leaderboard score, 3 for the
	/// broadcast to all friends.
	/// </summary>
	public const int kScoreBeatenNotificationId = 2;

	public const int kNewFriendNotificationId = 3;

	public Texture2D DefaultFacebookPicture;

	/// <summary>
	/// Used as the life object id unless the A/B testing data supplies a non-empty override.
	/// </summary>
	public string LifeFacebookIdDefault;

	public System.Action OnLivesSend;

	public Action<string, string> OnGetFacebookPersonalInfosCompleted;

	public Action<Texture2D> OnFacebookPictureLoadedIntoTexture;

	/// <summary>
	/// Written together with _doneCheckingFacebook by SetFacebookInit from the FB.Init callback,
	/// and polled by WaitOnFacebookOrConnection.
	/// </summary>
	private bool _facebookSucessfullyInited;

	private bool _doneCheckingFacebook;

	/// <summary>
	/// Set per login attempt; when true the login-started analytics event is not logged.
	/// </summary>
	private bool _useAutomaticLoggin;

	private bool _currentlyLoggingIn;

	private bool _currentlyLoggingOut;

	/// <summary>
	/// Until this is true IsInLoggingInProcess reports a login in progress, so login and logout
	/// requests are refused before GameBoot or the init callback.
	/// </summary>
	private bool _isInited;

	/// <summary>
	/// Guard so only one mass score upload is in flight; cleared in OnUploadAllScoreCompleted
	/// whatever the result.
	/// </summary>
	private bool _isUpdatingUploadingScore;

	private bool _isAskingNewVersion;

	private bool _isPictureDownloaded;

	/// <summary>
	/// Gate for checking deep links and pending app requests. It closes when a check starts and
	/// reopens after a seven-second timer, or earlier when request handling clears its state.
	/// </summary>
	private bool _canCheckDeeplink;

	/// <summary>
	/// Set from the latest successful friends download and cleared on logout; push notifications go
	/// only to ids in it.
	/// </summary>
	private MirrorsPlayer.FriendsList _friendList;

	private int _notAskforRequestCount;

	private NewVersionResult _newVersionResult;

	private float _timeBeforeFetchLeaderboards;

	private float _timeBeforeAskNewVersion;

	private MirrorsPlayer.LeaderboardEntry _beatenPlayerScore;

	private bool _isSubscribedToEvent;

	private bool _isRegisteredAsSubscriber;

	private MirrorsPlayer.Subscriber _subscriber;

	/// <summary>
	/// Lazily built map from a request's action_type text to the switch case in
	/// GetRequestInfoCallback; it is static, so all instances share it.
	/// </summary>
	private static Dictionary<string, int> _actionTypeIndices;

	private DeviceTokenConverter _tokenConverter = new DeviceTokenConverter();

	/// <summary>
	/// Next id handed out by RequestLeaderboard. _leaderboardIDRequestCurrent counts responses
	/// instead, so a response's id equals its request's only when responses come back in request
	/// order.
	/// </summary>
	private int _leaderboardIDRequestCounter = 1;

	private int _leaderboardIDRequestCurrent = 1;

	/// <summary>
	/// Ids of received "askfor" requests, kept until a send-back succeeds and then each deleted on
	/// Facebook; otherwise they accumulate across checks.
	/// </summary>
	private List<string> _fbRequestIds = new List<string>();

	/// <summary>
	/// Senders who asked for a progression-gate key; _idsToSendLives holds those who asked for a
	/// life. Both fill while parsing requests and are emptied by ClearDeepLinkInfo.
	/// </summary>
	private List<string> _idsToSendHelp = new List<string>();

	private List<string> _idsToSendLives = new List<string>();

	/// <summary>
	/// Deep-link urls that arrived before the game session started, replayed in order by
	/// OnGameSessionStarted.
	/// </summary>
	private Queue<string> _fbDelayedDeeplink = new Queue<string>();

	/// <summary>
	/// Old best and new score from the last UploadSingleScore, -1 when unset; the next leaderboard
	/// response reads them to decide whether to notify an overtaken friend and then resets both.
	/// </summary>
	private int _lastHighScore = -1;

	private int _newHighScore = -1;

	public event OnBasicCallback OnLoginFacebook;

	public event OnBasicCallback OnPictureDownloaded;

	public event OnBasicNewVersionCallback OnNewVersion;

	public event OnBasicLeaderboardCallback OnLeaderboardRequest;

	public static ServerCommandManager Instance { get; private set; }

	public string LifeFacebookId
	{
		get
		{
			if (!string.IsNullOrEmpty(Database.Instance.ABTestingData.LifeFacebookIdOverride))
			{
				return Database.Instance.ABTestingData.LifeFacebookIdOverride;
			}
			return LifeFacebookIdDefault;
		}
	}

	public MirrorsPlayer.FriendsList FriendList
	{
		get
		{
			return _friendList;
		}
	}

	public MirrorsPlayer.Subscriber Subscriber
	{
		get
		{
			return _subscriber;
		}
	}

	/// <summary>
	/// Entry point once the game starts. A remembered login is retried automatically, and that path
	/// checks deep links after it succeeds. Otherwise there is nothing to download, so pictures are
	/// marked ready and deep links are checked at once.
	/// </summary>
	public void GameBoot()
	{
		_isInited = true;
		_canCheckDeeplink = true;
		if (AppPersistentData.General.LoggedFacebook)
		{
			GameFlowManager.Instance.LoginFlowAnalyticEvent.IsFBRelogin = true;
			LoginAndSyncToFacebook(true);
		}
		else
		{
			_isPictureDownloaded = true;
			CheckDeepLink();
		}
		GamePlatformServicesManager.Instance.OnSignedOut += OnSignedOut;
	}

	private void OnSignedOut()
	{
		AppPersistentData.General.LoggedAutoGamePlatform = false;
	}

	public bool IsLoggedInFacebook()
	{
		return AppPersistentData.General.LoggedFacebook;
	}

	public bool IsPictureDownloaded()
	{
		return _isPictureDownloaded;
	}

	/// <summary>
	/// True before initialisation as well as during a login or logout, so the login and logout
	/// methods do nothing in any of those states.
	/// </summary>
	public bool IsInLoggingInProcess()
	{
		return _currentlyLoggingIn || !_isInited || _currentlyLoggingOut;
	}

	/// <summary>
	/// Starts at most one login at a time; the outcome reaches listeners through OnLoginFacebook.
	/// </summary>
	public void LoginAndSyncToFacebook(bool automaticLogin = false)
	{
		if (!IsInLoggingInProcess())
		{
			_currentlyLoggingIn = true;
			_useAutomaticLoggin = automaticLogin;
			StartCoroutine(WaitOnFacebookOrConnection());
		}
	}

	/// <summary>
	/// Waits up to 7.5 real-time seconds, polling every 0.125 s, for Facebook init to finish. The
	/// wait ends early when the device reports no network or init has failed, and only a finished,
	/// successful init continues to the login. Otherwise the login ends and listeners get the
	/// persisted login flag, which may still be true from an earlier session.
	/// </summary>
	private IEnumerator WaitOnFacebookOrConnection()
	{
		float deadline = Time.realtimeSinceStartup + 7.5f;
		bool ConnectionStatusKnown = false;
		bool ConnectionAvaillable = false;
		while (!ConnectionStatusKnown)
		{
			// Timeout, no reachability and failed init all end the wait without a connection. This
			// test runs before the success test, so an expired deadline wins even if init has just
			// completed.
			if (deadline < Time.realtimeSinceStartup || Application.internetReachability == NetworkReachability.NotReachable || (_doneCheckingFacebook && !_facebookSucessfullyInited))
			{
				ConnectionStatusKnown = true;
			}
			else if (_doneCheckingFacebook && _facebookSucessfullyInited)
			{
				ConnectionStatusKnown = true;
				ConnectionAvaillable = true;
			}
			else
			{
				yield return new WaitForSecondsRealtime(0.125f);
			}
		}
		if (!ConnectionAvaillable)
		{
			GameFlowManager.Instance.LoginFlowAnalyticEvent.IsNetworkReachable = false;
			_currentlyLoggingIn = false;
			if (this.OnLoginFacebook != null)
			{
				this.OnLoginFacebook(AppPersistentData.General.LoggedFacebook);
			}
		}
		else
		{
			if (!_useAutomaticLoggin)
			{
				UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookLoginStartedEvent());
			}
			FBInitCallback();
		}
	}

	/// <summary>
	/// Returns true only when a logout was started, which needs a persisted Facebook login and no
	/// login or logout in progress. Local state is cleared first, so IsLoggedInFacebook reads false
	/// before the SDK confirms.
	/// </summary>
	public bool LogOutFacebook()
	{
		if (!IsInLoggingInProcess() && AppPersistentData.General.LoggedFacebook)
		{
			_currentlyLoggingOut = true;
			AppPersistentData.General.LoggedFacebook = false;
			AppPersistentData.General.FBName = string.Empty;
			// The cached profile picture may not exist; any delete error is ignored.
			try
			{
				File.Delete(Application.persistentDataPath + "/FBProfilePic.png");
			}
			catch (Exception)
			{
			}
			// Subscribed before Logout is called so that the completion reaches OnLogout. When the
			// SDK login never succeeded there is nothing to undo, and OnLogout runs at once.
			UserLogout.Instance.OnLogoutCompleted += OnLogout;
			if (FacebookLogin.LoginStatus == FacebookLogin.LoginStatusEnum.LoginSuccess)
			{
				UserLogout.Instance.Logout();
			}
			else
			{
				OnLogout(true);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ends a logout by unsubscribing itself, so a later logout does not run it twice. It notifies
	/// listeners, drops friends, the cached login and avatars, and raises OnPictureDownloaded so
	/// views redraw without friend pictures.
	/// </summary>
	private void OnLogout(bool sucess)
	{
		_currentlyLoggingOut = false;
		UserLogout.Instance.OnLogoutCompleted -= OnLogout;
		UnityService<MirrorsManager>.Instance.LoginKillSwitchDisable(false);
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookLogoutCompletedEvent());
		if (this.OnLoginFacebook != null)
		{
			this.OnLoginFacebook(false);
		}
		_friendList = null;
		LoginCache.OnLogout();
		AvatarImageManager.Instance.ClearAllPicture();
		if (this.OnPictureDownloaded != null)
		{
			this.OnPictureDownloaded(true);
		}
	}

	/// <summary>
	/// The first ask is logged under its own event name and then the profile flag is cleared; both
	/// events carry the current life count. Recipients are recorded in AskFriendsForLifeCallback.
	/// </summary>
	public void AskFriendsForLife(List<string> to)
	{
		if (HomePlayerProfile.Stats.FirstTimeFBAskLife)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookEvent("first_time_ask_life", HomePlayerProfile.Player.Lives));
			HomePlayerProfile.Stats.FirstTimeFBAskLife = false;
		}
		else
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookEvent("ask_life", HomePlayerProfile.Player.Lives));
		}
		string title = SellariaLocalization.Instance.GetValue("FB_Life_Title");
		FB.AppRequest(SellariaLocalization.Instance.GetValue("FB_Ask_For_Life"), OGActionType.ASKFOR, LifeFacebookId, to, string.Empty, title, AskFriendsForLifeCallback);
	}

	public void InviteFacebookFriendsToPlay()
	{
		if (FB.IsLoggedIn)
		{
			// Invite dialog limited to friends who do not use the app; there is no callback, so
			// nothing is recorded.
			FB.AppRequest(SellariaLocalization.Instance.GetValue("Facebook_Invite"), default(IEnumerable<string>), new List<object> { "app_non_users" }, default(IEnumerable<string>), default(int?), string.Empty, string.Empty, null);
		}
	}

	/// <summary>
	/// The friends arrive in StartDownloadingProfilePict, which stores the list and starts the
	/// avatar downloads.
	/// </summary>
	public void DownloadFriendList()
	{
		GetFriendsRequest getFriendsRequest = new GetFriendsRequest();
		getFriendsRequest.SetupRequest("SocialMap");
		getFriendsRequest.OnCompleted += StartDownloadingProfilePict;
		UnityService<MirrorsManager>.Instance.Commit(getFriendsRequest);
	}

	/// <summary>
	/// Called from the FB.Init callback in Awake; marking the check as done lets
	/// WaitOnFacebookOrConnection stop polling.
	/// </summary>
	public void SetFacebookInit(bool ab_IsInited)
	{
		_facebookSucessfullyInited = ab_IsInited;
		_doneCheckingFacebook = true;
	}

	/// <summary>
	/// Sends every dirty score in one request. Nothing is sent while a batch is in flight or when
	/// no score is dirty, and the dirty flags are cleared only if the batch succeeds.
	/// </summary>
	public void UploadOfflineScore()
	{
		if (!_isUpdatingUploadingScore)
		{
			string[] levelNames = null;
			int[] scores = null;
			int dirtyScoreCount = HomePlayerProfile.Progression.GetDirtyScoreList(out levelNames, out scores);
			if (dirtyScoreCount > 0)
			{
				_isUpdatingUploadingScore = true;
				PostMassScoreRequest postMassScoreRequest = new PostMassScoreRequest();
				postMassScoreRequest.SetupRequest(levelNames, scores);
				postMassScoreRequest.OnCompleted += OnUploadAllScoreCompleted;
				UnityService<MirrorsManager>.Instance.Commit(postMassScoreRequest);
			}
		}
	}

	/// <summary>
	/// Posts one score when the level name is set, the score is non-zero, and the level either
	/// holds an unsent score or the new score beats the stored best. Example: stored best 900 and
	/// score 1200 give _lastHighScore 900 and _newHighScore 1200. A score of 800 with no dirty flag
	/// sends nothing and leaves both at -1.
	/// </summary>
	public void UploadSingleScore(string levelName, int levelNumber, int Score, bool isMiniLevel)
	{
		_lastHighScore = -1;
		_newHighScore = -1;
		if (!string.IsNullOrEmpty(levelName) && Score != 0 && (HomePlayerProfile.Progression.IsLevelScoreDirty(levelNumber) || HomePlayerProfile.Progression.GetLevelBestScore(levelNumber) < Score))
		{
			// Mini levels keep _lastHighScore at -1, so any positive new score counts as an
			// improvement in the beaten-friend check.
			if (!isMiniLevel)
			{
				_lastHighScore = HomePlayerProfile.Progression.GetLevelBestScore(levelNumber);
			}
			_newHighScore = Score;
			float timeBeforePostScoreToMirrors = Time.time;
			PostScoreRequest postScoreRequest = new PostScoreRequest();
			postScoreRequest.SetupRequest(levelName, Score);
			// Logs timeouts and server errors with the elapsed whole seconds, and logs successes
			// slower than the configured threshold. The level's dirty flag is cleared only on
			// success, so a failed post is sent again by UploadOfflineScore.
			postScoreRequest.OnCompleted += delegate(RequestResult result, PostScoreRequest request)
			{
				int elapsedSeconds = (int)(Time.time - timeBeforePostScoreToMirrors);
				if (result != RequestResult.Succeeded && request.ResponseBody.ContainsKey("ErrorCode"))
				{
					if (request.ResponseBody["ErrorCode"].ToString() == "ServerTimeOut")
					{
						UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:PostScoreToMirrors:ServerTimeout:" + elapsedSeconds + "seconds"));
					}
					else if (request.ResponseBody["ErrorCode"].ToString() == "ServerError")
					{
						UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:PostScoreToMirrors:ServerError:" + elapsedSeconds + "seconds"));
					}
				}
				else if (elapsedSeconds >= (ConfigPattern<MirrorsConfig, UnityMirrorsConfig>.Instance.Config as MirrorsConfig).SlowSucceedTreshold)
				{
					UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:PostScoreToMirrors:SucceededSlowly:" + elapsedSeconds + "seconds"));
				}
				if (result == RequestResult.Succeeded)
				{
					HomePlayerProfile.Progression.SetLevelClearDirtyScore(isMiniLevel, levelNumber);
				}
			};
			UnityService<MirrorsManager>.Instance.Commit(postScoreRequest);
		}
	}

	/// <summary>
	/// The id returned through currentID lets callers match the later OnLeaderboardRequest event.
	/// Mini-map levels are keyed by level name and others by number. The start time is one shared
	/// field, so overlapping fetches are all timed from the latest one.
	/// </summary>
	public void RequestLeaderboard(string leaderboard, out int currentID, Level level)
	{
		currentID = _leaderboardIDRequestCounter++;
		FetchLeaderboardRequest fetchLeaderboardRequest = new FetchLeaderboardRequest();
		fetchLeaderboardRequest.SetupRequest(leaderboard, LeaderboardCollection.SOCIAL);
		fetchLeaderboardRequest.LeaderboardName = ((!level.isMiniMapLevel) ? level.LevelNumber.ToString() : level.name.ToString());
		_timeBeforeFetchLeaderboards = Time.time;
		fetchLeaderboardRequest.OnCompleted += OnRequestLeaderboard;
		UnityService<MirrorsManager>.Instance.Commit(fetchLeaderboardRequest);
	}

	/// <summary>
	/// Returns the cached result at once. A check is sent only when none is in flight and no final
	/// answer is known; the answer arrives later through OnNewVersion.
	/// </summary>
	public NewVersionResult AskServerNewVersion()
	{
		if (!_isAskingNewVersion && (_newVersionResult == NewVersionResult.NotAskedYet || _newVersionResult == NewVersionResult.NoResponse))
		{
			_isAskingNewVersion = true;
			RevisionCheckRequest revisionCheckRequest = new RevisionCheckRequest();
			_timeBeforeAskNewVersion = Time.time;
			revisionCheckRequest.SetupRequest("REVISION_APP_ID_PLACEHOLDER", BundleVersion.Version);
			revisionCheckRequest.OnCompleted += OnCheckNewVersionCompleted;
			UnityService<MirrorsManager>.Instance.Commit(revisionCheckRequest);
		}
		return _newVersionResult;
	}

	/// <summary>
	/// Registers the singleton and starts Facebook init, whose completion sets the flags the login
	/// wait polls.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		UnityService<MirrorsManager>.Instance.LoginKillSwitchDisable(false);
		FB.Init(delegate { SetFacebookInit(FB.IsInitialized); });
		GameFlowManager.Instance.OnGameSessionStarted += OnGameSessionStarted;
	}

	private void OnDestroy()
	{
		GameFlowManager.Instance.OnGameSessionStarted -= OnGameSessionStarted;
	}

	/// <summary>
	/// On resume (pauseStatus false) pending app requests are fetched again, subject to the
	/// deep-link gate.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			CheckAppRequest();
		}
	}

	/// <summary>
	/// Uses the same gate and timer as CheckDeepLink but does not read the app link. The timer is
	/// cancelled first so that only one reset is pending.
	/// </summary>
	private void CheckAppRequest()
	{
		if (FB.IsInitialized && _canCheckDeeplink)
		{
			_canCheckDeeplink = false;
			int time = 7;
			CancelInvoke("CanCheckDeeplinkReset");
			Invoke("CanCheckDeeplinkReset", time);
			FB.API("me?fields=apprequests.fields(action_type,from,to,object)", HttpMethod.GET, GetRequestInfoCallback);
		}
	}

	/// <summary>
	/// Marks the manager initialised and hands the login to UserLogin; its completion is turned
	/// into a RequestResult for OnFacebookOAuthCompleted.
	/// </summary>
	private void FBInitCallback()
	{
		_isInited = true;
		UserLogin.Instance.OnLoginCompleted += OnFacebookLoginCompleted;
		UserLogin.Instance.Login(new FacebookLogin(), false);
	}

	private void OnFacebookLoginCompleted(bool success)
	{
		UserLogin.Instance.OnLoginCompleted -= OnFacebookLoginCompleted;
		OnFacebookOAuthCompleted((!success) ? RequestResult.Failed : RequestResult.Succeeded, null);
	}

	/// <summary>
	/// Records both login outcomes for analytics. On success the login is persisted and the friend,
	/// score and deep-link syncs start. On failure the kill switch stays off only for a cancelled
	/// login, a Facebook session that is still logged in keeps the persisted flag true, and
	/// pictures are marked ready since no download will start. Either way the login-in-progress
	/// flag is cleared last.
	/// </summary>
	private void OnFacebookOAuthCompleted(RequestResult result, OAuthRequest request)
	{
		GameFlowManager.Instance.LoginFlowAnalyticEvent.FBLoginSucceeded = FB.IsLoggedIn;
		GameFlowManager.Instance.LoginFlowAnalyticEvent.MirrorsLoginSucceeded = result == RequestResult.Succeeded;
		if (result == RequestResult.Succeeded)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookLoginCompletedEvent());
			AppPersistentData.General.LoggedToFacebookOnce = true;
			UnityService<MirrorsManager>.Instance.LoginKillSwitchDisable(true);
			AppPersistentData.General.LoggedFacebook = true;
			if (this.OnLoginFacebook != null)
			{
				this.OnLoginFacebook(true);
			}
			OnlineConnectionDetected();
			CheckDeepLink();
		}
		else
		{
			if (FacebookLogin.LoginStatus == FacebookLogin.LoginStatusEnum.LoginCancelled)
			{
				UnityService<MirrorsManager>.Instance.LoginKillSwitchDisable(false);
			}
			else
			{
				UnityService<MirrorsManager>.Instance.LoginKillSwitchDisable(true);
			}
			if (FB.IsLoggedIn)
			{
				AppPersistentData.General.LoggedFacebook = true;
			}
			if (this.OnLoginFacebook != null)
			{
				this.OnLoginFacebook(AppPersistentData.General.LoggedFacebook);
			}
			_isPictureDownloaded = true;
		}
		_currentlyLoggingIn = false;
	}

	/// <summary>
	/// Runs after a successful login: friend upload, friend download, then offline score upload.
	/// </summary>
	private void OnlineConnectionDetected()
	{
		UploadFriendList();
		DownloadFriendList();
		UploadOfflineScore();
	}

	private void GetFriendListFromFacebook()
	{
	}

	private void APIFacebookCallback(IResult result)
	{
	}

	private void UploadFriendList()
	{
	}

	private void OnFacebookUploadFriendDone(RequestResult result, AddNewFriendRequest request)
	{
	}

	/// <summary>
	/// Runs at most once per gate opening. It reads the app link that opened the app and fetches
	/// pending app requests; the gate reopens after seven seconds or when request handling
	/// finishes.
	/// </summary>
	private void CheckDeepLink()
	{
		if (FB.IsInitialized && _canCheckDeeplink)
		{
			_canCheckDeeplink = false;
			int time = 7;
			CancelInvoke("CanCheckDeeplinkReset");
			Invoke("CanCheckDeeplinkReset", time);
			FB.GetAppLink(DeepLinkCallback);
			FB.API("me?fields=apprequests.fields(action_type,from,to,object)", HttpMethod.GET, GetRequestInfoCallback);
		}
	}

	private void CanCheckDeeplinkReset()
	{
		_canCheckDeeplink = true;
	}

	/// <summary>
	/// LifeGifting.ClearSent is called for every response, failed ones included. A link without an
	/// error is handled now if the session has started, or queued for OnGameSessionStarted.
	/// </summary>
	private void DeepLinkCallback(IAppLinkResult response)
	{
		HomePlayerProfile.LifeGifting.ClearSent(1.0);
		if (response.Error == null)
		{
			if (GameFlowManager.Instance != null && GameFlowManager.Instance.IsGameSessionStarted)
			{
				ProceedFBDeepLink(response.Url);
			}
			else
			{
				_fbDelayedDeeplink.Enqueue(response.Url);
			}
		}
	}

	/// <summary>
	/// The links that came before the session are handled now.
	/// </summary>
	public void OnGameSessionStarted()
	{
		while (_fbDelayedDeeplink.Count > 0)
		{
			ProceedFBDeepLink(_fbDelayedDeeplink.Dequeue());
		}
	}

	/// <summary>
	/// Only links that carry request ids, and only while logged in to Facebook, are handled; other
	/// links are dropped.
	/// </summary>
	private void ProceedFBDeepLink(string url)
	{
		if (!string.IsNullOrEmpty(url) && url.Contains("request_ids") && FB.IsLoggedIn)
		{
			ProceedRequests(url);
		}
	}

	/// <summary>
	/// Each request the link names is fetched and handled as the pending requests are.
	/// </summary>
	private void ProceedRequests(string url)
	{
		foreach (string requestId in GetRequestIds(url))
		{
			FB.API(requestId + "?fields=action_type,from,to,object", HttpMethod.GET, GetRequestInfoCallback);
		}
	}

	/// <summary>
	/// Pulls the comma-separated request ids out of the request_ids query value, after cutting off
	/// any text before the first "http". Example: "...?request_ids=123%2C456&amp;x=1" unescapes to
	/// "request_ids=123,456&amp;x=1". The scan collects "request_ids=123", splits at ',', collects
	/// "456" and stops at '&amp;', giving ["request_ids=123","456"].
	/// </summary>
	private List<string> GetRequestIds(string uri)
	{
		if (!uri.StartsWith("http"))
		{
			int startIndex = uri.IndexOf("http");
			uri = uri.Substring(startIndex, uri.Length - startIndex);
		}
		Uri parsedUri = new Uri(Uri.UnescapeDataString(uri));
		// A stop after the query, so that ids at its end end the scan as a following parameter does.
		string query = parsedUri.Query + "&";
		// The scan starts at the key itself, so the first token collected includes "request_ids=";
		// that prefix is stripped after the loop.
		int index = query.IndexOf("request_ids");
		string requestId = string.Empty;
		char c = query[index];
		List<string> requestIds = new List<string>();
		// Only lowercase letters, digits, '=', '_', '%' and ',' continue the scan. Any other
		// character, such as '&' or an uppercase letter, ends the last id.
		while ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || c == '=' || c == '_' || c == '%' || c == ',')
		{
			// A '%' is taken as a separator that is still encoded: the id so far is stored and the
			// three characters of the escape are skipped, so "123%2C456" yields "123" and "456".
			if (c == '%')
			{
				requestIds.Add(requestId);
				requestId = string.Empty;
				index += 3;
				c = query[index];
			}
			else if (c == ',')
			{
				requestIds.Add(requestId);
				requestId = string.Empty;
				index++;
				c = query[index];
			}
			else
			{
				requestId += c;
				c = query[++index];
			}
		}
		requestIds.Add(requestId);
		// TrimStart removes any leading run of the characters in "request_ids=", which takes the
		// key and the equals sign off the first id.
		requestIds[0] = requestIds[0].TrimStart("request_ids=".ToCharArray());
		return requestIds;
	}

	/// <summary>
	/// Compares against the progression-gate key id first, then against the life id; no match gives
	/// Unknown.
	/// </summary>
	private FBObjectType GetFBObjectType(string objectId)
	{
		if (objectId == ProgressionGateManager.Instance.ProgressionGateKeyFacebookId)
		{
			return FBObjectType.ProgressionGateKey;
		}
		if (objectId == LifeFacebookId)
		{
			return FBObjectType.Life;
		}
		return FBObjectType.Unknown;
	}

	/// <summary>
	/// Same pattern as AskFriendsForLife, with its own first-time event and -1 in place of a life
	/// count. Recipients get timestamps in SendLivesToFriendsCallback.
	/// </summary>
	public void SendLivesToFriends(List<string> friendsIds)
	{
		if (HomePlayerProfile.Stats.FirstTimeFBSendLife)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookEvent("first_time_send_life", -1));
			HomePlayerProfile.Stats.FirstTimeFBSendLife = false;
		}
		else
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookEvent("send_life", -1));
		}
		string title = SellariaLocalization.Instance.GetValue("FB_Life_Title");
		FB.AppRequest(SellariaLocalization.Instance.GetValue("FB_Send_Life"), OGActionType.SEND, LifeFacebookId, friendsIds, string.Empty, title, SendLivesToFriendsCallback);
	}

	private void SendLivesToFriendsCallback(IAppRequestResult response)
	{
		// Each recipient gets a life-sent timestamp in UTC, and OnLivesSend fires only when the
		// reply holds a "to" value (a comma-separated string).
		if (!string.IsNullOrEmpty(response.RawResult) && Json.Deserialize(response.RawResult) is Dictionary<string, object> responseData && responseData.ContainsKey("to"))
		{
			foreach (string friendId in ExtractParts(',', responseData["to"].ToString()))
			{
				HomePlayerProfile.LifeGifting.SetLifeSent(friendId, DateTime.UtcNow);
			}
			if (this.OnLivesSend != null)
			{
				this.OnLivesSend();
			}
		}
	}

	/// <summary>
	/// Handles both the "me" apprequests listing and a single request fetched by id. "askfor"
	/// requests queue the sender for a send-back and keep the request id; "send" requests apply the
	/// gift and are deleted right away. After the loop, the queued senders get the key or the life
	/// in one request per object type. Responses with an "error" key or without data are ignored.
	/// </summary>
	private void GetRequestInfoCallback(IResult response)
	{
		if (string.IsNullOrEmpty(response.RawResult))
		{
			return;
		}
		// The same text is parsed twice. responseData keeps the typed dictionary used to wrap a
		// single request, and root is walked as an IDictionary.
		Dictionary<string, object> responseData = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
		IDictionary root = (IDictionary)Json.Deserialize(response.RawResult);
		if (root.Contains("error"))
		{
			return;
		}
		// A single request (fetched by its id from a deep link) is handled as a list of one.
		if (root.Contains("action_type"))
		{
			root = new Dictionary<string, object> { { "apprequests", new Dictionary<string, object> { { "data", new List<object> { responseData } } } } };
		}
		if (root.Contains("apprequests"))
		{
			object jsonValue;
			IDictionary appRequests = (IDictionary)root["apprequests"];
			if (!appRequests.Contains("data"))
			{
				return;
			}
			IList requests = (IList)appRequests["data"];
			if (requests.Count > 0)
			{
				foreach (IDictionary item in requests)
				{
					if (!item.Contains("action_type"))
					{
						continue;
					}
					// Requests whose action type is not text, or is not in the map, are skipped,
					// so only "askfor" and "send" reach the switch.
					string actionType = item["action_type"] as string;
					if (actionType == null)
					{
						continue;
					}
					if (_actionTypeIndices == null)
					{
						_actionTypeIndices = new Dictionary<string, int>(2)
						{
							{ "askfor", 0 },
							{ "send", 1 }
						};
					}
					int actionTypeIndex;
					if (!_actionTypeIndices.TryGetValue(actionType, out actionTypeIndex))
					{
						continue;
					}
					switch (actionTypeIndex)
					{
					case 0:
					{
						// The id is recorded before any field checks, so even an incomplete
						// "askfor" request is deleted after the next successful send-back.
						_fbRequestIds.Add(item["id"].ToString());
						if (!item.Contains("object"))
						{
							break;
						}
						IDictionary requestObject = (IDictionary)item["object"];
						if (!requestObject.Contains("id"))
						{
							break;
						}
						// Only senders asking for the gate key or for a life are queued; an
						// Unknown object adds nothing.
						FBObjectType objectType = GetFBObjectType(requestObject["id"] as string);
						if (!item.Contains("from"))
						{
							break;
						}
						IDictionary sender = (IDictionary)item["from"];
						if (sender.Contains("id"))
						{
							string senderId = (string)sender["id"];
							if (objectType == FBObjectType.ProgressionGateKey)
							{
								_idsToSendHelp.Add(senderId);
							}
							else if (objectType == FBObjectType.Life)
							{
								_idsToSendLives.Add(senderId);
							}
						}
						break;
					}
					case 1:
					{
						if (!item.Contains("object"))
						{
							break;
						}
						IDictionary requestObject = (IDictionary)item["object"];
						if (!requestObject.Contains("id"))
						{
							break;
						}
						FBObjectType objectType = GetFBObjectType(requestObject["id"] as string);
						if (!item.Contains("from"))
						{
							break;
						}
						IDictionary sender = (IDictionary)item["from"];
						string senderId = (string)sender["id"];
						// A received key counts only while the player is at a progression gate.
						// The answer is stored first, then the current screen decides the
						// feedback. The map opens the gate popup, or a variant without Facebook
						// requests for minors. An open gate popup is refreshed. Any other screen
						// gets an inbox message with the sender's name.
						if (objectType == FBObjectType.ProgressionGateKey)
						{
							if (!HomePlayerProfile.Progression.ProgressionGate)
							{
								break;
							}
							HomePlayerProfile.Progression.AddProgressionGateAnswer(senderId);
							if (ViewManager.Instance.CurrentView.Name == "MapScreen")
							{
								if (!AppPersistentData.General.IsAgeMinor)
								{
									ViewManager.Instance.ShowView("ProgressionGatePopup");
								}
								else
								{
									ViewManager.Instance.ShowView("ProgressionGatePopupNoFBRequest");
								}
								break;
							}
							if (ViewManager.Instance.CurrentView.Name == "ProgressionGatePopup")
							{
								ProgressionGatePopupWithFriends progressionGatePopupWithFriends = ViewManager.Instance.CurrentView as ProgressionGatePopupWithFriends;
								if (progressionGatePopupWithFriends != null)
								{
									progressionGatePopupWithFriends.RefreshPopup();
								}
								break;
							}
							string name = string.Empty;
							if ((sender as Dictionary<string, object>).TryGetValue("name", out jsonValue))
							{
								name = (string)jsonValue;
							}
							HomePlayerProfile.Messages.AddNewMessage(MessageData.MessageType.SlushReceived, string.Empty, name, string.Empty, string.Empty, string.Empty, false, false, 0, string.Empty, string.Empty, string.Empty, 0L, string.Empty);
							break;
						}
						if (objectType != FBObjectType.Life)
						{
							break;
						}
						// Below the maximum, a life is added directly. At the cap the sender's
						// name and picture are fetched, so the gift waits in the message center
						// instead.
						if (HomePlayerProfile.Player.Lives < HomePlayerProfile.Player.MaxLives)
						{
							HomePlayerProfile.Player.AddLives(1, false);
						}
						else
						{
							Facebook.Unity.FB.API(senderId + "?fields=id,name,picture", HttpMethod.GET, AddLifeReceivedToMessageCenter);
						}
						break;
					}
					}
					// Every "send" request that reached the switch is deleted, even one ignored
					// above. The delete callback clears the queued senders and reopens the gate.
					if (actionTypeIndex == 1)
					{
						Facebook.Unity.FB.API("/" + item["id"].ToString() + "?method=delete", HttpMethod.GET, DeleteRequestAskForCallback);
					}
				}
			}
			// Queued senders are answered per object type; RequestSendBack then deletes the
			// recorded "askfor" requests.
			if (_idsToSendHelp.Count > 0)
			{
				SendObject(_idsToSendHelp, ProgressionGateManager.Instance.ProgressionGateKeyFacebookId, SellariaLocalization.Instance.GetValue("FB_Send_Help_Message"), SellariaLocalization.Instance.GetValue("FB_Send_Help_Title"));
			}
			if (_idsToSendLives.Count > 0)
			{
				SendObject(_idsToSendLives, LifeFacebookId, SellariaLocalization.Instance.GetValue("FB_Send_Life"), SellariaLocalization.Instance.GetValue("FB_Life_Title"));
			}
		}
	}

	/// <summary>
	/// Sends one app request carrying objectId to every id in toId; the reply goes to
	/// RequestSendBack.
	/// </summary>
	private void SendObject(List<string> toId, string objectId, string message, string title)
	{
		FB.AppRequest(message, OGActionType.SEND, objectId, toId, string.Empty, title, RequestSendBack);
	}

	/// <summary>
	/// Deleting a "send" request clears all queued senders and resets the gate.
	/// </summary>
	private void DeleteRequestAskForCallback(IResult response)
	{
		ClearDeepLinkInfo();
	}

	/// <summary>
	/// Only reopens the gate; it is used for the deletes issued after a successful send-back.
	/// </summary>
	private void DeleteRequestSendCallback(IResult response)
	{
		_canCheckDeeplink = true;
	}

	/// <summary>
	/// Empties both sender lists, resets _notAskforRequestCount and reopens the deep-link gate
	/// before the timer does.
	/// </summary>
	private void ClearDeepLinkInfo()
	{
		_canCheckDeeplink = true;
		_idsToSendHelp.Clear();
		_idsToSendLives.Clear();
		_notAskforRequestCount = 0;
	}

	/// <summary>
	/// On success every recorded "askfor" request is deleted and each delete reopens the check
	/// gate. Either way the pending lists are cleared; on failure the request IDs are kept.
	/// </summary>
	private void RequestSendBack(IResult response)
	{
		if (response.Error == null)
		{
			foreach (string fbRequestId in _fbRequestIds)
			{
				Facebook.Unity.FB.API("/" + fbRequestId + "?method=delete", HttpMethod.GET, DeleteRequestSendCallback);
			}
			_fbRequestIds.Clear();
			ClearDeepLinkInfo();
		}
		else
		{
			ClearDeepLinkInfo();
		}
	}

	/// <summary>
	/// Builds a message-center entry for a life received at the maximum, from the sender's id, name
	/// and picture.data.url; missing fields stay empty.
	/// </summary>
	private void AddLifeReceivedToMessageCenter(IResult response)
	{
		if (!string.IsNullOrEmpty(response.RawResult) && Json.Deserialize(response.RawResult) is Dictionary<string, object> responseData)
		{
			object jsonValue;
			string pictureUrlLarge = string.Empty;
			string name = string.Empty;
			string fbID = string.Empty;
			if (responseData.TryGetValue("id", out jsonValue))
			{
				fbID = jsonValue as string;
			}
			if (responseData.TryGetValue("picture", out jsonValue) && (jsonValue as Dictionary<string, object>).TryGetValue("data", out jsonValue) && (jsonValue as Dictionary<string, object>).TryGetValue("url", out jsonValue))
			{
				pictureUrlLarge = jsonValue as string;
			}
			if (responseData.TryGetValue("name", out jsonValue))
			{
				name = jsonValue as string;
			}
			HomePlayerProfile.Messages.AddNewMessage(MessageData.MessageType.FacebookLifeReceived, string.Empty, name, string.Empty, pictureUrlLarge, string.Empty, false, false, 0, string.Empty, string.Empty, string.Empty, 0L, fbID);
		}
	}

	/// <summary>
	/// Asks the chosen friends for a progression-gate key. There is no callback, so nothing is
	/// recorded locally; answers arrive later as "send" requests.
	/// </summary>
	public void AskFriendsForSlush(List<string> to)
	{
		string title = SellariaLocalization.Instance.GetValue("FB_AskFriend_Title");
		FB.AppRequest(SellariaLocalization.Instance.GetValue("FB_AskFriend_Message"), OGActionType.ASKFOR, ProgressionGateManager.Instance.ProgressionGateKeyFacebookId, to, string.Empty, title, null);
	}

	/// <summary>
	/// Records an ask timestamp in UTC for each id in the reply's comma-separated "to" value; a
	/// reply without "to" records nothing.
	/// </summary>
	private void AskFriendsForLifeCallback(IAppRequestResult response)
	{
		Debug.LogError("AskFriendsForLivesPopup     AskFriendsForLifeCallback   call back fn      " + response.RawResult);
		if (!string.IsNullOrEmpty(response.RawResult) && Json.Deserialize(response.RawResult) is Dictionary<string, object> responseData && responseData.ContainsKey("to"))
		{
			List<string> friendIds = ExtractParts(',', responseData["to"].ToString());
			if (friendIds != null)
			{
				{
					foreach (string friendId in friendIds)
					{
						HomePlayerProfile.LifeGifting.SetLifeAsked(friendId, DateTime.UtcNow);
					}
					return;
				}
			}
			Debug.LogError("AskFriendsForLivesPopup  string array  is nul");
		}
	}

	/// <summary>
	/// Splits on the separator, trims each part and drops empty ones. " 1, ,2" gives ["1","2"], and
	/// an empty string gives an empty list.
	/// </summary>
	protected List<string> ExtractParts(char separator, string attribute)
	{
		string[] parts = attribute.Split(separator);
		List<string> nonEmptyParts = new List<string>();
		for (int i = 0; i < parts.Length; i++)
		{
			parts[i] = parts[i].Trim();
			if (!string.IsNullOrEmpty(parts[i]))
			{
				nonEmptyParts.Add(parts[i]);
			}
		}
		return nonEmptyParts;
	}

	/// <summary>
	/// Fetches the logged-in user's name and picture; they reach
	/// OnGetFacebookPersonalInfosCompleted, with empty strings for missing fields.
	/// </summary>
	public void GetFacebookPersonalInfos()
	{
		if (FB.IsLoggedIn)
		{
			Facebook.Unity.FB.API("me?fields=picture,name", HttpMethod.GET, FBNameAndPictureInfoReceived);
		}
	}

	/// <summary>
	/// Errors and empty replies end silently, so the event fires only for a reply that parses as a
	/// dictionary.
	/// </summary>
	private void FBNameAndPictureInfoReceived(IResult response)
	{
		if (!string.IsNullOrEmpty(response.Error) || string.IsNullOrEmpty(response.RawResult))
		{
			return;
		}
		if (Json.Deserialize(response.RawResult) is Dictionary<string, object> responseData)
		{
			object jsonValue;
			string pictureUrl = string.Empty;
			string fbName = string.Empty;
			if (responseData.TryGetValue("picture", out jsonValue) && (jsonValue as Dictionary<string, object>).TryGetValue("data", out jsonValue) && (jsonValue as Dictionary<string, object>).TryGetValue("url", out jsonValue))
			{
				pictureUrl = jsonValue as string;
			}
			if (responseData.TryGetValue("name", out jsonValue))
			{
				fbName = jsonValue as string;
			}
			if (this.OnGetFacebookPersonalInfosCompleted != null)
			{
				this.OnGetFacebookPersonalInfosCompleted(fbName, pictureUrl);
			}
		}
	}

	/// <summary>
	/// Logs a timeout, a server error or a slow success in the same way as the score post, then
	/// maps the revision status. The result starts as NoResponse, so a missing or unmatched status
	/// lets AskServerNewVersion ask again. OnNewVersion fires only on a change: NotAskedYet to
	/// NoResponse fires, while a repeated NoResponse does not.
	/// </summary>
	private void OnCheckNewVersionCompleted(RequestResult result, RevisionCheckRequest request)
	{
		int elapsedSeconds = (int)(Time.time - _timeBeforeAskNewVersion);
		if (result != RequestResult.Succeeded && request.ResponseBody.ContainsKey("ErrorCode"))
		{
			if (request.ResponseBody["ErrorCode"].ToString() == "ServerTimeOut")
			{
				UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:AskNewVersion:ServerTimeout:" + elapsedSeconds + "seconds"));
			}
			else if (request.ResponseBody["ErrorCode"].ToString() == "ServerError")
			{
				UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:AskNewVersion:ServerError:" + elapsedSeconds + "seconds"));
			}
		}
		else if (elapsedSeconds >= (ConfigPattern<MirrorsConfig, UnityMirrorsConfig>.Instance.Config as MirrorsConfig).SlowSucceedTreshold)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:AskNewVersion:SucceededSlowly:" + elapsedSeconds + "seconds"));
		}
		_isAskingNewVersion = false;
		NewVersionResult previousResult = _newVersionResult;
		_newVersionResult = NewVersionResult.NoResponse;
		if (request.ResponseRevisionStatus != null)
		{
			if (request.ResponseRevisionStatus.RevisionStatus == MirrorsPlayer.RevisionCheck.Status.OK)
			{
				_newVersionResult = NewVersionResult.Ok;
			}
			else if (request.ResponseRevisionStatus.RevisionStatus == MirrorsPlayer.RevisionCheck.Status.INVALID)
			{
				_newVersionResult = NewVersionResult.Invalid;
			}
			else if (request.ResponseRevisionStatus.RevisionStatus == MirrorsPlayer.RevisionCheck.Status.DEPRECATED)
			{
				_newVersionResult = NewVersionResult.Depreciated;
			}
		}
		if (this.OnNewVersion != null && previousResult != _newVersionResult)
		{
			this.OnNewVersion(_newVersionResult);
		}
	}

	/// <summary>
	/// On success the list is stored, and the picture flag stays false until GetFacebookProfilePic
	/// finishes the avatar refresh. A failed download leaves the earlier state unchanged.
	/// </summary>
	private void StartDownloadingProfilePict(RequestResult result, GetFriendsRequest request)
	{
		if (result == RequestResult.Succeeded)
		{
			_isPictureDownloaded = false;
			_friendList = request.RequestFriendsList;
			StartCoroutine(GetFacebookProfilePic(request.RequestFriendsList));
			if (_friendList != null && _friendList.Result != null)
			{
				UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.FacebookFriendCountUpdatedEvent(_friendList.Result.Count));
			}
		}
	}

	/// <summary>
	/// Waits for AvatarImageManager to refresh every friend avatar before marking pictures ready
	/// and raising OnPictureDownloaded; a null list does nothing.
	/// </summary>
	private IEnumerator GetFacebookProfilePic(MirrorsPlayer.FriendsList friendsList = null)
	{
		if (friendsList != null)
		{
			yield return StartCoroutine(AvatarImageManager.Instance.CoroutineRefreshFriends(friendsList));
			_isPictureDownloaded = true;
			if (this.OnPictureDownloaded != null)
			{
				this.OnPictureDownloaded(true);
			}
		}
	}

	/// <summary>
	/// Starts the download coroutine; the renderer's main texture is set when the download
	/// finishes.
	/// </summary>
	public void GetFacebookPictureIntoTexture(string avatarUrl, ref Renderer renderer)
	{
		StartCoroutine(GetFBUserPicture(avatarUrl, renderer));
	}

	private IEnumerator GetFBUserPicture(string avatarUrl, Renderer renderer)
	{
		WWW download = new WWW(avatarUrl);
		Texture2D texture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
		yield return download;
		download.LoadImageIntoTexture(texture);
		// Unity substitutes an 8x8 image when the data cannot be decoded, so that size is taken as
		// a failed download and the default picture is used.
		if (texture.height == 8 && texture.width == 8)
		{
			texture = DefaultFacebookPicture;
		}
		renderer.material.mainTexture = texture;
		if (OnFacebookPictureLoadedIntoTexture != null)
		{
			OnFacebookPictureLoadedIntoTexture(texture);
		}
	}

	/// <summary>
	/// Dirty flags are cleared only when the batch succeeds. The guard is lifted either way, so a
	/// later call can try again.
	/// </summary>
	private void OnUploadAllScoreCompleted(RequestResult result, PostMassScoreRequest request)
	{
		if (result == RequestResult.Succeeded)
		{
			HomePlayerProfile.Progression.ClearAllDirtyScore();
		}
		_isUpdatingUploadingScore = false;
	}

	/// <summary>
	/// Builds the social leaderboard shown to the player and, if the player has just moved up,
	/// notifies the friend they overtook. The response id counts responses, so it matches the
	/// RequestLeaderboard id only when answers arrive in order. With no listeners, only the timing
	/// is logged and the score pair is reset.
	/// </summary>
	private void OnRequestLeaderboard(RequestResult result, FetchLeaderboardRequest request)
	{
		int elapsedSeconds = (int)(Time.time - _timeBeforeFetchLeaderboards);
		if (request != null && result != RequestResult.Succeeded && request.ResponseBody.ContainsKey("ErrorCode"))
		{
			if (request.ResponseBody["ErrorCode"].ToString() == "ServerTimeOut")
			{
				UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:FetchLeaderboards:ServerTimeout:" + elapsedSeconds + "seconds"));
			}
			else if (request.ResponseBody["ErrorCode"].ToString() == "ServerError")
			{
				UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:FetchLeaderboards:ServerError:" + elapsedSeconds + "seconds"));
			}
		}
		else if (elapsedSeconds >= (ConfigPattern<MirrorsConfig, UnityMirrorsConfig>.Instance.Config as MirrorsConfig).SlowSucceedTreshold)
		{
			UnityService<AnalyticsService>.Instance.LogEvent(new MirrorsAnalytics.MirrorsNamedEvent("Mirrors:FetchLeaderboards:SucceededSlowly:" + elapsedSeconds + "seconds"));
		}
		int responseID = _leaderboardIDRequestCurrent++;
		if (this.OnLeaderboardRequest != null)
		{
			// A missing leaderboard or player entry is replaced by an empty one. A missing player
			// becomes a default online player, given the active cached player's id and name when
			// one exists, so the player always appears.
			MirrorsPlayer.Leaderboard leaderboard = ((request.ResponseLeaderboard != null) ? request.ResponseLeaderboard : new MirrorsPlayer.Leaderboard());
			MirrorsPlayer.LeaderboardEntry playerEntry = leaderboard.PlayerScore;
			if (playerEntry == null)
			{
				playerEntry = new MirrorsPlayer.LeaderboardEntry();
			}
			if (playerEntry.Player == null)
			{
				playerEntry.Player = new MirrorsPlayer.Player();
				playerEntry.Player.IsDefaultPlayer = true;
				playerEntry.Player.IsOnlinePlayer = true;
				if (MirrorsCache.Instance.ActivePlayer != null)
				{
					playerEntry.Player.Id = MirrorsCache.Instance.ActivePlayer.Id;
					playerEntry.Player.Name = MirrorsCache.Instance.ActivePlayer.Name;
				}
			}
			leaderboard.PlayerScore = playerEntry;
			// Set before ranking; the ranking loop below assigns the real rank, because the player
			// entry is always in the merged list.
			playerEntry.Rank = 9999;
			// The locally stored best wins when it is higher than the server value, so an unsent
			// score still shows.
			int localBestScore = 0;
			if (GameFlowManager.Instance.SelectedLevel.isMiniMapLevel)
			{
				localBestScore = HomePlayerProfile.Progression.GetMiniMapScores((GameFlowManager.Instance.SelectedLevel as Level).LevelNumber);
			}
			else
			{
				localBestScore = HomePlayerProfile.Progression.GetLevelBestScore(request.LeaderboardName.ToInt());
			}
			if (localBestScore > playerEntry.Value)
			{
				playerEntry.Value = localBestScore;
			}
			// When the stored value already exceeds the new score, the upload did not raise the
			// player's best, and the beaten-friend check is turned off.
			if (playerEntry.Value > _newHighScore)
			{
				_lastHighScore = (_newHighScore = -1);
			}
			// Merges the server items behind the player entry by player id, keeping the higher
			// value for duplicates; items with no player or an empty id are dropped.
			List<MirrorsPlayer.LeaderboardEntry> mergedEntries = new List<MirrorsPlayer.LeaderboardEntry>();
			mergedEntries.Add(playerEntry);
			if (leaderboard.Items != null)
			{
				for (int i = 0; i < leaderboard.Items.Count; i++)
				{
					if (leaderboard.Items[i] == null || leaderboard.Items[i].Player == null)
					{
						continue;
					}
					string id = leaderboard.Items[i].Player.Id;
					if (string.IsNullOrEmpty(id))
					{
						continue;
					}
					int existingIndex = -1;
					for (int j = 0; j < mergedEntries.Count; j++)
					{
						if (id == mergedEntries[j].Player.Id)
						{
							existingIndex = j;
							break;
						}
					}
					if (existingIndex == -1)
					{
						mergedEntries.Add(leaderboard.Items[i]);
					}
					else if (mergedEntries[existingIndex].Value < leaderboard.Items[i].Value)
					{
						mergedEntries[existingIndex].Value = leaderboard.Items[i].Value;
					}
				}
			}
			// Selection sort by value, highest first: each pass moves the largest remaining entry
			// and nulls its slot. Equal values keep list order, so the player entry comes before
			// others with the same score.
			List<MirrorsPlayer.LeaderboardEntry> sortedEntries = new List<MirrorsPlayer.LeaderboardEntry>(mergedEntries.Count);
			for (int pass = 0; pass < mergedEntries.Count; pass++)
			{
				int highestValue = int.MinValue;
				int highestIndex = -1;
				for (int i = 0; i < mergedEntries.Count; i++)
				{
					if (mergedEntries[i] != null && mergedEntries[i].Value > highestValue)
					{
						highestValue = mergedEntries[i].Value;
						highestIndex = i;
					}
				}
				if (highestIndex >= 0)
				{
					sortedEntries.Add(mergedEntries[highestIndex]);
					mergedEntries[highestIndex] = null;
				}
			}
			// Competition ranking: equal values share a rank, and the next distinct value skips
			// the tied places. Values 500, 300, 300, 100 get ranks 1, 2, 2, 4.
			int previousValue = int.MaxValue;
			int rank = 0;
			int tiedCount = 0;
			for (int i = 0; i < sortedEntries.Count; i++)
			{
				if (sortedEntries[i].Value != previousValue)
				{
					rank = rank + tiedCount + 1;
					tiedCount = 0;
				}
				else
				{
					tiedCount++;
				}
				sortedEntries[i].Rank = rank;
				previousValue = sortedEntries[i].Value;
			}
			leaderboard.Items = sortedEntries;
			// Keeps only the ten best entries.
			if (leaderboard.Items.Count >= MAX_LeaderboardEntry)
			{
				leaderboard.Items = leaderboard.Items.GetRange(0, MAX_LeaderboardEntry);
			}
			// Runs only when the uploaded score improved on the old best and the player ranks in
			// the top nine. Rank minus one is never past the player's index, since rank counts
			// only strictly higher entries, so the scan from there finds the player.
			if (_lastHighScore < _newHighScore && _newHighScore > 0 && playerEntry.Rank < 10)
			{
				MirrorsPlayer.LeaderboardEntry beatenEntry = null;
				for (int i = playerEntry.Rank - 1; i < leaderboard.Items.Count; i++)
				{
					if (leaderboard.Items[i] == playerEntry)
					{
						// The entry just below the player counts as overtaken if its value exceeds
						// the old best. Example: old best 200, new 350, list 400, 350 (player),
						// 300; the 300 player is notified with the leaderboard name.
						if (i + 1 < leaderboard.Items.Count && leaderboard.Items[i + 1].Value > _lastHighScore)
						{
							beatenEntry = leaderboard.Items[i + 1];
							SendPushNotifToPlayer(beatenEntry, "PushNotification_HighScoreBeatenText_", "PushNotification_HighScoreBeatenTitle_", request.LeaderboardName);
						}
						break;
					}
				}
			}
			// The pair is reset after every response, so a later fetch cannot send the
			// notification again.
			_lastHighScore = (_newHighScore = -1);
			this.OnLeaderboardRequest(true, responseID, leaderboard);
		}
		_lastHighScore = (_newHighScore = -1);
	}

	/// <summary>
	/// Sends the overtaken notification only when both text keys are non-empty and that player is
	/// in the stored friend list.
	/// </summary>
	private void SendPushNotifToPlayer(MirrorsPlayer.LeaderboardEntry leaderboardEntry, string message, string title, params string[] args)
	{
		if (string.IsNullOrEmpty(message) || string.IsNullOrEmpty(title))
		{
			return;
		}
		MirrorsPlayer.PushdPayload payload = new MirrorsPlayer.PushdPayload(message, title, string.Empty, args)
		{
			NotificationId = kScoreBeatenNotificationId,
			SummaryMode = true
		};
		if (_friendList == null || _friendList.Result == null || _friendList.Result.Count <= 0)
		{
			return;
		}
		List<string> friendIds = new List<string>();
		if (_friendList.Result.Exists((MirrorsPlayer.Friend x) => x.Id == leaderboardEntry.Player.Id))
		{
			friendIds.Add(leaderboardEntry.Player.Id);
		}
		else
		{
			return;
		}
		PushDirectNotif(new MirrorsPlayer.PushDirectNotification
		{
			Payload = payload,
			FriendsList = friendIds
		});
	}

	/// <summary>
	/// Registers this device for pushes with the given registration id; nothing is sent when
	/// SetupSubscriber returns null.
	/// </summary>
	public void SubscribeSelf(string registrationId)
	{
		MirrorsPlayer.Subscriber subscriber = SetupSubscriber(MirrorsCache.Instance.LoginUserId, registrationId);
		if (subscriber != null)
		{
			RegisterSubscriber(subscriber);
		}
	}

	public void SubscribeSelf()
	{
		MirrorsPlayer.Subscriber subscriber = SetupSubscriber(MirrorsCache.Instance.LoginUserId);
		if (subscriber != null)
		{
			RegisterSubscriber(subscriber);
		}
	}

	/// <summary>
	/// Sends one summary notification to every id in the stored friend list; nothing is sent
	/// without friends or without both text keys.
	/// </summary>
	public void NotifyAllFriends(string message, string title, params string[] args)
	{
		if (_friendList != null && _friendList.Result != null && _friendList.Result.Count > 0 && !string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(title))
		{
			MirrorsPlayer.PushdPayload payload = new MirrorsPlayer.PushdPayload(message, title, string.Empty, args)
			{
				NotificationId = kNewFriendNotificationId,
				SummaryMode = true
			};
			List<string> friendIds = new List<string>();
			for (int i = 0; i < _friendList.Result.Count; i++)
			{
				friendIds.Add(_friendList.Result[i].Id);
			}
			PushDirectNotif(new MirrorsPlayer.PushDirectNotification
			{
				Payload = payload,
				FriendsList = friendIds
			});
		}
	}

	/// <summary>
	/// Picks the push protocol from the device model prefix and fills in the language and token.
	/// Returns null when registrationId is empty, so a subscriber without a token is never
	/// registered.
	/// </summary>
	private MirrorsPlayer.Subscriber SetupSubscriber(string Id, string registrationId = "")
	{
		MirrorsPlayer.Subscriber subscriber = new MirrorsPlayer.Subscriber();
		subscriber.Id = Id;
		subscriber.Lang = SellariaLocalization.Instance.GetLocaleCode();
		if (SystemInfo.deviceModel.StartsWith("Amazon"))
		{
			subscriber.Proto = "adm";
		}
		else
		{
			subscriber.Proto = "gcm";
		}
		if (!string.IsNullOrEmpty(registrationId))
		{
			subscriber.Token = registrationId;
		}
		else
		{
			return null;
		}
		return subscriber;
	}

	private void RegisterSubscriber(MirrorsPlayer.Subscriber subscriber)
	{
		RegisterSubscriberRequest registerSubscriberRequest = new RegisterSubscriberRequest();
		registerSubscriberRequest.SetupRequest(subscriber);
		registerSubscriberRequest.OnCompleted += OnRegistrationCompleted;
		UnityService<MirrorsManager>.Instance.Commit(registerSubscriberRequest);
	}

	/// <summary>
	/// On success keeps the server's subscriber, or an empty one when none came back.
	/// </summary>
	private void OnRegistrationCompleted(RequestResult result, RegisterSubscriberRequest request)
	{
		if (result == RequestResult.Succeeded)
		{
			_isRegisteredAsSubscriber = true;
			_subscriber = ((request.ResponseSubscriber != null) ? request.ResponseSubscriber : new MirrorsPlayer.Subscriber());
		}
	}

	public void UpdateSubscriber(MirrorsPlayer.Subscriber subscriber)
	{
		UpdateSubscriberRequest updateSubscriberRequest = new UpdateSubscriberRequest();
		updateSubscriberRequest.SetupRequest(subscriber);
		updateSubscriberRequest.OnCompleted += OnRequestUpdatedSubscriber;
		UnityService<MirrorsManager>.Instance.Commit(updateSubscriberRequest);
	}

	private void OnRequestUpdatedSubscriber(RequestResult result, UpdateSubscriberRequest request)
	{
	}

	private void SubscribePlayerToEvent(MirrorsPlayer.Subscriber subscriber, string eventName, bool ignoreMsg = false)
	{
		SubscribeToEventRequest subscribeToEventRequest = new SubscribeToEventRequest();
		subscribeToEventRequest.SetupRequest(subscriber, eventName, ignoreMsg);
		subscribeToEventRequest.OnCompleted += OnRequestSubscribedToEvent;
		UnityService<MirrorsManager>.Instance.Commit(subscribeToEventRequest);
	}

	private void OnRequestSubscribedToEvent(RequestResult result, SubscribeToEventRequest request)
	{
		if (result == RequestResult.Succeeded)
		{
			_isSubscribedToEvent = true;
		}
	}

	private void PushEvent(string eventName, MirrorsPlayer.PushdPayload payload)
	{
		PushEventRequest pushEventRequest = new PushEventRequest();
		pushEventRequest.SetupRequest(eventName, payload);
		pushEventRequest.OnCompleted += OnPushEventCompleted;
		UnityService<MirrorsManager>.Instance.Commit(pushEventRequest);
	}

	/// <summary>
	/// A successful event push resets both subscription flags and drops the stored subscriber.
	/// </summary>
	private void OnPushEventCompleted(RequestResult result, PushEventRequest request)
	{
		if (result == RequestResult.Succeeded)
		{
			_isSubscribedToEvent = false;
			_isRegisteredAsSubscriber = false;
			_subscriber = null;
		}
	}

	public void PushDirectNotif(MirrorsPlayer.PushDirectNotification notif)
	{
		PushDirectNotifRequest pushDirectNotifRequest = new PushDirectNotifRequest();
		pushDirectNotifRequest.SetupRequest(notif);
		pushDirectNotifRequest.OnCompleted += OnPushDirectNotifCompleted;
		UnityService<MirrorsManager>.Instance.Commit(pushDirectNotifRequest);
	}

	private void OnPushDirectNotifCompleted(RequestResult result, PushDirectNotifRequest request)
	{
	}

	/// <summary>
	/// Looks in the Graph permissions for a granted publish_actions entry. When it is present the
	/// score is published directly; otherwise publish permission is requested first, and a login
	/// error reports (false, false). The second callback argument is always false.
	/// </summary>
	public void PostOpenGraphHighscoreToWall(int highscore, string levelName, System.Action<bool, bool> callback)
	{
		Facebook.Unity.FB.API("/me/permissions", HttpMethod.GET, delegate(IGraphResult permissionsResult)
		{
			bool hasPublishPermission = false;
			Dictionary<string, object> responseData = Json.Deserialize(permissionsResult.RawResult) as Dictionary<string, object>;
			if (responseData.ContainsKey("data") && responseData["data"] is List<object> entries)
			{
				foreach (object current in entries)
				{
					Dictionary<string, object> permissionEntry = current as Dictionary<string, object>;
					if (permissionEntry != null && (string)permissionEntry["permission"] == "publish_actions" && (string)permissionEntry["status"] == "granted")
					{
						hasPublishPermission = true;
						break;
					}
				}
			}
			if (hasPublishPermission)
			{
				PublishOpenGraphHighscores(highscore, levelName, callback);
			}
			else
			{
				List<string> permissions = new List<string> { "publish_actions" };
				Facebook.Unity.FB.LogInWithPublishPermissions(permissions, delegate(ILoginResult result)
				{
					if (result.Error != null)
					{
						callback(arg1: false, arg2: false);
					}
					else
					{
						PublishOpenGraphHighscores(highscore, levelName, callback);
					}
				});
			}
		});
	}

	/// <summary>
	/// Posts the custom highscore action with the first word of the active player's name, the score
	/// and the level; the callback's first argument is true when the Graph call returned no error.
	/// </summary>
	private void PublishOpenGraphHighscores(int highscore, string levelName, System.Action<bool, bool> callback)
	{
		Dictionary<string, string> query = new Dictionary<string, string>
		{
			{
				"player_name",
				MirrorsCache.Instance.ActivePlayerName.Split(' ')[0]
			},
			{
				"highscore_number",
				highscore.ToString()
			},
			{ "highscore_level", levelName },
			{ "highscore", "OG_HIGHSCORE_OBJECT_ID_PLACEHOLDER" },
			{ "fb:explicitly_shared", "true" }
		};
		Facebook.Unity.FB.API("me/homebooviepop:new_highscore", HttpMethod.POST, delegate(IGraphResult result)
		{
			Debug.Log(result.Error);
			Debug.Log(result.RawResult);
			callback(result.Error == null, arg2: false);
		}, query);
	}
}

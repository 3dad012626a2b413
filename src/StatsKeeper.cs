/*
 * Updates the player profile's session stats at each game-session start, and again after any
 * resume from a pause of at least NewSessionInterval seconds. A session start bumps the count,
 * stores the language and handles the first Facebook login. It also flags the give-life popup and
 * shifts the session and week start ticks. Awake publishes the instance, and OnEnable subscribes
 * to the platform and game-flow managers, so their instances must already exist by then.
 */
using UnityEngine;

public class StatsKeeper : MonoBehaviour
{
    private static StatsKeeper sInstance;
    public static StatsKeeper Instance { get { return sInstance; } }

    /// <summary>
    /// This is the pause length in seconds after which a resume counts as a new session.
    /// </summary>
    public int NewSessionInterval = 60;
    private System.DateTime _lastPauseTime;

    private void Awake()
    {
        sInstance = this;
    }

    private void OnEnable()
    {
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess += OnGamePlatformAuthenticatePlayerSuccess;
        GameFlowManager.Instance.OnGameSessionStarted += OnGameSessionStarted;
    }

    private void OnGameSessionStarted()
    {
        HomePlayerProfile.Stats.IncrementSessionCount();

        HomePlayerProfile.SocialMap.Language = SellariaLocalization.Instance.CurrentLanguage;

        if(HomePlayerProfile.Progression.FirstTimeLoggingToFacebook)
        {
            HomePlayerProfile.Progression.FirstTimeLoggingToFacebook = false;
            GameFlowManager.Instance.ShowGiveLifePopup = true;

            ServerCommandManager.Instance.DownloadFriendList();
            ServerCommandManager.Instance.NotifyAllFriends("PushNotification_FriendJustJoinedText_", "PushNotification_FriendJustJoinedTitle_", new string[] { MirrorsCache.Instance.ActivePlayerName });
        }

        System.DateTime currentSessionDate = System.DateTime.UtcNow;
        System.DateTime lastSessionDate = new System.DateTime(HomePlayerProfile.Stats.ThisSessionStartedTicks);
        // ThisSessionStartedTicks still holds the previous start at this point. A gap of more than
        // one day but less than three days flags the popup: 36 hours qualifies, while 80 hours
        // does not.
        if (currentSessionDate > lastSessionDate.AddDays(1) && currentSessionDate < lastSessionDate.AddDays(3))
        {
            GameFlowManager.Instance.ShowGiveLifePopup = true;
        }

        // The two values shift along: the previous session's start becomes the "last" start.
        HomePlayerProfile.Stats.LastSessionStartedTicks = HomePlayerProfile.Stats.ThisSessionStartedTicks;
        HomePlayerProfile.Stats.ThisSessionStartedTicks = currentSessionDate.Ticks;

        System.DateTime weekCheckDate = currentSessionDate;
        System.DateTime lastWeekCheckDate = new System.DateTime(HomePlayerProfile.Stats.ThisWeekStartedTicks);
        // Once more than seven days have passed since the stored week start, the week restarts
        // from now and the weekly give-lives popup counter is reset.
        if (weekCheckDate > lastWeekCheckDate.AddDays(7))
        {
            HomePlayerProfile.Stats.ThisWeekStartedTicks = currentSessionDate.Ticks;
            HomePlayerProfile.LifeGifting.ResetGiveLivesPopupShownThisWeekCounter();
        }
    }

    private void OnGamePlatformAuthenticatePlayerSuccess()
    {
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.GamePlatformLoginCompletedEvent());
        AppPersistentData.General.LoggedToGamePlatformOnce = true;
    }

    private void OnApplicationPause(bool paused)
    {
        if(paused)
        {
            _lastPauseTime = System.DateTime.UtcNow;
        }
        else
        {
            // Only resumes during a started session can begin a new one.
            if(GameFlowManager.Instance.IsGameSessionStarted)
            {
                // _lastPauseTime comes from UtcNow, so the conversion leaves it unchanged. With
                // the default interval of 60, a 90 s pause starts a new session.
                double time = (System.DateTime.UtcNow - _lastPauseTime.ToUniversalTime()).TotalSeconds;
                if(time >= NewSessionInterval)
                {
                    OnGameSessionStarted();
                }
            }
        }

    }
}

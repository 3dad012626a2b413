/*
 * Tracks the gate that stands between worlds, storing its state in the player profile. When the
 * reached level lies in a different world from the level before it, that world's gate is
 * triggered, at most once per gate id, with an auto-unlock time days ahead. At each game session
 * start and on resume from pause, a gate past that time unlocks itself. Unlocking clears the gate
 * data, cancels its notifications, and queues an end-game reward once the map's last level is
 * complete. A/B testing data can override the Facebook id, the unlock delay and the reward.
 */
using System;
using UnityEngine;

public class ProgressionGateManager : MonoBehaviour
{
    /// <summary>
    /// Cancelled again when the gate unlocks.
    /// </summary>
    public const string kProgressionGateNotificationId = "ProgressionGateNotification";

    public string ProgressionGateKeyFacebookIdDefault;

    /// <summary>
    /// Set in Awake, so it stays null until then, and the last instance to wake replaces any
    /// earlier one.
    /// </summary>
    private static ProgressionGateManager _sInstance;

    public static ProgressionGateManager Instance
    {
        get { return _sInstance; }
    }

    public bool LastGateUnlockedWithSlushious { get; set; }

    public string ProgressionGateKeyFacebookId
    {
        get
        {
            // An empty or null override falls back to the inspector default.
            if (!string.IsNullOrEmpty(Database.Instance.ABTestingData.ProgressionGateKeyFacebookIdOverride))
            {
                return Database.Instance.ABTestingData.ProgressionGateKeyFacebookIdOverride;
            }

            return ProgressionGateKeyFacebookIdDefault;
        }
    }

    public int AutoUnlockTimeInDays
    {
        get
        {
            // -1 means no override and gives the default of six days.
            if (Database.Instance.ABTestingData.SlushiousAutoUnlockTimeInDaysOverride != -1)
            {
                return Database.Instance.ABTestingData.SlushiousAutoUnlockTimeInDaysOverride;
            }

            return 6;
        }
    }

    public int EndGameRewardIndex
    {
        get
        {
            // FindIndex gives -1 when no givable has the id; UnlockCurrentProgressionGate then
            // gives no end game reward.
            if (!string.IsNullOrEmpty(Database.Instance.ABTestingData.EndGameRewardOverride))
            {
                return Database.Instance.RewardablesData.Givables.FindIndex(g => g.Id == Database.Instance.ABTestingData.EndGameRewardOverride);
            }
            return Database.Instance.RewardablesData.Givables.FindIndex(g => g.Id == "CoinsX1");
        }
    }

	private void Awake()
    {
        _sInstance = this;
	}

    private void Start()
    {
        GameFlowManager.Instance.OnGameSessionStarted += OnGameSessionStarted;
    }

    private void OnGameSessionStarted()
    {
        // Triggering runs first: it does nothing while a gate is already active, and a new gate's
        // unlock time normally lies days ahead, so the auto-unlock acts only on an older gate that
        // has expired.
        TriggerNewGateIfNeeded();
        AutoUnlockGateIfNeeded();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Only on resume (pauseStatus false) during a started session; the start of a session is
        // handled by OnGameSessionStarted.
        if (GameFlowManager.Instance.IsGameSessionStarted && !pauseStatus)
        {
            Instance.AutoUnlockGateIfNeeded();
        }
    }

    public bool VerifyIfGateShouldBeUnlocked()
    {
        bool isUnlocked = true;
        // The loop covers only answer index 0, so receiving that one answer is enough.
        for (int i = 0; i < 1; i++)
        {
            if (!HomePlayerProfile.Progression.IsAnswerReceived(i))
            {
                isUnlocked = false;
                break;
            }
        }
        return isUnlocked;
    }

    public void UnlockCurrentProgressionGate(bool unlockedWithSlushious = false)
    {
        // Saved before the id is emptied below, so AutoUnlockGateIfNeeded can log it afterwards.
        GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession = HomePlayerProfile.Progression.ProgressionGateId;

        HomePlayerProfile.Progression.ProgressionGate = false;
        HomePlayerProfile.Progression.ClearProgressionGateAnswers();
        HomePlayerProfile.Progression.ClearSlushiousChallengesData();
        LastGateUnlockedWithSlushious = unlockedWithSlushious;
        HomePlayerProfile.Progression.ProgressionGateId = string.Empty;

        HomeLocalNotificationManager.Instance.CancelNotification(kProgressionGateNotificationId);
        HomeLocalNotificationManager.Instance.CancelNotification("ProgressionGateNotification_NextChallenge");

        if (HomePlayerProfile.Progression.GetLevelIsCompleted(WorldMap.Instance.MaxLevel, true))
        {
            GameFlowManager.Instance.ReachedEndGame = true;
            // On end game this is emptied again, so an auto-unlock then logs an empty gate id.
            GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession = string.Empty;
            HomePlayerProfile.Progression.WaitingNextWorld = true;
            int endGameRewardIndex = EndGameRewardIndex;
            // A negative index means no givable matched the id, so no reward is queued.
            if (endGameRewardIndex >= 0)
            {
                RewardablesData.GivableItem givableItem = Database.Instance.RewardablesData.Givables[endGameRewardIndex];
                RewardFeedBackManager.Instance.EnqueuePendingFeedback(givableItem);
            }
        }

        // The map screen may not exist, in which case the animation is skipped.
        if (MapScreen.Instance != null)
        {
            MapScreen.Instance.StartProgressionAnimation();
        }
    }

    public void TriggerProgressionGate(string progressionGateId)
    {
        // Each gate id is handled once; later calls with the same id change nothing.
        if (!HomePlayerProfile.Progression.ProgressionGateWasAlreadyTriggered(progressionGateId))
        {
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.GateReached(progressionGateId));

            HomePlayerProfile.Progression.ProgressionGate = true;

            HomePlayerProfile.Progression.ProgressionGateId = progressionGateId;
            // Stored in UTC: triggered now with the default, it unlocks once UtcNow passes now
            // plus 6 days.
            HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime = DateTime.UtcNow.AddDays(AutoUnlockTimeInDays);
            HomePlayerProfile.Progression.AddTriggeredProgressionGate(progressionGateId);
            HomePlayerProfile.Progression.SetSlushiousChallengeReached(0);

            if (MapScreen.Instance != null)
            {
                ProgressionGateMapElement mapElement = MapScreen.Instance.GetGateMapElement(progressionGateId);
                if (mapElement != null)
                {
                    mapElement.ShowGateOnMap();
                }
            }

            HomeLocalNotificationManager.Instance.UpdateProgressionGateAutoUnlockNotification();
        }
    }

    public void TriggerNewGateIfNeeded()
    {
        // Requiring more than 1 keeps LevelReached - 1 at level 1 or above.
        if (!HomePlayerProfile.Progression.ProgressionGate && HomePlayerProfile.Progression.LevelReached > 1)
        {
            Level levelReached = WorldMap.Instance.GetLevelByNumber(HomePlayerProfile.Progression.LevelReached);
            Level lastCompletedLevel = WorldMap.Instance.GetLevelByNumber(HomePlayerProfile.Progression.LevelReached - 1);

            // For example, last completed level 20 in world 1 and reached level 21 in world 2
            // trigger world 1's gate.
            if (levelReached != null && lastCompletedLevel != null && levelReached.WorldNumber != lastCompletedLevel.WorldNumber)
            {
                WorldMap.World world = WorldMap.Instance.GetWorld(lastCompletedLevel.WorldNumber);

                if (world != null && world.Gate != null && !string.IsNullOrEmpty(world.Gate.Id) && !HomePlayerProfile.Progression.ProgressionGateWasAlreadyTriggered(world.Gate.Id))
                {
                    TriggerProgressionGate(world.Gate.Id);
                }
            }
        }
    }

    public void AutoUnlockGateIfNeeded()
    {
        // Strictly later than the stored time; equal times do not unlock.
        if (HomePlayerProfile.Progression.ProgressionGate &&
            DateTime.UtcNow > HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime)
        {
            UnlockCurrentProgressionGate();
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.GateUnlocked(GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession, Analytics.GateUnlocked.Vias.AutoUnlock));
        }
    }
}

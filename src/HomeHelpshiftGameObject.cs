/*
 * Game-specific callback target for the Helpshift manager. It decides from an A/B testing feature
 * flag whether support is enabled, sends Android push messages whose origin is "helpshift" to the
 * manager, and supplies the device token from GCM registration. It also receives the SDK's
 * notification-count and session-ended callbacks and forwards them to HelpshiftManager.Instance.
 * On updateMetaData it builds a dictionary of player state from the profile, economy and service
 * singletons and hands it to the SDK.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HomeHelpshiftGameObject : BaseHelpshiftGameObject
{
	private void Awake()
	{
		iOS_HandlePushNotifications();
	}

	private void Start()
	{
		// The subscription is made only here, so if the GCM singleton is null at Start this object
		// never receives its messages.
		if (GCMPushNotification.Instance != null)
		{
			GCMPushNotification.Instance.OnMessage += Android_OnMessage;
		}
	}

	private void OnDestroy()
	{
        // Unsubscribes the Android_OnMessage handler that Start subscribed.
        if(GCMPushNotification.Instance != null)
        {
		    GCMPushNotification.Instance.OnMessage -= Android_OnMessage;
        }
	}

	#region monobehaviour callbacks
	private void OnApplicationPause()
	{
		iOS_HandlePushNotifications();
	}
	#endregion
	
	#region iOS related methods
	private void iOS_HandlePushNotifications()
	{
	}
	#endregion
	
	#region Android related methods
	private void Android_OnMessage(Dictionary<string, object> message)
	{
		object origin;
		// Only messages whose origin, as a string, is exactly "helpshift" are handled. Such a
		// message must also carry issue_id, because the dictionary indexer throws
		// KeyNotFoundException for a missing key.
		if (message.TryGetValue("origin", out origin) && origin != null && origin.ToString() == "helpshift")
		{
			HelpshiftManager.Instance.HandlePushNotification(message["issue_id"].ToString());
		}
	}
	#endregion
	
	#region overrides
	/// <summary>
	/// The SDK delivers the count as a string, which the ToInt extension converts before the event
	/// fires; if the manager is gone the count is dropped.
	/// </summary>
	override public void didReceiveNotificationCount(string count)
	{
		base.didReceiveNotificationCount(count);
		if (HelpshiftManager.Instance == null)
		{
			return;
		}
		HelpshiftManager.Instance.InternalTriggerAsyncNotificationCountCallbacks(count.ToInt());
	}
	
	/// <summary>
	/// Passes the SDK's session-end callback to the manager, which restores music and raises
	/// OnHelpshiftSessionEnded.
	/// </summary>
	override public void helpshiftSessionEnded(string noop)
	{
		base.helpshiftSessionEnded(noop);

		HelpshiftManager.Instance.InternalTriggerHelpshiftSessionEndedCallbacks();
	}
	
	override public void updateMetaData()
    {
        if (HelpshiftManager.Instance == null)
        {
            return;
        }
        
        // Keys are readable labels passed as they stand to the SDK; values mix strings, numbers
        // and a DateTime, all stored as objects.
        Dictionary<string, object> metaDataMap = new Dictionary<string, object>();
        metaDataMap["Device Id"] = SystemInfo.deviceUniqueIdentifier;
        metaDataMap["Reached Level"] = HomePlayerProfile.SocialMap.ReachedLevel;
        metaDataMap["Progression Gate"] = FormatProgressionGateInfo();
        metaDataMap["Money Spent (Delivered products)"] = HomePlayerProfile.Stats.TotalMoneySpent;
        metaDataMap["Coins"] = HomePlayerProfile.Player.VirtualCurrency;

        metaDataMap["Lives"] = FormatLives();
        metaDataMap["Characters Unlocked"] = FormatCharactersUnlocked();
        metaDataMap["Selected Character"] = GameFlowManager.Instance.SelectedCharacter;
        metaDataMap["Powerup 1"] = FormatPowerupStatus("Rainbowfy");
        metaDataMap["Powerup 2"] = FormatPowerupStatus("CrossClear");
        metaDataMap["Powerup 3"] = FormatPowerupStatus("MagneticPowerup");
        metaDataMap["Oh Special Move"] = FormatSpecialMoveStatus("GravityGizmo");
        metaDataMap["Tip Special Move"] = FormatSpecialMoveStatus("MusicalMixUp");
        metaDataMap["Smek Special Move"] = FormatSpecialMoveStatus("ShushStick");
        metaDataMap["Logged in Facebook"] = ServerCommandManager.Instance.IsLoggedInFacebook() ? "YES":"NO";
		metaDataMap["Minor"] = AppPersistentData.General.IsAgeMinor ? "YES":"NO";

		metaDataMap["Date UTC"] = DateTime.UtcNow;
	
        metaDataMap["NewLifeTimerStart"] = HomePlayerProfile.Player.NewLifeTimerStart;

		// The Swrve user id is added only when both the service and its SDK exist, so otherwise
		// the key is absent rather than holding null.
		if (SwrveService.Instance != null && SwrveService.Instance.SDK != null)
		{
			metaDataMap["Swrve UserId"] = SwrveService.Instance.SDK.UserId;	
		}
        
        HelpshiftManager.Instance.Support.updateMetaData(metaDataMap);
    }
	
    /// <summary>
    /// Read on every CheckInstall, so switching the feature flag off at runtime turns later manager
    /// calls into no-ops.
    /// </summary>
    override public bool IsEnabled()
    {
        // never even call the support
        return Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.Helpshift);
    }

    void Update()
    {
    }

    /// <summary>
    /// If GCM is already registered, the current id goes straight to the SDK. Otherwise
    /// Android_OnRegister is subscribed and registration started, so the token arrives later. With
    /// no GCM instance nothing is registered.
    /// </summary>
    override public void RegisterDeviceToken()
    {
        if (GCMPushNotification.Instance == null)
        {
            return;
        }

        if (GCMPushNotification.Instance.IsRegistered())
        {
            HelpshiftManager.Instance.Support.registerDeviceToken(GCMPushNotification.Instance.GetRegistrationId());
        }
        else
        {
            GCMPushNotification.Instance.OnRegister += Android_OnRegister;
            GCMPushNotification.Instance.RegisterToGCM();
        }
    }

    void Android_OnRegister(string registrationId)
    {
        // Unsubscribes itself so one subscription handles a single registration result, then
        // passes the id to the SDK.
        GCMPushNotification.Instance.OnRegister -= Android_OnRegister;

        HelpshiftManager.Instance.Support.registerDeviceToken(registrationId);        
    }
	
    string FormatSpecialMoveStatus(string id)
    {
        if (!HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(id))
        {
            return "Locked";
        }
        float boovMoveRatio = HomePlayerProfile.BoovMoves.GetBoovMoveRatio(id);
        // Percent format with up to two decimals; a ratio of 0.456 gives "Unlocked - Filled at
        // 45.6%".
        return String.Format("Unlocked - Filled at {0:0.##%}", boovMoveRatio);
    }

    string FormatPowerupStatus(string id)
    {
        if (!HomePlayerProfile.Powerup.IsPowerUpUnlocked(id))
        {
            return "Locked";
        }
        int powerUpCount = HomePlayerProfile.Powerup.GetPowerUpCount(id);
        return "Unlocked Count: " + powerUpCount;
    }

    string FormatCharactersUnlocked()
    {
        System.Text.StringBuilder sb  = new System.Text.StringBuilder();

        // Joins unlocked names in kAvailableCharacters order with ", " between them, so two
        // unlocked give "A, B"; if none is unlocked the result is an empty string.
        foreach (string character in Character.kAvailableCharacters)
        {
	          if (HomePlayerProfile.Characters.IsCharacterUnlocked(character))
	          {
		            if (sb.Length > 0)
		            {
			              sb.Append(", ");
		            }
		            sb.Append(character);
	          }
        }

        return sb.ToString();
    }

    string FormatLives()
    {
        // At full lives this gives e.g. "5/5". Otherwise the time to the next life is appended: 3
        // of 5 with 4 min 7 s left gives "3/5 (new one in 04:07)". Only Minutes and Seconds are
        // used, so any hours are not shown.
        if (HomePlayerProfile.Player.Lives == HomePlayerProfile.Player.MaxLives)
        {
            return HomePlayerProfile.Player.Lives + "/" + HomePlayerProfile.Player.MaxLives;
        }

        TimeSpan fullRechargeTime = LifeSystem.Instance.TimeLeftBeforeNextLife;
        return HomePlayerProfile.Player.Lives + "/" + HomePlayerProfile.Player.MaxLives + " (new one in " + String.Format("{0:D2}:{1:D2}", fullRechargeTime.Minutes, fullRechargeTime.Seconds) + ")";
    }

    string FormatProgressionGateInfo()
    {
        if (!HomePlayerProfile.Progression.ProgressionGate)
        {
            return "No progression gate.";
        }
        return String.Format("On progression gate {0}.", HomePlayerProfile.Progression.ProgressionGateId);
    }
	#endregion
}

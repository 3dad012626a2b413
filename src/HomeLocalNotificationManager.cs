using System;
using AppPersistentDataPages;

/// <summary>
/// The game's local notifications on top of NotificationLocalManager: lives full again, progression gate opening by
/// itself, next gate challenge unlocked. Each is scheduled for the time the player profile gives, and only when the
/// player allowed that kind of notification; otherwise it is cancelled.
/// </summary>
public class HomeLocalNotificationManager : NotificationLocalManager
{
	private const string kLifeRefillNotificationId = "LifeRefill";
	private const string kNextChallengeNotificationId = "ProgressionGateNotification_NextChallenge";

	public static new HomeLocalNotificationManager Instance
	{
		get { return NotificationLocalManager.Instance as HomeLocalNotificationManager; }
	}

	public void UpdateLifeRefillNotification()
	{
		int missingLives = HomePlayerProfile.Player.MaxLives - HomePlayerProfile.Player.Lives;
		DateTime livesFullTime = HomePlayerProfile.Player.NewLifeTimerStart.AddMinutes(LifeSystem.Instance.NewLifeEveryXMinutes * missingLives);

		UpdateNotificationAt(kLifeRefillNotificationId, PagePermissions.NotificationPermission.LifeRefill,
		                     missingLives > 0 && !HomePlayerProfile.Player.UnlimitedLives, livesFullTime);
	}

	public void UpdateProgressionGateAutoUnlockNotification()
	{
		UpdateNotificationAt(ProgressionGateManager.kProgressionGateNotificationId, PagePermissions.NotificationPermission.ProgressionGate,
		                     HomePlayerProfile.Progression.ProgressionGate, HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime);
	}

	public void UpdateProgressionGateNextChallengeNotification()
	{
		// The next challenge is the first one not reached yet; its unlock date is set once the current one is done.
		int nextChallenge = 0;
		while (HomePlayerProfile.Progression.IsSlushiousChallengeUnlocked(nextChallenge))
		{
			nextChallenge++;
		}
		long unlockTicks = HomePlayerProfile.Progression.GetSlushiousChallengeUnlockDateTick(nextChallenge);
		bool unlockDateSet = unlockTicks > 0 && unlockTicks <= DateTime.MaxValue.Ticks;

		UpdateNotificationAt(kNextChallengeNotificationId, PagePermissions.NotificationPermission.ProgressionGate,
		                     HomePlayerProfile.Progression.ProgressionGate && unlockDateSet, unlockDateSet ? new DateTime(unlockTicks) : DateTime.MinValue);
	}

	/// <summary>
	/// After a profile is loaded: every notification follows the new profile.
	/// </summary>
	public void RecreateAllNotifications()
	{
		UpdateLifeRefillNotification();
		UpdateProgressionGateAutoUnlockNotification();
		UpdateProgressionGateNextChallengeNotification();
	}

	/// <summary>
	/// Schedules the notification for utcTime when it is due and allowed and that time is still ahead, else cancels it.
	/// </summary>
	private void UpdateNotificationAt(string notificationId, PagePermissions.NotificationPermission permission, bool due, DateTime utcTime)
	{
		int seconds = due ? (int)Math.Min(int.MaxValue, Math.Ceiling((utcTime - DateTime.UtcNow).TotalSeconds)) : 0;

		if (seconds > 0 && AppPersistentData.Permissions.IsNotificationAllowed(permission))
		{
			UpdateNotification(notificationId, seconds);
		}
		else
		{
			CancelNotification(notificationId);
		}
	}
}

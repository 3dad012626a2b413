using System;

public static class WheelOfSmekHelper
{
	/// <summary>
	/// Zero once the wheel is available: made available, or its cooldown has run out since the
	/// last reward.
	/// </summary>
	public static TimeSpan GetTimeRemainingBeforeWheelAvailable()
	{
		if (HomePlayerProfile.WheelOfSmek.IsAvailable())
		{
			return TimeSpan.Zero;
		}

		TimeSpan remainingTime = HomePlayerProfile.WheelOfSmek.AvailabilityTimerStart.AddSeconds(Database.Instance.WheelOfSmekData.Cooldown) - DateTime.UtcNow;
		return remainingTime > TimeSpan.Zero ? remainingTime : TimeSpan.Zero;
	}
}

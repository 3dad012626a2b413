/*
 * Debug actions that change the Wheel of Smek profile state, dispatched by field name.
 */
using System.Reflection;

public class DebugSectionWheel : DebugSection
{
	[DebugAction]
	public System.Action UnlockWheel;
	[DebugAction]
	public System.Action ToogleCooldown;
	[DebugAction]
	public System.Action ResetWheel;

	public override void OnValueChanged(FieldInfo fieldInfo)
	{
		switch (fieldInfo.Name)
		{
		case "UnlockWheel":
			HomePlayerProfile.WheelOfSmek.SetAsUnlocked();
			break;
		case "ToogleCooldown":
			// While a cooldown is still running, the wheel is made available at once; otherwise it
			// is set unavailable.
			if (WheelOfSmekHelper.GetTimeRemainingBeforeWheelAvailable() > System.TimeSpan.Zero)
				HomePlayerProfile.WheelOfSmek.SetAsAvailable(false);
			else
				HomePlayerProfile.WheelOfSmek.SetAsUnavailable();
			break;
		case "ResetWheel":
			HomePlayerProfile.WheelOfSmek.InvalidateRewardSelection();
			break;
		}
	}
}

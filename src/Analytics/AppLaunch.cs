using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the app is launched.
	/// </summary>
	public class AppLaunch : IAnalyticsEvent
	{
	}
}

using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a Facebook logout was completed.
	/// </summary>
	public class FacebookLogoutCompletedEvent : IAnalyticsEvent
	{

	}
}

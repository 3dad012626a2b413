using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a Facebook login was initiated.
	/// </summary>
	public class FacebookLoginStartedEvent : IAnalyticsEvent
	{

	}
}

using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a Facebook login was completed. Player is successfully authenticated and has access to their
	/// Facebook data from this point on.
	/// </summary>
	public class FacebookLoginCompletedEvent : IAnalyticsEvent
	{

	}
}

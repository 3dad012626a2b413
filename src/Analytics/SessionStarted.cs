using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a new app session is started.
	/// </summary>
	public class SessionStarted : IAnalyticsEvent
	{

	}
}

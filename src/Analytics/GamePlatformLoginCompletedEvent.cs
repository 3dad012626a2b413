using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a GC login is completed.
	/// </summary>
	public class GamePlatformLoginCompletedEvent : IAnalyticsEvent
	{

	}
}

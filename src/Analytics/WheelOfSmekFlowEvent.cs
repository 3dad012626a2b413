using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a given point of the WoS flow happens.
	/// </summary>
	public class WheelOfSmekFlowEvent : IAnalyticsEvent
	{
		/// <summary>
		/// All points of the flow that are logged.
		/// </summary>
		public enum FlowPoints
		{
			WheelEnter,
			WheelStarted,
			WheelBackBeforeStart,
		}

		/// <summary>
		/// Which point of the flow this is related to.
		/// </summary>
		public FlowPoints FlowPoint;

		/// <summary>
		/// Is it the first time the user has accessed this flow?
		/// </summary>
		public bool IsFirstTime;

		/// <summary>
		/// IsFirstTime defaults to false when it is left out.
		/// </summary>
		public WheelOfSmekFlowEvent(FlowPoints flowPoint, bool isFirstTime = false)
		{
			this.FlowPoint = flowPoint;
			this.IsFirstTime = isFirstTime;
		}
	}
}

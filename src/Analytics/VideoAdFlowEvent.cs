using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Occurs when a given point of the video ad flow happens.
    /// </summary>
    public class VideoAdFlowEvent : IAnalyticsEvent
    {
        /// <summary>
        /// All contexts in the game where the flow can happen.
        /// </summary>
        public enum Contexts
        {
            MapScreen,
            Level,
        }

        /// <summary>
        /// All points of the flow that are logged.
        /// </summary>
        public enum FlowPoints
        {
            PopupEntered,
            VideoStarted,
            VideoClosed,
            RewardClaimed
        }

        /// <summary>
        /// What context in the game this event happened
        /// </summary>
        public Contexts Context;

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
        public VideoAdFlowEvent(Contexts context, FlowPoints flowPoint, bool isFirstTime = false)
        {
            this.Context = context;
            this.FlowPoint = flowPoint;
            this.IsFirstTime = isFirstTime;
        }
    }
}

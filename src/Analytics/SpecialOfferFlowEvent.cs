using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Occurs when a given point of the Special Offers flow happens.
    /// </summary>
    public class SpecialOfferFlowEvent : IAnalyticsEvent
    {
        /// <summary>
        /// All points of the flow that are logged.
        /// </summary>
        public enum FlowPoints
        {
            Shown,
            Opened,
            PurchaseStarted,
            PurchaseCompleted
        }

        /// <summary>
        /// Which offer this is related to
        /// </summary>
        public SpecialOffersData.SpecialOffer SpecialOffer;

        /// <summary>
        /// Which point of the flow this is related to.
        /// </summary>
        public FlowPoints FlowPoint;

        /// <summary>
        /// Is it the first time the user has accessed this flow?
        /// </summary>
        public bool IsFirstTime;

        /// <summary>
        /// The offer reference is stored as given, without checking it.
        /// </summary>
        public SpecialOfferFlowEvent(SpecialOffersData.SpecialOffer specialOffer, FlowPoints flowPoint, bool isFirstTime = false)
        {
            this.SpecialOffer = specialOffer;
            this.FlowPoint = flowPoint;
            this.IsFirstTime = isFirstTime;
        }
    }
}

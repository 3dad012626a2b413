using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Occurs when a purchase happens after a powerup tip popup is displayed
    /// </summary>
    public class PowerUpTipPurchaseCompleted : IAnalyticsEvent
    {                        
        /// <summary>
        /// A marker event with no data; it holds nothing about the purchase itself.
        /// </summary>
        public PowerUpTipPurchaseCompleted ( )        
        {                        
        }
    }
}

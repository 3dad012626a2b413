using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Occurs when a powerup tip popup is displayed
    /// </summary>
    public class PowerUpTipPopupDisplayed : IAnalyticsEvent
    {                        
        /// <summary>
        /// A marker event with no data.
        /// </summary>
        public PowerUpTipPopupDisplayed ( )        
        {                        
        }
    }
}

using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Occurs when a helpshift tip popup is displayed
    /// </summary>
    public class HelpshiftTipPopupDisplayed : IAnalyticsEvent
    {                        
        /// <summary>
        /// A marker event with no data.
        /// </summary>
        public HelpshiftTipPopupDisplayed ( )        
        {                        
        }
    }
}

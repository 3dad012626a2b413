using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Occurs when a helpshift video is watched entirely
    /// </summary>
    public class HelpshiftTipVideoWatch : IAnalyticsEvent
    {                        
        /// <summary>
        /// A marker event with no data.
        /// </summary>
        public HelpshiftTipVideoWatch ( )        
        {                        
        }
    }
}

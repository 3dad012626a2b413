using UnityEngine;

namespace Analytics
{
    /// <summary>
    /// Occurs on the Helpshift screen for internal logs.
    /// </summary>
    public class HelpshiftLog : IAnalyticsEvent
    {
        /// <summary>
        /// message of event.
        /// </summary>
        public string Message;
        
        public HelpshiftLog(string message)
        {
            // Stores the log message as given.
            this.Message = message;
        }
    }
}

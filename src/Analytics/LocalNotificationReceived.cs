using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Registers the delivery/opening of Local Notifications.
	/// </summary>
	public class LocalNotificationReceived : IAnalyticsEvent
	{
		/// <summary>
		/// Identifier for the different notifications.
		/// </summary>
		public enum Identifier
		{
			/// <summary>
			/// This is the only identifier defined, so any new notification type needs a new member
			/// here.
			/// </summary>
			GateAutoUnlocked
		}

		/// <summary>
		/// the type of the notification.
		/// </summary>
		public Identifier Id;

		public LocalNotificationReceived(Identifier identifier)
		{
			this.Id = identifier;
		}
	}
}

using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when certain points of a game's flow are triggered, such as map enter, level fail, level success, among others.
	/// This class will also conviniently translate an existing enum value to the Swrve Event Name needed for triggering In-App Messages.
	/// </summary>
	public class InAppMessageTrigger : IAnalyticsEvent
	{
		/// <summary>
		/// All the Swrve events that serve as Trigger Events.
		/// NOTE: If you change an event and/or event field name here, remember to change also the serialized string in GetSwrveEventName().     
		/// </summary>
		public enum Triggers
		{
			MapShown,
			LevelStart,
			LevelRestart,
			LevelQuit,
			LevelFailure,
			LevelRetried,
			LevelSuccess,
			ShowPromotion
		}

		/// <summary>
		/// The trigger.
		/// </summary>
		public Triggers Trigger;

		/// <summary>
		/// Initializes a new instance of the <see cref="Analytics.InAppMessageTrigger"/> class.
		/// </summary>
		/// <param name="trigger">Trigger.</param>
		public InAppMessageTrigger(Triggers trigger)
		{
			this.Trigger = trigger;
		}

		/// <summary>
		/// Returns the wrapped name for the type of event as serialized in Swrve.
		/// </summary>
		public static string GetSwrveEventName(Triggers trigger)
		{
			// The enum name becomes part of the event name, e.g. LevelStart gives
			// "triggers.LevelStart", so renaming a member changes the Swrve event.
			return "triggers." + trigger;
		}
	}
}

using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs on the main screen when something relevant happens (Facebook diag show, play button, etc).
	/// </summary>
	public class MainScreenUIEvent : IAnalyticsEvent
	{
		/// <summary>
		/// Types of event triggered within the popup.
		/// </summary>
		public enum Types
		{
			/// <summary>
			/// Enter the Main page.
			/// </summary>
			Enter,

			/// <summary>
			/// Play button Clicked
			/// </summary>
			PlayButton,

			/// <summary>
			/// Facebook button Clicked
			/// </summary>
			FBButton
		}

		/// <summary>
		/// Type of event registered.
		/// </summary>
		public Types Type;

		/// <summary>
		/// Instantiates a new event.
		/// </summary>
		/// <param name="type">Type of event.</param>
		public MainScreenUIEvent(Types type)
		{
			// Stores which main screen action happened.
			this.Type = type;
		}
	}
}

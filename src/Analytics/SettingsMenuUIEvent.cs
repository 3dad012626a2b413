using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs on the settings screen when something relevant happens (Facebook share diag show, music change, etc).
	/// </summary>
	public class SettingsMenuUIEvent : IAnalyticsEvent
	{
		/// <summary>
		/// Types of event triggered on the settings screen.
		/// </summary>
		public enum Types
		{
			/// <summary>
			/// Enter the page.
			/// </summary>
			Enter,

			/// <summary>
			/// Music button Clicked.
			/// </summary>
			MusicButton,

			/// <summary>
			/// Sound button Clicked
			/// </summary>
			SoundButton,

			/// <summary>
			/// Help button Clicked
			/// </summary>
			HelpButton,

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
		public SettingsMenuUIEvent(Types type)
		{
			// Stores which settings screen action happened.
			this.Type = type;
		}
	}
}

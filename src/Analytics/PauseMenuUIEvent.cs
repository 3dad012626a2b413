using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs on the pause menu when something relevant happens (Restart diag show, music change, etc).
	/// </summary>
	public class PauseMenuUIEvent : IAnalyticsEvent
	{
		/// <summary>
		/// Types of event triggered within the popup.
		/// </summary>
		public enum Types
		{
			/// <summary>
			/// Enter the Pause page.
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
			HelpButton
		}

		/// <summary>
		/// Type of event registered.
		/// </summary>
		public Types Type;

		/// <summary>
		/// Instantiates a new event.
		/// </summary>
		/// <param name="type">Type of event.</param>
		public PauseMenuUIEvent(Types type)
		{
			// Stores which pause menu action happened.
			this.Type = type;
		}
	}
}

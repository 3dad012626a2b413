using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs on the navigation menu when something relevant happens (go back home, show achievements, etc).
	/// </summary>
	public class NavigationMenuUIEvent : IAnalyticsEvent
	{
		/// <summary>
		/// Types of event triggered on the navigation menu.
		/// </summary>
		public enum Types
		{
			/// <summary>
			/// Enter the page.
			/// </summary>
			Enter,

			/// <summary>
			/// Achievement button Clicked.
			/// </summary>
			AchievementsButton,

			/// <summary>
			/// Home button Clicked.
			/// </summary>
			HomeButton
		}

		/// <summary>
		/// Type of event registered.
		/// </summary>
		public Types Type;

		/// <summary>
		/// Instantiates a new event.
		/// </summary>
		/// <param name="type">Type of event.</param>
		public NavigationMenuUIEvent(Types type)
		{
			// Stores which navigation menu action happened.
			this.Type = type;
		}
	}
}

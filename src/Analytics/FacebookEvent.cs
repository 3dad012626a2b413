using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs on Facebook.
	/// </summary>
	public class FacebookEvent : IAnalyticsEvent
	{
		/// <summary>
		/// Name of the Facebook event.
		/// </summary>
		public string Name;

		/// <summary>
		/// The remaining lives. Use -1 for invalid/not applicable.
		/// </summary>
		public int RemainingLives;

		/// <summary>
		/// Initializes a new instance of the <see cref="Analytics.FacebookEvent"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="remainingLives">Remaining lives. Use -1 for invalid/not applicable.</param>
		public FacebookEvent(string name, int remainingLives = -1)
		{
			// RemainingLives defaults to -1, which means not applicable.
			this.Name = name;
			this.RemainingLives = remainingLives;
		}
	}
}

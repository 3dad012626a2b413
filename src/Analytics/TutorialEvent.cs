using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Event fired when a certain point of the tutorial is completed.
	/// </summary>
	public class TutorialEvent : IAnalyticsEvent
	{
		/// <summary>
		/// The name of the point reached in the tutorial.
		/// </summary>
		public string Name;

		public TutorialEvent(string name)
		{
			// Stores the name of the tutorial point as given.
			this.Name = name;
		}
	}
}

using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when certain points of a game's flow are triggered, such as map enter, level fail, level success, among others. This class will 
	/// write a new trigger that will be used on Custom Conditions on IAM.
	/// </summary>
	public class CustomInAppMessageTrigger : IAnalyticsEvent
	{
		/// <summary>
		/// The trigger name.
		/// </summary>
		public string Name;

		/// <summary>
		/// Initializes a new instance of the <see cref="Analytics.CustomInAppMessageTrigger"/> class.
		/// </summary>
		/// <param name="name">trigger name.</param>
		public CustomInAppMessageTrigger(string name)
		{
			this.Name = name;
		}

		/// <summary>
		/// Returns the wrapped name for the type of event as serialized in Swrve.
		/// </summary>
		public static string GetSwrveEventName(string Name)
		{
			// Same format as InAppMessageTrigger, e.g. "Foo" gives "triggers.Foo"; the name is
			// used without any checks.
			return "triggers." + Name;
		}
	}
}

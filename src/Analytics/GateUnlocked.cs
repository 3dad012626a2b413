using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// The player spent enough of the required resources to unlock a gate.
	/// </summary>
	public class GateUnlocked : IAnalyticsEvent
	{
		/// <summary>
		/// All the vias the player can unlock a gate.
		/// </summary>
		public enum Vias
		{
			/// <summary>
			/// The gate was unlocked with boxed time payments.
			/// </summary>
			PayingFee,

			/// <summary>
			/// The gate was unlocked by receiving help from friends.
			/// </summary>
			FriendsHelp,

			/// <summary>
			/// The gate was unlocked by playing/completing levels.
			/// </summary>
			PlayingLevels,

			/// <summary>
			/// The gate was automatically unlocked after a certain number of days have passed.
			/// </summary>
			AutoUnlock
		}

		/// <summary>
		/// The resource ID of the gate as given in ContentDescriptor.xml.
		/// </summary>
		public string GateId;

		/// <summary>
		/// Via the player unlocked the gate.
		/// </summary>
		public Vias Via;

		/// <summary>
		/// The gate id and the way it was unlocked are both required, so every unlock records its
		/// via.
		/// </summary>
		public GateUnlocked(string gateId, Vias via)
		{
			this.GateId = gateId;
			this.Via = via;
		}
	}
}

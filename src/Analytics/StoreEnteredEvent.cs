using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the player enters a store in the game.
	/// </summary>
	public class StoreEnteredEvent : IAnalyticsEvent
	{
		/// <summary>
		/// Holds the theme name of the store. Coin store = Stash, power up/life store = Backpack, special offers = Special Offers
		/// </summary>
		public string Store;

		/// <summary>
		/// The store name is kept as free text and is not checked against the listed themes.
		/// </summary>
		public StoreEnteredEvent(string store)
		{
			this.Store = store;
		}
	}
}

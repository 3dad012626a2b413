using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the level mover is thrown way above the screen (out of the map) and map changes. New map screen slides down and a mini level icon
	/// appears depending on the weight given in e4. Player clicks the icon which is given from the server.
	/// </summary>
	public class MiniLevelIconClick : IAnalyticsEvent
	{
		/// <summary>
		/// The event no that mini level icon is related to.
		/// </summary>
		public int EventNo;

		/// <summary>
		/// Stores the event number that the clicked mini level icon belongs to.
		/// </summary>
		public MiniLevelIconClick(int eventNo)
		{
			this.EventNo = eventNo;
		}
	}
}

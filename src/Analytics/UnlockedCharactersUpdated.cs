using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the player unlocks a new character.
	/// </summary>
	public class UnlockedCharactersUpdated : IAnalyticsEvent
	{
	}
}

using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when the player completes a level.
	/// </summary>
	public class LevelCompletedEvent : LevelEvent
	{
		/// <summary>
		/// Contains the ratio of the level restriction left to the total acquired.
		/// </summary>
		public float RestrictionLeftRatio;

		/// <summary>
		/// The star rating the player had of this level before it was started.
		/// </summary>
		public int StarRatingAtLevelStart;

		/// <summary>
		/// The new star rating 
		/// </summary>
		public int NewStarRating;

		/// <summary>
		/// RestrictionLeftRatio and both star ratings are left at zero unless the caller sets them.
		/// </summary>
		public LevelCompletedEvent(BaseLevel level) : base(level)
		{
		}
	}
}

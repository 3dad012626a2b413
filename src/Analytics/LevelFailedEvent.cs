using UnityEngine;

namespace Analytics
{
	/// <summary>
	/// Occurs when a player fails a level.
	/// </summary>
	public class LevelFailedEvent : LevelEvent
	{
		/// <summary>
		/// The resctriction left ratio.
		/// </summary>
		public float RestrictionLeftRatio;

		/// <summary>
		/// Contains the ratio of completion that the level had when it ended in failure.
		/// </summary>
		public float CompletionRatio;

		/// <summary>
		/// Both ratios are left at zero unless the caller sets them after construction.
		/// </summary>
		public LevelFailedEvent(BaseLevel level) : base(level)
		{
		}
	}
}

/*
 * Met when the player's star rating on Level reaches MinimalStarRating, which defaults to one.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelRequirement : RequirementBase {

	public Level Level;
	public int MinimalStarRating = 1;

	public override bool IsMet ()
	{
		return (HomePlayerProfile.Progression.GetLevelStarRating(Level.LevelNumber) >= MinimalStarRating);
	}
}

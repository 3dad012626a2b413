/*
 * Unity asset holding achievement and leaderboard IDs for several platforms, with linear lookups
 * by Type or by GPGS ID.
 */
using System;
using UnityEngine;

public class GamePlatformServicesData : ScriptableObject
{
	[Serializable]
	public class Achievement
	{
		public string Type = string.Empty;

		public string GCTestID = string.Empty;

		public string GCReleaseID = string.Empty;

		public string GPGSTestID = string.Empty;

		public string GPGSReleaseID = string.Empty;

		public string AGCTestID = string.Empty;

		public string AGCReleaseID = string.Empty;

		public string PFTestID = string.Empty;

		public string PFReleaseID = string.Empty;

		public int Points;

		public int ProgressCounters;

		public int RewardAmount;

		public string Description = string.Empty;

		/// <summary>
		/// A true releaseId yields GPGSReleaseID and false yields GPGSTestID; no other platform ID
		/// is consulted.
		/// </summary>
		public string GetId(bool releaseId)
		{
			return (!releaseId) ? GPGSTestID : GPGSReleaseID;
		}
	}

	[Serializable]
	public class Leaderboard
	{
		public string Type = string.Empty;

		public string GCTestID = string.Empty;

		public string GCReleaseID = string.Empty;

		public string GPGSTestID = string.Empty;

		public string GPGSReleaseID = string.Empty;

		public string AGCTestID = string.Empty;

		public string AGCReleaseID = string.Empty;

		public string GetId(bool releaseId)
		{
			return (!releaseId) ? GPGSTestID : GPGSReleaseID;
		}
	}

	/// <summary>
	/// Both arrays start empty, so lookups on a fresh asset return null.
	/// </summary>
	public Achievement[] Achievements = new Achievement[0];

	public Leaderboard[] Leaderboards = new Leaderboard[0];

	/// <summary>
	/// Returns the first exact Type match, or null if none matches.
	/// </summary>
	public Achievement GetAchievement(string type)
	{
		foreach (Achievement achievement in Achievements)
		{
			if (achievement.Type == type)
			{
				return achievement;
			}
		}
		return null;
	}

	/// <summary>
	/// The first match wins, so duplicate IDs resolve to the earliest entry; returns null if none
	/// matches.
	/// </summary>
	public Achievement GetAchievementById(string key, bool releaseId)
	{
		foreach (Achievement achievement in Achievements)
		{
			if (achievement.GetId(releaseId) == key)
			{
				return achievement;
			}
		}
		return null;
	}
}

/*
 * A debug panel section for editing the player's lives, currency, stars and level progress. Update
 * copies collected stars and the remaining unlimited-life minutes into the int fields every frame,
 * so the panel shows the profile's current values. OnValueChanged receives the FieldInfo of the
 * edited field and switches on its name to apply the change to the profile, the life system or the
 * map. The level-unlock cases all call UnlockLevel once per level. They then refresh the map
 * elements once and call Unsync on progression.
 */
using System;
using System.Reflection;
using UnityEngine;

public class DebugSectionPlayer : DebugSection
{
	[DebugBool]
	public bool InfinitLifes;

	/// <summary>
	/// -1 is a sentinel for "no backup captured yet". The first InfinitLifes change stores the real
	/// regeneration interval here, so switching the toggle off can restore it.
	/// </summary>
	private float _NewLifeEveryXMinutesBackup = -1;

	[DebugAction]
	public System.Action RemoveOneLife;

	[DebugAction]
	public System.Action AddOneLife;

	[DebugAction]
	public System.Action UnlockExtendedLifePool;

	[DebugAction]
	public System.Action AddSmekCoin;

	[DebugAction]
	public System.Action UnlockNextSlushiousChallenge;

	[DebugInt(0, 600)]
	public int UnlockStars;

	[DebugInt(0, 500)]
	public int UnlimitedLivesMinutes;

	[DebugBool]
	public bool UnlockNextLevel;

	[DebugBool]
	public bool GoToWorld2;

	[DebugBool]
	public bool GoToWorld3;

	[DebugBool]
	public bool GoToWorld4;

	[DebugBool]
	public bool GoToWorld5;

	public void Update()
	{
		UnlockStars = HomePlayerProfile.Progression.CollectedStars;
		// Remaining unlimited time is the start time plus the bought seconds, minus now. It goes
		// negative once the time has run out.
		TimeSpan unlimitedLeft = HomePlayerProfile.Player.UnlimitedLifeTimerStart
			.AddSeconds(HomePlayerProfile.Player.UnlimitedLifeBoughtTime)
			- DateTime.UtcNow;
		// Minutes are rounded up, then clamped to the DebugInt range 0..500. For example, 90.2
		// minutes left shows as 91, and an expired timer shows as 0.
		UnlimitedLivesMinutes = Math.Max(0, Math.Min(500, Mathf.CeilToInt((float)unlimitedLeft.TotalMinutes)));
	}

	public override void OnValueChanged(FieldInfo fieldInfo)
    {
        switch (fieldInfo.Name)
        {
			case "InfinitLifes":
				// Debug toggle uses the existing LifeSystem.NewLifeEveryXMinutes property to
				// disable regeneration when active.
				if (LifeSystem.Instance != null)
				{
					// The backup is taken only once, so toggling again does not overwrite it with
					// the 0 written below.
					if (_NewLifeEveryXMinutesBackup == -1)
					{
						_NewLifeEveryXMinutesBackup = LifeSystem.Instance.NewLifeEveryXMinutes;
					}

					if (this.InfinitLifes)
					{
						LifeSystem.Instance.NewLifeEveryXMinutes = 0;
					}
					else
					{	
						LifeSystem.Instance.NewLifeEveryXMinutes = _NewLifeEveryXMinutesBackup;
					}
				}
				break;

			case "RemoveOneLife":
				HomePlayerProfile.Player.RemoveLives(1);
				break;

			case "AddOneLife":
				HomePlayerProfile.Player.AddLives(1);
				break;

			case "UnlockExtendedLifePool":
				HomePlayerProfile.Player.ExtendMaxLives();
				break;

			case "AddSmekCoin":
				HomePlayerProfile.Player.AddVirtualCurrency(50);
				break;

			case "UnlockNextSlushiousChallenge":
				{
					// Advances at most one challenge per call. Challenge 1 is reached when
					// challenge 0 is completed and 1 is still locked; otherwise challenge 2 is
					// reached when 1 is completed and 2 is still locked.
					if (HomePlayerProfile.Progression.ProgressionGate)
					{
						if (HomePlayerProfile.Progression.IsSlushiousChallengeCompleted(0) && !HomePlayerProfile.Progression.IsSlushiousChallengeUnlocked(1))
						{
							HomePlayerProfile.Progression.SetSlushiousChallengeReached(1);
						}
						else if (HomePlayerProfile.Progression.IsSlushiousChallengeCompleted(1) && !HomePlayerProfile.Progression.IsSlushiousChallengeUnlocked(2))
						{
							HomePlayerProfile.Progression.SetSlushiousChallengeReached(2);
						}
					}
				}
				break;

			case "UnlockStars":
				{
					// The whole field value is passed, not the difference from the current count.
					// Setting 40 calls AddCollectedStars(40).
					HomePlayerProfile.Progression.AddCollectedStars(this.UnlockStars);
				}
				break;

			case "UnlimitedLivesMinutes":
				// Clearing first makes the new value replace any existing time instead of adding
				// to it. A value of 0 leaves no unlimited time.
				HomePlayerProfile.Player.ClearUnlimitedLives();
				if (this.UnlimitedLivesMinutes > 0)
				{
					// Minutes are converted to seconds, so 30 becomes 1800.
					HomePlayerProfile.Player.AddUnlimitedLivesTime(this.UnlimitedLivesMinutes * 60);
				}
				break;

			case "UnlockNextLevel":
		    {
				// The profile's LevelReached value is used as the level index to complete.
				UnlockLevel(HomePlayerProfile.Progression.LevelReached);
				MapScreen.Instance.UpdateAllMapElementProgress();
				HomePlayerProfile.Progression.Unsync();
		    }
				break;

			case "GoToWorld2":
			{
				// Levels 2 through 30 inclusive are completed one by one. The GoToWorld3, 4 and 5
				// cases use the same pattern with upper bounds 60, 130 and 200.
				for (int i = 2; i <= 30; ++i)
				{
					UnlockLevel(i);
				}
				MapScreen.Instance.UpdateAllMapElementProgress();
				HomePlayerProfile.Progression.Unsync();
			}
				break;

			case "GoToWorld3":
			{
				for (int i = 2; i <= 60; ++i)
				{
					UnlockLevel(i);
				}
				MapScreen.Instance.UpdateAllMapElementProgress();
				HomePlayerProfile.Progression.Unsync();
			}
				break;

			case "GoToWorld4":
			{
				for (int i = 2; i <= 130; ++i)
				{
					UnlockLevel(i);
				}
				MapScreen.Instance.UpdateAllMapElementProgress();
				HomePlayerProfile.Progression.Unsync();
			}
			break;

			case "GoToWorld5":
			{
				for (int i = 2; i <= 200; ++i)
				{
					UnlockLevel(i);
				}
				MapScreen.Instance.UpdateAllMapElementProgress();
				HomePlayerProfile.Progression.Unsync();
			}
			break;
        }
    }

	/// <summary>
	/// Does nothing when MapScreen.Instance is null. Otherwise it records the level as completed
	/// with a fixed score of 10000 and 3 stars, marks it as played, clears the last failure and
	/// unlocks the items tied to that level. ReachedLevel is set to the following level, so index 5
	/// gives "Level 6".
	/// </summary>
	private void UnlockLevel(int levelIndex)
	{
		if (MapScreen.Instance != null)
		{
			int score = 10000;
			HomePlayerProfile.Achievements.UpdateCumulatedScore(score);
			HomePlayerProfile.Progression.SetLevelBestScore(false, levelIndex, score);
			HomePlayerProfile.Progression.SetLevelIsCompleted(levelIndex);
			HomePlayerProfile.SocialMap.ReachedLevel = "Level " + (levelIndex + 1);

			HomePlayerProfile.Progression.SetLevelAsAlreadyPlayed(false, levelIndex);
			HomePlayerProfile.Progression.ClearLastLevelFailed();
			HomePlayerProfile.Progression.SetLevelStarRating(levelIndex, 3);
			UnlockLib.UnlockItemsAfterLevel(false, levelIndex);

			ProgressionGate gate = WorldMap.Instance.GetGateRightAfterLevel(levelIndex);

			// Gate handling applies only when a gate follows this level and the index is at most
			// 250. In that case the gate is triggered, the challenge is marked complete, and the
			// gate is shown and unlocked.
			if (gate != null && levelIndex <= 250)
			{
				ProgressionGateMapElement gateMapElement = MapScreen.Instance.GetGateMapElement(gate.Id);

				// Change LevelReached
				ProgressionGateManager.Instance.TriggerProgressionGate(gate.Id);

				HomePlayerProfile.Progression.SetSlushiousChallengeCompleted();

				// Force the Gate to unlock instantly (but keep the animation)
				gateMapElement.ShowGateOnMap();

				ProgressionGateManager.Instance.UnlockCurrentProgressionGate(false);

				// Hide previous gate to force a refresh
				if (MapScreen.Instance != null)
				{
					// ProgressionGateId is read after the trigger and unlock calls above, and the
					// gate element for that id is hidden.
					ProgressionGateMapElement previousGateMapElement = MapScreen.Instance.GetGateMapElement(HomePlayerProfile.Progression.ProgressionGateId);
				
					if (previousGateMapElement != null)
					{
						previousGateMapElement.HideGateOnMap(true);
					}
				}
			}
		}
	}
}

/*
 * Stores a level's world and global level numbers, which WorldMap sets through SetWorldMapInfo,
 * and decides from the player's saved progression whether the level's requirements are met. An A/B
 * testing variant gets the same numbers copied onto it.
 */
using UnityEngine;

public class Level : BaseLevel
{
	/// <summary>
	/// Both numbers stay -1 until SetWorldMapInfo runs.
	/// </summary>
	private int _worldNumber = -1;
	public int WorldNumber { get { return _worldNumber; } }

	private int _levelNumber = -1;
	public int LevelNumber { get { return _levelNumber; } }

	public void SetWorldMapInfo(int worldNumber, int levelNumber)
	{
		_worldNumber = worldNumber;
		_levelNumber = levelNumber;
	}
	
	/// <summary>
	/// Level 1 always passes. Any other level passes if it or the level before it is completed. For
	/// regular levels, the previous-level route is blocked while the profile's ProgressionGate flag
	/// is set. Example: level 5 with level 4 done and the flag set returns false unless level 5
	/// itself is done.
	/// </summary>
	public override bool AreRequirementsMet()
	{
		// An unnumbered level (-1) or level 0 never meets its requirements.
		if (LevelNumber <= 0)
			return false;

		if (LevelNumber == 1) // first tutorial level
			return true;

		if (isMiniMapLevel)
		{
			// regular or bonus is completed
			return HomePlayerProfile.Progression.GetMiniLevelIsCompleted(LevelNumber, false) ||
					HomePlayerProfile.Progression.GetMiniLevelIsCompleted(LevelNumber - 1, false);
		}

		// regular or bonus is completed
		return HomePlayerProfile.Progression.GetLevelIsCompleted(LevelNumber, false) ||
				(HomePlayerProfile.Progression.GetLevelIsCompleted(LevelNumber - 1, false) && !HomePlayerProfile.Progression.ProgressionGate);
	}

	/// <summary>
	/// Uses the same rules as AreRequirementsMet but skips the gate flag check, and passes
	/// ignoreDebugFlag on to every completion lookup.
	/// </summary>
	public override bool AreRequirementsMetIgnoreProgressionGate(bool ignoreDebugFlag = false)
	{
		if (LevelNumber <= 0)
			return false;

		if (LevelNumber == 1) // first tutorial level
			return true;

		if (isMiniMapLevel)
		{
			// regular or bonus is completed
			return HomePlayerProfile.Progression.GetMiniLevelIsCompleted(LevelNumber, ignoreDebugFlag) ||
					HomePlayerProfile.Progression.GetMiniLevelIsCompleted(LevelNumber - 1, ignoreDebugFlag);
		}

		// regular or bonus is completed
		return HomePlayerProfile.Progression.GetLevelIsCompleted(LevelNumber, ignoreDebugFlag) ||
				HomePlayerProfile.Progression.GetLevelIsCompleted(LevelNumber - 1, ignoreDebugFlag);
	}

	/// <summary>
	/// When the base call leaves an A/B instance, the world and level numbers are copied onto it so
	/// it reports the same position. Otherwise this instance is returned.
	/// </summary>
	public override BaseLevel GetABTestingInstance()
	{
		base.GetABTestingInstance();

		if (_currentAbTestingInstance != null)
		{
			Level level = _currentAbTestingInstance as Level;
			level._worldNumber = _worldNumber;
			level._levelNumber = _levelNumber;
			return _currentAbTestingInstance;
		}

		return this;
	}
}

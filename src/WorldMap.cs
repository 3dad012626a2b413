/*
 * Numbers every level and gate from the serialized Worlds list in Awake, and numbers mini levels
 * on demand from the database's chosen level numbers. It then serves lookups by number, id or
 * position, all 1-based. The static Instance is set only in Awake. Mini level lookups return null
 * until MiniLevelSelector has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldMap : MonoBehaviour
{
	[Serializable]
	public class World
	{
		public string Id;
		public List<Level> Levels;
		public ProgressionGate Gate;
	}

	public List<World> Worlds;
	public World MiniWorld;
	public int MaxLevel = 130;
	public int MaxMiniLevel = 7;

	private static WorldMap sInstance;
	/// <summary>
	/// Index i holds level number i + 1, and numbering runs continuously across worlds.
	/// </summary>
	private List<Level> _allLevels = new List<Level>();
	private List<ProgressionGate> _allGates = new List<ProgressionGate>();
	private List<Level> _allMiniLevels = new List<Level>();
	private List<ProgressionGate> _allMiniGates = new List<ProgressionGate>();

	public static WorldMap Instance { get { return sInstance; } }

	private void Awake()
	{
		sInstance = this;
		// for each world...
		for (int i = 0; i < Worlds.Count; ++i)
		{
			World world = Worlds[i];
			// set world/progression gate numbers, add progression gate to the global list
			ProgressionGate gate = world.Gate;
			if (gate != null)
			{
				// Gate numbers count only worlds that have a gate. If world 1 has no gate, world
				// 2's gate is number 1 and world 3's gate is number 2.
				gate.SetWorldMapInfo(i + 1, _allGates.Count + 1);
				_allGates.Add(gate);
			}
			// for each level in the world...
			for (int j = 0; j < world.Levels.Count; ++j)
			{
				// Level numbers carry on across worlds. Two worlds of 10 levels give world 2's
				// first level the number 11.
				Level level = world.Levels[j];
				// set world/level numbers, add level to the global list
				level.SetWorldMapInfo(i + 1, _allLevels.Count + 1);
				_allLevels.Add(level);
			}
		}
	}

	public void MiniLevelSelector()
	{
		// Clearing first makes repeated calls renumber from 1 instead of appending.
		_allMiniLevels.Clear();

		//for testing and jenkins builds
		if (Database.Instance.MiniMapData.LevelNumberDetails.Count == 0)
		{
			// These defaults are written into the database list itself when it is empty.
			Database.Instance.MiniMapData.LevelNumberDetails.Add("300");
			Database.Instance.MiniMapData.LevelNumberDetails.Add("301");
			Database.Instance.MiniMapData.LevelNumberDetails.Add("302");
		}
		foreach (string number in Database.Instance.MiniMapData.LevelNumberDetails)
		{
			for (int j = 0; j < MiniWorld.Levels.Count; ++j)
			{
				// Matches by asset name, so "300" selects a level named "Level 300_LS". Numbering
				// follows the database list order, and world number 0 marks a mini level.
				if (MiniWorld.Levels[j].name == "Level " + number + "_LS")
				{
					MiniWorld.Levels[j].SetWorldMapInfo(0, _allMiniLevels.Count + 1);
					_allMiniLevels.Add(MiniWorld.Levels[j]);
				}
			}
		}
	}

	public int MiniMapCount()
	{
		return _allMiniLevels.Count;
	}

	public World GetWorld(int worldNumber)
	{
		// Valid world numbers are 1 to Worlds.Count. Anything else returns null.
		if (worldNumber <= 0 || worldNumber > Worlds.Count)
			return null;
		return Worlds[worldNumber - 1];
	}

	public Level GetWorldFirstLevel(int worldNumber)
	{
		if (worldNumber <= 0 || worldNumber > Worlds.Count || Worlds[worldNumber - 1].Levels.Count == 0)
			return null;
		return Worlds[worldNumber - 1].Levels[0];
	}

	public Level GetWorldLastLevel(int worldNumber)
	{
		if (worldNumber <= 0 || worldNumber > Worlds.Count || Worlds[worldNumber - 1].Levels.Count == 0)
			return null;
		World world = Worlds[worldNumber - 1];
		return world.Levels[world.Levels.Count - 1];
	}

	public ProgressionGate GetGateByNumber(int gateNumber)
	{
		if (gateNumber <= 0 || gateNumber > _allGates.Count)
			return null;
		return _allGates[gateNumber - 1];
	}

	/// <summary>
	/// Searches in order and returns the first gate whose Id matches, or null.
	/// </summary>
	public ProgressionGate GetGateById(string id)
	{
		foreach (ProgressionGate gate in _allGates)
		{
			if (gate.Id == id)
			{
				return gate;
			}
		}
		return null;
	}

	public ProgressionGate GetGateRightAfterLevel(int levelNumber)
	{
		Level level = GetLevelByNumber(levelNumber);
		// An unknown level number returns null.
		return level != null ? GetGateRightAfterLevel(level) : null;
	}

	public ProgressionGate GetGateRightAfterLevel(Level level)
	{
		// Only a world's last level has a gate after it. If world 1 ends at level 10, level 10
		// returns world 1's gate and level 9 returns null.
		Level lastLevelInWorld = GetWorldLastLevel(level.WorldNumber);
		if (lastLevelInWorld != null && lastLevelInWorld.LevelNumber == level.LevelNumber)
		{
			World world = GetWorld(level.WorldNumber);
			return world == null ? null : world.Gate;
		}
		return null;
	}

	public Level GetMiniLevelByNumber(int number)
	{
		// The number must be 1 to the count from the last MiniLevelSelector call.
		if (number <= 0 || number > _allMiniLevels.Count)
			return null;
		return _allMiniLevels[number - 1];
	}

	public Level GetLevelByNumber(int number)
	{
		if (number <= 0 || number > _allLevels.Count)
			return null;
		return _allLevels[number - 1];
	}
}

/*
 * Rewrites the Powerup and BoovMoves states from per-item maps into Base64 bitfields plus lists
 * indexed by each item's position in a fixed ID list. Each step runs only when its state holds the
 * old key, and removes that key afterwards even when its value is not a map.
 */
using System.Collections.Generic;

public class MigrationToSchemaVersion2 : BasePreUpdate3Migration
{
	private static readonly List<string> kInvolvedStateNames = new List<string>() { "Powerup", "BoovMoves" };
	
	public override List<string> InvolvedStateNames { get { return kInvolvedStateNames; } }
	
	public override void Migrate(Dictionary<string, Dictionary<string, object>> data)
	{
		MigratePowerUps(data);
		MigrateBoovMoves(data);
	}

	private void MigratePowerUps(Dictionary<string, Dictionary<string, object>> data)
	{
		object storedValue;
		Dictionary<string, object> powerUpDict;
		if (data.TryGetValue("Powerup", out powerUpDict) && powerUpDict.TryGetValue("p", out storedValue))
		{
			Dictionary<string, object> subdict = storedValue as Dictionary<string, object>;
			if (subdict != null)
			{
				var powerUpIDs = new List<string>()
				{
					"Rainbowfy",
					"CrossClear",
					"MagneticPowerup",
				};
				// Three IDs fit in one byte, so bits go into bytes[0]; any known key that is
				// present counts as unlocked.
				var bytes = new byte[(powerUpIDs.Count + 7) / 8];
				var unlockCounts = new List<int>();
				var frenzyCounts = new List<int>();
				foreach (var kvp in subdict)
				{
					int powerUpIndex = powerUpIDs.IndexOf(kvp.Key);
					if (powerUpIndex >= 0)
					{
						bytes[0] |= (byte)(1 << powerUpIndex);
						Dictionary<string, object> powerUpData = kvp.Value as Dictionary<string, object>;
						if (powerUpData != null)
						{
							if (powerUpData.TryGetValue("c", out storedValue) && storedValue is long)
							{
								// Each list grows only up to the highest index that has a value,
								// padded with zeros. Example: only MagneticPowerup with c 4 gives
								// pc [0, 0, 4], and pfc stays empty if no f is stored.
								while (unlockCounts.Count <= powerUpIndex)
								{
									unlockCounts.Add(0);
								}
								unlockCounts[powerUpIndex] = (int)(long)storedValue;
							}
							if (powerUpData.TryGetValue("f", out storedValue) && storedValue is long)
							{
								while (frenzyCounts.Count <= powerUpIndex)
								{
									frenzyCounts.Add(0);
								}
								frenzyCounts[powerUpIndex] = (int)(long)storedValue;
							}
						}
					}
				}
				powerUpDict["pu"] = GetSerializedBitfieldFromBytes(bytes);
				powerUpDict["pc"] = unlockCounts;
				powerUpDict["pfc"] = frenzyCounts;
			}
			powerUpDict.Remove("p");
		}
	}

	private void MigrateBoovMoves(Dictionary<string, Dictionary<string, object>> data)
	{
		object storedValue;
		Dictionary<string, object> boovMovesDict;
		if (data.TryGetValue("BoovMoves", out boovMovesDict) && boovMovesDict.TryGetValue("b", out storedValue))
		{
			Dictionary<string, object> subdict = storedValue as Dictionary<string, object>;
			if (subdict != null)
			{
				var boovMoveIDs = new List<string>()
				{
					"GravityGizmo",
					"MusicalMixUp",
					"ShushStick",
				};
				// Unlock and force-disable use separate bitfields, with the same bit standing for
				// each move.
				var unlockBytes = new byte[(boovMoveIDs.Count + 7) / 8];
				var forceDisableBytes = new byte[(boovMoveIDs.Count + 7) / 8];
				var remainingCooldowns = new List<float>();
				foreach (var kvp in subdict)
				{
					int boovMoveIndex = boovMoveIDs.IndexOf(kvp.Key);
					if (boovMoveIndex >= 0)
					{
						unlockBytes[0] |= (byte)(1 << boovMoveIndex);
						Dictionary<string, object> boovMoveData = kvp.Value as Dictionary<string, object>;
						if (boovMoveData != null)
						{
							// The cooldown is read through GetFloatFromObject, so integer and
							// fractional values both load and other types become 0. Example:
							// ShushStick with r 2.5 and fd true gives bu and bf 0x04, stored as
							// BA, and br [0, 0, 2.5].
							if (boovMoveData.TryGetValue("r", out storedValue))
							{
								while (remainingCooldowns.Count <= boovMoveIndex)
								{
									remainingCooldowns.Add(0f);
								}
								remainingCooldowns[boovMoveIndex] = GetFloatFromObject(storedValue);
							}
							if (boovMoveData.TryGetValue("fd", out storedValue) && GetBoolFromObject(storedValue))
							{
								forceDisableBytes[0] |= (byte)(1 << boovMoveIndex);
							}
						}
					}
				}
				boovMovesDict["bu"] = GetSerializedBitfieldFromBytes(unlockBytes);
				boovMovesDict["bf"] = GetSerializedBitfieldFromBytes(forceDisableBytes);
				boovMovesDict["br"] = remainingCooldowns;
			}
			boovMovesDict.Remove("b");
		}
	}
}

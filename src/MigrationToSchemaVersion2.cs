using System.Collections.Generic;

/// <summary>
/// Converts power-up and boov move dictionaries into bitfields plus per-index lists.
/// </summary>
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
		object obj;
		Dictionary<string, object> dict;
		if (data.TryGetValue("Powerup", out dict) && dict.TryGetValue("p", out obj))
		{
			Dictionary<string, object> subdict = obj as Dictionary<string, object>;
			if (subdict != null)
			{
				var powerUpIDs = new List<string>()
				{
					"Rainbowfy",
					"CrossClear",
					"MagneticPowerup",
				};
				// Three IDs fit in one byte, so only bytes[0] is written; ID order fixes bit
				// positions.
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
							if (powerUpData.TryGetValue("c", out obj) && obj is long)
							{
								// Lists are padded so list index equals the ID's bit index;
								// missing entries read as 0.
								while (unlockCounts.Count <= powerUpIndex)
								{
									unlockCounts.Add(0);
								}
								unlockCounts[powerUpIndex] = (int)(long)obj;
							}
							if (powerUpData.TryGetValue("f", out obj) && obj is long)
							{
								while (frenzyCounts.Count <= powerUpIndex)
								{
									frenzyCounts.Add(0);
								}
								frenzyCounts[powerUpIndex] = (int)(long)obj;
							}
						}
					}
				}
				dict["pu"] = GetSerializedBitfieldFromBytes(bytes);
				dict["pc"] = unlockCounts;
				dict["pfc"] = frenzyCounts;
			}
			dict.Remove("p");
		}
	}

	private void MigrateBoovMoves(Dictionary<string, Dictionary<string, object>> data)
	{
		object obj;
		Dictionary<string, object> dict;
		if (data.TryGetValue("BoovMoves", out dict) && dict.TryGetValue("b", out obj))
		{
			Dictionary<string, object> subdict = obj as Dictionary<string, object>;
			if (subdict != null)
			{
				var boovMoveIDs = new List<string>()
				{
					"GravityGizmo",
					"MusicalMixUp",
					"ShushStick",
				};
				var unlockBytes = new byte[(boovMoveIDs.Count + 7) / 8];
				var forceDisableBytes = new byte[(boovMoveIDs.Count + 7) / 8];
				// Cooldowns are padded with 0 so list index equals bit index.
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
							if (boovMoveData.TryGetValue("r", out obj))
							{
								while (remainingCooldowns.Count <= boovMoveIndex)
								{
									remainingCooldowns.Add(0f);
								}
								// Cooldown may be stored as an integer or a double.
								remainingCooldowns[boovMoveIndex] = GetFloatFromObject(obj);
							}
							if (boovMoveData.TryGetValue("fd", out obj) && GetBoolFromObject(obj))
							{
								forceDisableBytes[0] |= (byte)(1 << boovMoveIndex);
							}
						}
					}
				}
				dict["bu"] = GetSerializedBitfieldFromBytes(unlockBytes);
				dict["bf"] = GetSerializedBitfieldFromBytes(forceDisableBytes);
				dict["br"] = remainingCooldowns;
			}
			// Old dictionary removed even if malformed.
			dict.Remove("b");
		}
	}
}

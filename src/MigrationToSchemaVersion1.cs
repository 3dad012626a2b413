/*
 * Rewrites old layouts in the Progression, Boosters, Characters and Coins states into compact
 * forms. Per-item maps become Base64 bitfields or lists, and per-level and per-challenge maps
 * become a few summary values. Each step acts only when its state and old key exist, writes the
 * new keys, then removes the old key. If the old value is not a map, the old key is still removed
 * and no new keys are written. Progression runs both its level and gate conversions on the same
 * state map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MigrationToSchemaVersion1 : BasePreUpdate3Migration
{
	/// <summary>
	/// Names of the states that Migrate reads and changes; they match the keys looked up in data
	/// below.
	/// </summary>
	private static readonly List<string> kInvolvedStateNames = new List<string>() { "Progression", "Boosters", "Characters", "Coins" };
	
	public override List<string> InvolvedStateNames { get { return kInvolvedStateNames; } }
	
	public override void Migrate(Dictionary<string, Dictionary<string, object>> data)
	{
		MigrateProgression(data);
		MigrateBoosters(data);
		MigrateCharacters(data);
		MigrateRewards(data);
	}
	
	private void MigrateProgression(Dictionary<string, Dictionary<string, object>> data)
	{
		Dictionary<string, object> progressionDict;
		if (data.TryGetValue("Progression", out progressionDict))
		{
			MigrateLevelProgression(progressionDict);
			MigrateGateProgression(progressionDict);
		}
	}

	private void MigrateBoosters(Dictionary<string, Dictionary<string, object>> data)
	{
		object storedValue;
		Dictionary<string, object> boostersDict;
		if (data.TryGetValue("Boosters", out boostersDict) && boostersDict.TryGetValue("b", out storedValue))
		{
			Dictionary<string, object> subdict = storedValue as Dictionary<string, object>;
			if (subdict != null)
			{
				var boosterIDs = new List<string>()
				{
					"SpawnRainbowsBooster",
					"ExtraMovesBooster",
					"ExtraTimeBooster",
					"BoovPowerBooster",
				};
				// One bit per booster, rounded up to whole bytes: four IDs need one byte, so every
				// set bit goes into bytes[0]. Example: ExtraMovesBooster and BoovPowerBooster set
				// bits 1 and 3, giving 0x0A, stored as Cg.
				var bytes = new byte[(boosterIDs.Count + 7) / 8];
				foreach (var kvp in subdict)
				{
					int boosterIndex = boosterIDs.IndexOf(kvp.Key);
					if (boosterIndex >= 0)
					{
						// A known key that is present marks the booster unlocked whatever its
						// value; unknown names are ignored.
						bytes[0] |= (byte)(1 << boosterIndex);
					}
				}
				boostersDict["bu"] = GetSerializedBitfieldFromBytes(bytes);
			}
			// The old key is removed even when its value was not a map.
			boostersDict.Remove("b");
		}
	}

	private void MigrateCharacters(Dictionary<string, Dictionary<string, object>> data)
	{
		object storedValue;
		Dictionary<string, object> charactersDict;
		if (data.TryGetValue("Characters", out charactersDict) && charactersDict.TryGetValue("c", out storedValue))
		{
			Dictionary<string, object> subdict = storedValue as Dictionary<string, object>;
			if (subdict != null)
			{
				var characterIDs = new List<string>()
				{
					"Oh",
					"Tip",
					"Smek",
				};
				// Three characters fit in one byte. Example: Oh and Smek set bits 0 and 2, giving
				// 0x05, stored as BQ.
				var bytes = new byte[(characterIDs.Count + 7) / 8];
				foreach (var kvp in subdict)
				{
					int characterIndex = characterIDs.IndexOf(kvp.Key);
					if (characterIndex >= 0)
					{
						bytes[0] |= (byte)(1 << characterIndex);
					}
				}
				charactersDict["cu"] = GetSerializedBitfieldFromBytes(bytes);
			}
			charactersDict.Remove("c");
		}
	}

	private void MigrateRewards(Dictionary<string, Dictionary<string, object>> data)
	{
		object storedValue;
		Dictionary<string, object> coinsDict;
		if (data.TryGetValue("Coins", out coinsDict) && coinsDict.TryGetValue("c", out storedValue))
		{
			Dictionary<string, object> subdict = storedValue as Dictionary<string, object>;
			if (subdict != null)
			{
				// The new cu value is the list of key names from the old c map; their values are
				// dropped.
				var keys = new List<string>();
				foreach (var kvp in subdict)
				{
					if (!keys.Contains(kvp.Key))
					{
						keys.Add(kvp.Key);
					}
				}
				coinsDict["cu"] = keys;
			}
			coinsDict.Remove("c");
		}
	}

	private void MigrateLevelProgression(Dictionary<string, object> progressionStateData)
	{
		object storedValue;
		if (progressionStateData.TryGetValue("lv", out storedValue))
		{
			Dictionary<string, object> subdict = storedValue as Dictionary<string, object>;
			if (subdict != null)
			{
				// Defaults are no level visited and state 0, the same state used when a level was
				// completed or never entered.
				int lastVisitedLevel = 0;
				int visitedLevelState = 0; // None
				// Bytes are filled from the end, so level 1 sits in the last byte, the same order
				// PersistentDataBitfield reads.
				byte[] levelStars = new byte[50]; // 2bpp x 200 levels
				byte[] levelDifficults = new byte[25]; // 1bpp x 200 levels
				List<int> levelScores = new List<int>();
				foreach (var kvp in subdict)
				{
					if (kvp.Key.StartsWith("Level "))
					{
						// Keys look like "Level 12"; the text after the six-character prefix is
						// the level number.
						int levelNumber = (kvp.Key.Substring(6)).ToInt();
						Dictionary<string, object> levelProgressionData = kvp.Value as Dictionary<string, object>;
						if (levelProgressionData != null)
						{
							if (levelNumber > 0 && levelProgressionData.TryGetValue("sc", out storedValue) && storedValue is long)
							{
								// The list is padded with zeros so index levelNumber - 1 exists,
								// and levels without a score stay 0. Example: only Level 3 with sc
								// 1200 gives [0, 0, 1200].
								while (levelScores.Count < levelNumber)
								{
									levelScores.Add(0);
								}
								levelScores[levelNumber - 1] = (int)(long)storedValue;
							}
							// The difficulty bit is set when sd is absent or truthy; it stays
							// clear only when sd is present and GetBoolFromObject gives false.
							// Example: Level 10 is bit 9, byte index 1, bit 1, so
							// levelDifficults[23] gets 0x02.
							if (levelNumber > 0 && (!levelProgressionData.TryGetValue("sd", out storedValue) || GetBoolFromObject(storedValue)))
							{
								int byteIndex = levelNumber - 1 >> 3; // same as divide by 8
								int bitIndex = (levelNumber - 1) & 7; // same as modulo 8
								levelDifficults[levelDifficults.Length - byteIndex - 1] |= (byte)(1 << bitIndex);
							}
							if (levelNumber > 0 && levelProgressionData.TryGetValue("s", out storedValue) && storedValue is long && (long)storedValue > 0)
							{
								int bitOffset = (levelNumber - 1) * 2; // 2 bits per level for star data
								int byteIndex = bitOffset >> 3; // same as divide by 8
								int bitIndex = bitOffset & 7; // same as modulo 8
								// Stars are clamped to 3 to fit two bits. Example: Level 4 with 5
								// stars has bit offset 6 and byte index 0, so levelStars[49] gets
								// 3 << 6 = 0xC0.
								levelStars[levelStars.Length - byteIndex - 1] |= (byte)(Mathf.Min(3, (int)(long)storedValue) << bitIndex);
							}
							// A level at or beyond the current candidate replaces it. A completed
							// level points to the next level with state 0. Otherwise the level
							// itself is kept, with state 0 when not entered, 1 when entered and
							// not failed, and 2 when entered and failed. Example: Level 7
							// completed and Level 8 entered and failed give lr 8, lrs 2 in either
							// visiting order.
							if (levelNumber >= lastVisitedLevel)
							{
								bool completed = false;
								bool entered = false;
								bool failed = false;
								if (levelProgressionData.TryGetValue("c", out storedValue))
								{
									completed = GetBoolFromObject(storedValue);
								}
								if (levelProgressionData.TryGetValue("e", out storedValue))
								{
									entered = GetBoolFromObject(storedValue);
								}
								if (levelProgressionData.TryGetValue("p", out storedValue))
								{
									failed = GetBoolFromObject(storedValue);
								}
								if (completed)
								{
									lastVisitedLevel = levelNumber + 1;
									visitedLevelState = 0;
								}
								else
								{
									lastVisitedLevel = levelNumber;
									visitedLevelState = !entered ? 0 : !failed ? 1 : 2;
								}
							}
						}
					}
				}
				// Output keys: lr is the last visited level, lrs its state, ls the scores, lsr the
				// star bits and lsd the difficulty bits.
				progressionStateData["lr"] = lastVisitedLevel;
				progressionStateData["lrs"] = visitedLevelState;
				progressionStateData["ls"] = levelScores;
				progressionStateData["lsr"] = GetSerializedBitfieldFromBytes(levelStars);
				progressionStateData["lsd"] = GetSerializedBitfieldFromBytes(levelDifficults);
			}
			progressionStateData.Remove("lv");
		}
	}

	private void MigrateGateProgression(Dictionary<string, object> progressionStateData)
	{
		object storedValue;

		if (progressionStateData.TryGetValue("sc", out storedValue))
		{
			Dictionary<string, object> subdict = storedValue as Dictionary<string, object>;
			if (subdict != null)
			{
				int lastChallengeVisited = -1;
				bool lastChallengeCompleted = false;
				bool lastChallengeAborted = false;
				long remainingUnavailabilityTicks = long.MaxValue;
				foreach (var kvp in subdict)
				{
					// A key like "Challenge3" becomes zero-based index 2.
					int challengeNumber = (kvp.Key.Replace("Challenge", string.Empty)).ToInt() - 1;
					Dictionary<string, object> challengeProgressionData = kvp.Value as Dictionary<string, object>;
					// Only challenges after the latest locked one found so far are considered; the
					// start value -1 lets index 0 qualify.
					if (challengeProgressionData != null && challengeNumber > lastChallengeVisited)
					{
						bool locked = false;
						bool completed = false;
						bool aborted = false;
						long unavailabilityTicks = 0;
						if (challengeProgressionData.TryGetValue("u", out storedValue))
						{
							locked = GetBoolFromObject(storedValue);
						}
						if (challengeProgressionData.TryGetValue("c", out storedValue))
						{
							completed = GetBoolFromObject(storedValue);
						}
						if (challengeProgressionData.TryGetValue("a", out storedValue))
						{
							aborted = GetBoolFromObject(storedValue);
						}
						if (challengeProgressionData.TryGetValue("ud", out storedValue) && storedValue is long)
						{
							unavailabilityTicks = (long)storedValue;
						}
						// A locked challenge becomes the recorded one, with its completed and
						// aborted flags. An unlocked one with a positive unavailability other than
						// DateTime.MaxValue.Ticks sets scd, which otherwise stays long.MaxValue.
						if (locked)
						{
							lastChallengeVisited = challengeNumber;
							lastChallengeCompleted = completed;
							lastChallengeAborted = aborted;
						}
						else if (unavailabilityTicks > 0 && unavailabilityTicks != DateTime.MaxValue.Ticks)
						{
							remainingUnavailabilityTicks = unavailabilityTicks;
						}
					}
				}
				progressionStateData["scr"] = lastChallengeVisited;
				// The flags are written as 0 or 1 integers, and scr stays -1 when no locked
				// challenge was found.
				progressionStateData["scc"] = !lastChallengeCompleted ? 0 : 1;
				progressionStateData["sca"] = !lastChallengeAborted ? 0 : 1;
				progressionStateData["scd"] = remainingUnavailabilityTicks;
			}
			progressionStateData.Remove("sc");
		}
		if (progressionStateData.TryGetValue("pa", out storedValue))
		{
			Dictionary<string, object> subdict = storedValue as Dictionary<string, object>;
			if (subdict != null)
			{
				var gateUnlockIDs = new List<string>();
				foreach (var kvp in subdict)
				{
					Dictionary<string, object> gateProgressionData = kvp.Value as Dictionary<string, object>;
					// Keeps each non-empty string w once, in first-seen order; entries without a
					// string w are skipped.
					if (gateProgressionData != null && gateProgressionData.TryGetValue("w", out storedValue) && storedValue is string
						&& !string.IsNullOrEmpty((string)storedValue) && !gateUnlockIDs.Contains((string)storedValue))
					{
						gateUnlockIDs.Add((string)storedValue);
					}
				}
				progressionStateData["pga"] = gateUnlockIDs;
			}
			progressionStateData.Remove("pa");
		}
	}
}

/*
 * Holds a gate's id and its ordered challenges. WorldMap numbers the gate, and the same call
 * numbers each challenge by its list position.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProgressionGate : ScriptableObject
{
	public string Id;
	public List<SlushiousChallengeLevel> Challenges = new List<SlushiousChallengeLevel>();

	private int _worldNumber = -1;
	public int WorldNumber { get { return _worldNumber; } }
	private int _gateNumber = -1;
	public int GateNumber { get { return _gateNumber; } }
	public void SetWorldMapInfo(int worldNumber, int gateNumber)
	{
		_worldNumber = worldNumber;
		_gateNumber = gateNumber;
		for (int i = 0; i < Challenges.Count; ++i)
		{
			// Numbers start at 1, so the first challenge gets 1.
			Challenges[i].SetWorldMapInfo(i + 1);
		}
	}
}

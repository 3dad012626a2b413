/*
 * Holds the wheel's rewards with separate weights for a normal spin, the first respin ever and
 * later respins, plus a cooldown, and indexes the rewards by linked givable id on enable.
 */
using System;
using System.Collections.Generic;

public class WheelOfSmekData : DataPage
{
	[Serializable]
	public class Reward
	{
		public string LinkedGivableId;
		public int Weight = 1;
		public int FirstRespinEverWeight = 1;
		public int RespinWeight = 1;
	}
	
	public List<Reward> Rewards;
	
	public int Cooldown = 24 * 60 * 60; // 24 hours

	private Dictionary<string, Reward> _idToRewardMap;
	
	//---------------------------------------------------------------------

	protected override void OnEnable()
	{
		base.OnEnable();
		
		_idToRewardMap = new Dictionary<string, Reward>();
		foreach (Reward reward in Rewards)
		{
			// Rewards without an id stay in the list but cannot be looked up, and a duplicate id
			// keeps only the last reward.
			if (!String.IsNullOrEmpty(reward.LinkedGivableId))
			{
				_idToRewardMap[reward.LinkedGivableId] = reward;
			}
		}
	}

	public Reward GetRewardById(string id)
	{
		Reward reward = null;
		_idToRewardMap.TryGetValue(id, out reward);
		
		return reward;
	}

	public void AddReward(Reward reward)
	{
		// Add throws on a duplicate or null id before the list changes.
		_idToRewardMap.Add(reward.LinkedGivableId, reward);
		Rewards.Add(reward);
	}
}

/*
 * Loads wheel settings and per-reward weights from remote resources into
 * Database.Instance.WheelOfSmekData. Init binds the config and reward resource classes to their
 * handlers, then calls ProcessData. OnPreDataProcess resets WheelOfSmekData to defaults and
 * OnPostDataProcess marks it dirty. The reward handler derives a reward id from the resource uid
 * and either updates the matching reward or creates and adds a new one.
 */
using Swrve.ResourceManager;
using System;

/// <summary>
/// Handles the parsing of AB testing data from SwrveSDK resources and mapping them to our database.
/// </summary>
public class WheelABTestingDataHandler: BaseABTestingDataHandler
{
	public override void Init(SwrveSDK swrveSDK)
	{
		base.Init(swrveSDK);

		MapResourceClass("wheel_of_smek_config", ManageWheelOfSmekConfigResource);
		MapResourceClass("wheel_of_smek_reward", ManageWheelOfSmekRewardResource);

		ProcessData();
	}

    public override void OnPreDataProcess()
    {
        Database.Instance.ResetToDefaultData(ref Database.Instance.WheelOfSmekData);
    }

    public override void OnPostDataProcess()
    {
        Database.Instance.WheelOfSmekData.SetDirty();
    }

	private void ManageWheelOfSmekConfigResource(SwrveResource res)
	{
		int cooldown;
		// Cooldown changes only when the attribute holds a real value; the 0 fallback is never
		// stored.
		if (res.TryGetAttribute("cooldown", 0, out cooldown))
		{
			Database.Instance.WheelOfSmekData.Cooldown = cooldown;
		}
	}

    private void ManageWheelOfSmekRewardResource(SwrveResource res)
	{
        // Find out which reward we're talking about
		string resourceId = res.GetUid();
        // GetUid returns the trimmed uid or null; resources without the wosreward_ prefix are
        // skipped.
        if (resourceId == null || !resourceId.StartsWith("wosreward_"))
        {
            return;
        }
        // Strips the prefix: a uid of "wosreward_coins" gives the reward id "coins", also used as
        // LinkedGivableId for a new reward.
        string rewardId = resourceId.Remove(0, "wosreward_".Length);

        // Get data or create it if it doesn't exist yet
        WheelOfSmekData.Reward reward = Database.Instance.WheelOfSmekData.GetRewardById(rewardId);
        if (reward == null)
        {
            reward = new WheelOfSmekData.Reward();
            reward.LinkedGivableId = rewardId;
            // A new reward is filled before AddReward, so it enters the database with its weights
            // already set.
            ManageWheelOfSmekReward(res, rewardId, reward);
            Database.Instance.WheelOfSmekData.AddReward(reward);
        }
        else
        {
            // An existing reward is updated in place; weights missing from the resource keep their
            // current values.
            ManageWheelOfSmekReward(res, rewardId, reward);
        }
	}

    private void ManageWheelOfSmekReward(SwrveResource res, string rewardId, WheelOfSmekData.Reward reward)
    {
        // Manage weight
        int weight;
        // The -1 fallback is never assigned, since a false return skips the assignment; the same
        // holds for both respin weights.
        if (res.TryGetAttribute("weight", -1, out weight))
        {
            reward.Weight = weight;
        }

        // Manage first respin weight
        int firstRespinWeight;
        if (res.TryGetAttribute("first_respin_weight", -1, out firstRespinWeight))
        {
            reward.FirstRespinEverWeight = firstRespinWeight;
        }

        // Manage respin weight
        int respinWeight;
        if (res.TryGetAttribute("respin_weight", -1, out respinWeight))
        {
            reward.RespinWeight = respinWeight;
        }
    }
}

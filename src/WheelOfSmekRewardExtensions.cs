/// <summary>
/// Chooses a reward's weight: during a pending respin, FirstRespinEverWeight until that respin is
/// completed, then RespinWeight; otherwise Weight.
/// </summary>
public static class WheelOfSmekRewardExtensions
{
    public static int GetContextualWeight(this WheelOfSmekData.Reward reward)
    {
        if (HomePlayerProfile.Instance != null && HomePlayerProfile.WheelOfSmek.HasPendingRespin)
            return !HomePlayerProfile.WheelOfSmek.FirstRespinCompleted ? reward.FirstRespinEverWeight : reward.RespinWeight;
        else
            return reward.Weight;
    }
}

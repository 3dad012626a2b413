/*
 * Picks one mystery-box reward at random and grants it. AwardMysteryBoxGift first keeps only the
 * possible contents whose linked givable is unlocked. It then makes a weighted roll over that
 * list. The chosen givable is flagged as a mystery gift, queued for feedback and given through the
 * reward system. If the roll yields nothing, nothing is granted.
 */
using UnityEngine;
using System.Collections.Generic;

using MysteryBoxItem = MysteryBoxData.MysteryBoxItem;
using GivableItem = RewardablesData.GivableItem;

public class MysteryBoxGifLib : MonoBehaviour
{
  public static void AwardMysteryBoxGift()
  {
    List<MysteryBoxItem> availableGifts = GetAvailableGifts();
    MysteryBoxItem mysteryBoxGift = RollForMysteryBoxGift(availableGifts);
    if (mysteryBoxGift == null)
    {
      return;
    }
    GivableItem givable = Database.Instance.RewardablesData.GetGivableItemByName(mysteryBoxGift.LinkedGivableId);
    
    givable.IsMysteryGift = true;

    RewardFeedBackManager.Instance.EnqueuePendingFeedback(givable);
    RewardSystemLib.Give(givable);
    
    if (givable.ItemType == GivableItem.Type.Coin)
    {
      // Coin rewards also add their amount to the pending virtual-currency feedback total.
      RewardFeedBackManager.Instance.VirtualCurrencyPendingFeedback += givable.Amount;
    }
    
  }
  
  private static List<MysteryBoxItem> GetAvailableGifts()
  {
    List<MysteryBoxItem> availableGifts = new List<MysteryBoxItem>();

    foreach(MysteryBoxItem currentMysteryBoxItem in Database.Instance.MysteryBoxData.MysteryBoxPossibleContent)
    {
      GivableItem currentGivable = Database.Instance.RewardablesData.GetGivableItemByName(currentMysteryBoxItem.LinkedGivableId);
      
      // Check currently available rewards
      if (RewardSystemLib.ItemIsUnlocked(currentGivable))
      {
        availableGifts.Add(currentMysteryBoxItem);
      }
    }
    
    return availableGifts;
  }
  
  private static MysteryBoxItem RollForMysteryBoxGift(List<MysteryBoxItem> AvailableGifts)
  {
    int weight = 0;
    foreach(MysteryBoxItem currentAvailableGift in AvailableGifts)
    {
      weight += currentAvailableGift.Weight;
    }

    // The integer overload excludes the upper bound, so with weights 3 and 1 the value is 0..3:
    // 0-2 pick the first item and 3 picks the second.
    int attemptValue = Random.Range(0, weight);
    
    foreach(MysteryBoxItem currentGift in AvailableGifts)
    {
      if (attemptValue < currentGift.Weight )
      {
        return currentGift;
      }
      else
      {
        attemptValue -= currentGift.Weight;
      }
    }
    
    // Reached when the list is empty or every weight is zero, since Range(0, 0) returns 0 and 0 is
    // not below a zero weight.
    return null;
  }
  
}

/*
 * Rebuilds the rewardables tables, unlockable and givable items, from SDK resources. Init maps
 * three resource classes to handlers and then calls ProcessData, while the pre-process hook resets
 * RewardablesData to its defaults and the post-process hook flags it dirty. The unlockable and
 * givable handlers keep only resources whose uid carries their prefix, and strip that prefix to
 * get the item name. They then either update the stored item of that name or build a new one, fill
 * it from the attributes and add it. ForceProcessNewGivableResource lets callers add a single
 * givable by uid outside that pass.
 */
using UnityEngine;
using Swrve.ResourceManager;
using System;
using System.Collections.Generic;

public class RewardablesABTestingDataHandler : BaseABTestingDataHandler
{
  #region Rewardables Data
  public override void Init(SwrveSDK swrveSDK)
  {
    base.Init(swrveSDK);

    // The mapping key is the resource class; the uid prefix checks inside each handler then decide
    // which resources of that class are used.
    MapResourceClass("rewardables_unlockables", HandleUnlockableResource);
    MapResourceClass("rewardables_givables", HandleGivableResource);
    MapResourceClass("rewardables_minigifts", HandleMiniGiftResource);

    // Called last, once all three mappings are in place.
    ProcessData();
  }

  public override void OnPreDataProcess()
  {
    // Passed by ref, so ResetToDefaultData may replace the stored field itself and not only its
    // contents.
    Database.Instance.ResetToDefaultData(ref Database.Instance.RewardablesData);
  }

  public override void OnPostDataProcess()
  {
    Database.Instance.RewardablesData.SetDirty();
  }

  private void HandleMiniGiftResource(SwrveResource res)
  {
    
  }

  private void AddMiniLevelGift(SwrveResource res, string giftName)
  {
    RewardablesData.UnlockableItem miniGift = new RewardablesData.UnlockableItem();
    miniGift.Id = giftName;
    HandleUnlockableItem(res, giftName, miniGift);

    Database.Instance.RewardablesData.AddMiniMapGifts(miniGift);
  }
  #endregion

  #region Givables

  private void HandleGivableResource(SwrveResource res)
  {
    string uid = res.GetUid();
    const string KGivablePrefix = "givable_";
    // A null uid or one without the prefix is skipped. Example: "givable_coin_pack" gives the name
    // "coin_pack".
    if (uid == null || !uid.StartsWith(KGivablePrefix))
    {
      return;
    }

    string givableName = uid.Remove(0, KGivablePrefix.Length);
    // A match is updated in place, so attributes missing from the resource keep the values the
    // stored item already has.
    var existingGivable = Database.Instance.RewardablesData.GetGivableItemByName(givableName);

    //add new givable
    if (existingGivable == null)
    {
      AddNewGivableItem(res, givableName);
    }
    else
    {
      HandleGivableItem(res, givableName, existingGivable);
    }
  }

  private void AddNewGivableItem(SwrveResource res, string givableName)
  {
    // The item is filled before AddGivableItem, so it is complete when stored;
    // ForceProcessNewGivableResource reuses this path.
    RewardablesData.GivableItem newGivable = new RewardablesData.GivableItem();
    newGivable.Id = givableName;
    HandleGivableItem(res, givableName, newGivable);
    Database.Instance.RewardablesData.AddGivableItem(newGivable);
  }
  #endregion

  #region Unlockables

  private void HandleUnlockableResource(SwrveResource res)
  {
    string uid = res.GetUid();
    const string KUnlockablePrefix = "unlockable_";

    // Same filter as for givables: "unlockable_level_5" yields the name "level_5", and null or
    // unprefixed uids are ignored.
    if (uid == null || !uid.StartsWith(KUnlockablePrefix))
    {
      return;
    }

    string unlockableName = uid.Remove(0, KUnlockablePrefix.Length);
    var existingUnlockable = Database.Instance.RewardablesData.GetUnlockableItemByName(unlockableName);

    //add new unlockable
    if (existingUnlockable == null)
    {
      AddNewUnlockableItem(res, unlockableName);
    }
    else
    {
      HandleUnlockableItem(res, unlockableName, existingUnlockable);
    }
  }

  private void AddNewUnlockableItem(SwrveResource res, string unlockableName)
  {
    RewardablesData.UnlockableItem newUnlockable = new RewardablesData.UnlockableItem();
    newUnlockable.Id = unlockableName;
    HandleUnlockableItem(res, unlockableName, newUnlockable);
    Database.Instance.RewardablesData.AddUnlockableItem(newUnlockable);
  }

  /// <summary>
  /// Each field is set only when TryGetAttribute returns true. For every attribute the resource
  /// lacks, a new item keeps its constructed value and an existing item keeps its earlier value.
  /// The middle argument of each call is the fallback handed to TryGetAttribute.
  /// </summary>
  private void HandleUnlockableItem(SwrveResource res, string unlockableName, RewardablesData.UnlockableItem item)
  {
    string uid = res.GetUid();
    string stringValue;
    int intValue;
    bool boolValue;

    if (res.TryGetAttribute("level", null, out stringValue))
    {
      item.LevelNumber = stringValue;
    }

    if (res.TryGetAttribute("collected_stars", 1, out intValue))
    {
      item.CollectedStars = intValue;
    }

    if (res.TryGetAttribute("sprite_name", null, out stringValue))
    {
      item.SpriteName = stringValue;
    }

    if (res.TryGetAttribute("is_gift", false, out boolValue))
    {
      item.IsGift = boolValue;
    }

    if (res.TryGetAttribute("amount", 1, out intValue))
    {
      item.Amount = intValue;
    }

    // The type text goes through GetUnlockableItemType. An unmatched code returns null and
    // ItemType stays as it was. Example: "booster" sets Booster, while "Booster" or "boosters"
    // change nothing.
    if (res.TryGetAttribute("type", null, out stringValue))
    {
      RewardablesData.UnlockableItem.Type? parsedItemType = GetUnlockableItemType(stringValue);

      if (parsedItemType != null)
      {
        item.ItemType = parsedItemType.Value;
      }
    }
  }

  /// <summary>
  /// Same pattern as HandleUnlockableItem, with the givable attributes including is_mystery_gift;
  /// absent attributes and unknown type codes leave the item's fields untouched.
  /// </summary>
  private void HandleGivableItem(SwrveResource res, string givableName, RewardablesData.GivableItem item)
  {
    string uid = res.GetUid();
    string stringValue;
    int intValue;
    bool boolValue;

    if (res.TryGetAttribute("sprite_name", null, out stringValue))
    {
      item.SpriteName = stringValue;
    }

    if (res.TryGetAttribute("is_gift", false, out boolValue))
    {
      item.IsGift = boolValue;
    }

    if (res.TryGetAttribute("is_mystery_gift", false, out boolValue))
    {
      item.IsMysteryGift = boolValue;
    }

    if (res.TryGetAttribute("amount", 1, out intValue))
    {
      item.Amount = intValue;
    }

    if (res.TryGetAttribute("type", null, out stringValue))
    {
      RewardablesData.GivableItem.Type? parsedItemType = GetUGivableItemType(stringValue);

      if (parsedItemType != null)
      {
        item.ItemType = parsedItemType.Value;
      }
    }
  }
  #endregion

  #region Force new givable
  /// <summary>
  /// Adds one givable by full uid on demand; for example, "givable_life" stores a new item named
  /// "life". Returns true only when IsDataInvalidated is set, the resource manager and the resource
  /// exist, the resource belongs to rewardables_givables, and no givable of that name is stored
  /// yet. An existing givable is not updated and yields false. resourceUid must not be null, since
  /// StartsWith is called on it first.
  /// </summary>
  public bool ForceProcessNewGivableResource(string resourceUid)
  {
    if (!resourceUid.StartsWith("givable_"))
    {
      return false;
    }

    const string KGivablePrefix = "givable_";
    string realGivableName = resourceUid.Remove(0, KGivablePrefix.Length);
    if (IsDataInvalidated && _swrveSDK.ResourceManager != null)
    {
      SwrveResource resource = _swrveSDK.ResourceManager.GetResource(resourceUid);
      // The class check stops a uid that has the right prefix but comes from another resource
      // class from being read as a givable.
      if (resource != null && resource.GetResourceClass() == "rewardables_givables")
      {
        var existingGivable = Database.Instance.RewardablesData.GetGivableItemByName(realGivableName);
        if (existingGivable == null)
        {
          AddNewGivableItem(resource, realGivableName);
          return true;
        }
      }
    }

    return false;
  }
  #endregion

  #region Item Types

  /// <summary>
  /// Exact, case-sensitive match on the code, unlike the lowercased lookups in the store handler:
  /// "coin" maps to Coin, but "Coin" returns null. Note that "unlimited_life" maps to
  /// UnlimitedLifeHour.
  /// </summary>
  private RewardablesData.GivableItem.Type? GetUGivableItemType(string typeCode)
  {
    switch (typeCode)
    {
    case "coin":
      {
        return RewardablesData.GivableItem.Type.Coin;
      }
    case "life":
      {
        return RewardablesData.GivableItem.Type.Life;
      }
    case "unlimited_life":
      {
        return RewardablesData.GivableItem.Type.UnlimitedLifeHour;
      }

    case "rainbowfyPowerUp":
      {
        return RewardablesData.GivableItem.Type.RainbowfyPowerUp;
      }

    case "crossClearPowerUp":
      {
        return RewardablesData.GivableItem.Type.CrossClearPowerUp;
      }

    case "magneticPowerUp":
      {
        return RewardablesData.GivableItem.Type.MagneticPowerUp;
      }
    case "allPowerUps":
      {
        return RewardablesData.GivableItem.Type.AllPowerUps;
      }

    case "ohBoovMove":
      {
        return RewardablesData.GivableItem.Type.OhBoovMove;
      }
    case "tipBoovMove":
      {
        return RewardablesData.GivableItem.Type.TipBoovMove;
      }
    case "smekBoovMove":
      {
        return RewardablesData.GivableItem.Type.SmekBoovMove;
      }
    case "lucyBoovMove":
      {
        return RewardablesData.GivableItem.Type.LucyBoovMove;
      }
    case "pigBoovMove":
      {
        return RewardablesData.GivableItem.Type.PigBoovMove;
      }
    case "wheelOfSmekSpin":
      {
        return RewardablesData.GivableItem.Type.WheelOfSmekSpin;
      }

    default:
      break;
    }
    return null;
  }

  /// <summary>
  /// Same exact-match rule for unlockable codes. Here the coin code is the plural "coins", and
  /// "wheel" maps to WheelOfSmek; unmatched codes return null.
  /// </summary>
  private RewardablesData.UnlockableItem.Type? GetUnlockableItemType(string typeCode)
  {
    switch (typeCode)
    {
    case "powerUp":
      {
        return RewardablesData.UnlockableItem.Type.PowerUP;
      }

    case "characterBoovMove":
      {
        return RewardablesData.UnlockableItem.Type.CharacterBoovMove;
      }

    case "booster":
      {
        return RewardablesData.UnlockableItem.Type.Booster;
      }

    case "character":
      {
        return RewardablesData.UnlockableItem.Type.Character;
      }

    case "wheel":
      {
        return RewardablesData.UnlockableItem.Type.WheelOfSmek;
      }

    case "coins":
      {
        return RewardablesData.UnlockableItem.Type.Coins;
      }

    case "mysteryBox":
      {
        return RewardablesData.UnlockableItem.Type.MysteryBox;
      }

    default:
      break;
    }
    return null;
  }
  #endregion
}

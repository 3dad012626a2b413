/*
 * Rebuilds the store data from SDK resources: listings, IAP and virtual-currency purchasables, and
 * a sale-item color style. It also reloads IAP data when needed. Before processing, it records the
 * current IAP purchasable ids and then resets PurchasablesData to defaults; the handlers then
 * update stored entries or add new ones from each resource's attributes. After processing, it
 * flags the data dirty and calls PurchasesManager.LoadIAPData when IAP data was not yet loaded or
 * a new IAP id appeared.
 */
using System;
using UnityEngine;
using Swrve.ResourceManager;
using System.Collections.Generic;

public class StoreABTestingDataHandler : BaseABTestingDataHandler
{
  /// <summary>
  /// Filled in OnPreDataProcess and read in OnPostDataProcess; it is cleared at the start of each
  /// pass, so ids from older passes never count.
  /// </summary>
  private List<string> _previousIapPurchasableIds = new List<string>();

  #region Store Data
  public override void Init(SwrveSDK swrveSDK)
  {
    base.Init(swrveSDK);

    MapResourceClass("store_listing", ManageStoreListingResource);
    MapResourceClass("iap_purchasable", ManageIapPurchasableResource);
    MapResourceClass("virtual_purchasable", ManageVirtualPurchasableResource);
    MapResourceClass("store_appearance", ManageStoreAppearanceResource);

    ProcessData();
  }

  public override void OnPreDataProcess()
  {
    // True when a purchases manager exists but its IAP data is not loaded. In that case a reload
    // happens anyway, so the ids are not recorded.
    bool needToRestarPurchaseSystem = PurchasesManager.Instance != null && !PurchasesManager.Instance.IAPDataLoaded;
    _previousIapPurchasableIds.Clear();

    if (!needToRestarPurchaseSystem)
    {
      for(int i = 0; i < Database.Instance.PurchasablesData.IAPPurchasables.Count; i++)
      {
        _previousIapPurchasableIds.Add(Database.Instance.PurchasablesData.IAPPurchasables[i].Id);
      }
    }

    // The ids must be copied first, since the reset may replace PurchasablesData and lose them.
    Database.Instance.ResetToDefaultData(ref Database.Instance.PurchasablesData);
  }

  public override void OnPostDataProcess()
  {
    bool needToRestarPurchaseSystem = PurchasesManager.Instance != null && !PurchasesManager.Instance.IAPDataLoaded;

    Database.Instance.PurchasablesData.SetDirty();

    // Only an added id forces a reload. Example: with previous ids {a, b}, the result {a, b, c}
    // reloads, while {a} or {b, a} does not.
    if (!needToRestarPurchaseSystem)
    {
      for (int i = 0; i < Database.Instance.PurchasablesData.IAPPurchasables.Count; i++)
      {
        if (!_previousIapPurchasableIds.Contains(Database.Instance.PurchasablesData.IAPPurchasables[i].Id))
        {
          needToRestarPurchaseSystem = true;
          break;
        }
      }
    }

    // Without a purchases manager nothing is reloaded, whatever the flag says.
    if (PurchasesManager.Instance != null)
    {
      if (needToRestarPurchaseSystem)
      {
        PurchasesManager.Instance.LoadIAPData(); 
      }
    }
  }

  private void ManageStoreListingResource(SwrveResource res)
  {
    string uid = res.GetUid();
    const string KStoreListingSuffix = "_listing";
    if (uid == null || !uid.EndsWith(KStoreListingSuffix))
    {
      return;
    }

    // Strips the suffix from the end: "coins_listing" becomes the store id "coins". A null uid or
    // one without the suffix is skipped.
    string storeId = uid.Remove(uid.Length - KStoreListingSuffix.Length, KStoreListingSuffix.Length);
    PurchasablesData.StoreListing existingStoreListing = Database.Instance.PurchasablesData.GetStoreListingByStoreId(storeId);

    // Unlike the other handlers, this one creates no listing; a store id with no stored listing is
    // ignored.
    if (existingStoreListing != null)
    {
      ManageStoreListingListAttributeResource(res, "purchasables", ref existingStoreListing);
      string stringValue;
      if (res.TryGetAttribute("top_seller", null, out stringValue))
      {
        existingStoreListing.TopSeller = stringValue;
      }
    }
  }

  /// <summary>
  /// Replaces the listing's Purchasables with the comma-separated parts of the attribute, but only
  /// when at least one part comes back. A missing attribute, or one yielding no parts, keeps the
  /// current list. Whatever attributeKey is, the parts go into Purchasables.
  /// </summary>
  private void ManageStoreListingListAttributeResource(SwrveResource res, string attributeKey, ref PurchasablesData.StoreListing storeListing)
  {
    string stringValue;
    if (res.TryGetAttribute(attributeKey, null, out stringValue))
    {
      List<string> partsInString = ExtractParts(',', stringValue);
      if (partsInString.Count > 0)
      {
        storeListing.Purchasables.Clear();
        storeListing.Purchasables.AddRange(partsInString);
      }
    }
  }

  private void ManageIapPurchasableResource(SwrveResource res)
  {
    string uid = res.GetUid();

    if (uid == null)
    {
      return;
    }

    // Looked up by the full uid; IAP purchasable uids carry no prefix to strip.
    var existingPurchasableResource = Database.Instance.PurchasablesData.GetPurchasableById(uid);
    if (existingPurchasableResource == null)
    {
      AddNewPurchasableResource(res);
    }
    else
    {
      ManagePurchasableResource(res, existingPurchasableResource);
    }
  }

  private void AddNewPurchasableResource(SwrveResource res)
  {
    string uid = res.GetUid();
    //Parse other iap specific attributes
    int intValue;
    // The return value is ignored. The item is consumable only when the value read equals 1, so 0
    // or 2 make it non-consumable.
    res.TryGetAttribute("is_consumable", 1, out intValue);

    var newPurchasableResource = new PurchasablesData.IAPPurchasable();
    newPurchasableResource.Id = uid;
    (newPurchasableResource as PurchasablesData.IAPPurchasable).IsConsumable = (intValue == 1);

    ManagePurchasableResource(res, newPurchasableResource);

    Database.Instance.PurchasablesData.AddPurchasable(newPurchasableResource);
  }

  #region Force new IAP purchasable
  /// <summary>
  /// Adds one IAP purchasable on demand. Returns true only when IsDataInvalidated is set, the
  /// resource manager and the resource exist, the class is iap_purchasable, and no purchasable with
  /// that uid is stored. An existing purchasable is left unchanged and yields false.
  /// </summary>
  public bool ForceProcessNewIapPurchasableResource(string resourceUid)
  {
    if (IsDataInvalidated && _swrveSDK.ResourceManager != null)
    {
      SwrveResource resource = _swrveSDK.ResourceManager.GetResource(resourceUid);
      if (resource != null && resource.GetResourceClass() == "iap_purchasable")
      {
        var existingPurchasableResource = Database.Instance.PurchasablesData.GetPurchasableById(resourceUid);
        if (existingPurchasableResource == null)
        {
          AddNewPurchasableResource(resource);
          return true;
        }
      }
    }

    return false;
  }
  #endregion

  private void ManageStoreAppearanceResource(SwrveResource res)
  {
    string uid = res.GetUid();

    if (uid == null)
    {
      return;
    }

    // Only the uid "sale_item" is read. The override object is created only when missing, just
    // before the color style is stored in it.
    if (uid == "sale_item")
    {
      string colorStyleValue;
      if (res.TryGetAttribute("color_style", "blue_and_pink", out colorStyleValue))
      {
        if (Database.Instance.PurchasablesData.CoinStoreOverride == null)
        {
          Database.Instance.PurchasablesData.CoinStoreOverride = new PurchasablesData.CoinStoreDataOverride();
        }

        Database.Instance.PurchasablesData.CoinStoreOverride.SaleItemColorStyle = colorStyleValue;
      }
    }
  }

  private void ManageVirtualPurchasableResource(SwrveResource res)
  {
    string uid = res.GetUid();

    if (uid == null)
    {
      return;
    }

    var existingPurchasableResource = Database.Instance.PurchasablesData.GetPurchasableById(uid);

    PurchasablesData.VirtualCurrencyPurchasable virtualPurchasable;
    if (existingPurchasableResource == null)
    {
      // A new virtual purchasable takes its price before the shared attributes are applied. The
      // return value of TryGetAttribute is ignored here, unlike on the update path below.
      int priceValue = 0;
      res.TryGetAttribute("price", 0, out priceValue);

      existingPurchasableResource = new PurchasablesData.VirtualCurrencyPurchasable();
      virtualPurchasable = existingPurchasableResource as PurchasablesData.VirtualCurrencyPurchasable;
      virtualPurchasable.Id = uid;
      virtualPurchasable.Price = priceValue;

      ManagePurchasableResource(res, virtualPurchasable);

      Database.Instance.PurchasablesData.AddPurchasable(virtualPurchasable);
    }
    else
    {
      int priceValue = 0;
      virtualPurchasable = existingPurchasableResource as PurchasablesData.VirtualCurrencyPurchasable;
      // An existing entry's price changes only when the attribute is read.
      if (res.TryGetAttribute("price", 0, out priceValue))
      {
        if (virtualPurchasable.Price != priceValue)
        {
          virtualPurchasable.Price = priceValue;
        }
      }
      ManagePurchasableResource(res, existingPurchasableResource);
    }
  }

  /// <summary>
  /// Fills the fields shared by IAP and virtual purchasables. The items attribute is a
  /// ';'-separated list of "type,quantity" pairs; for example, "coin,100;life,5" yields Coin x100
  /// and Life x5. Entries without exactly two parts, with an unknown type, or with a non-integer
  /// quantity are skipped, so "coin,100;gem,5" keeps only the coin entry.
  /// </summary>
  private void ManagePurchasableResource(SwrveResource res, PurchasablesData.BasePurchasable purchasable)
  {
    string uid = res.GetUid();
    List<string> partsInString;
    string stringValue;

    //Items
    if (res.TryGetAttribute("items", null, out stringValue))
    {
      bool itemsCleared = false;
      partsInString = ExtractParts(';', stringValue);
      for (int i = 0; i < partsInString.Count; i++)
      {
        List<string> parts = ExtractParts(',', partsInString[i]);
        if (parts.Count == 2)
        {
          PurchasablesData.PurchasableItemType? itemType = GetPurchasableItemType(parts[0].Trim());
          if (itemType != null)
          {
            int quantity = -1;
            // int.TryParse accepts surrounding whitespace, so "life, 5" still yields 5.
            if (int.TryParse(parts[1], out quantity))
            {
              // The old items are cleared only when the first valid entry appears, so an items
              // string with no valid entry keeps the previous list.
              if (!itemsCleared)
              {
                itemsCleared = true;
                purchasable.Items.Clear();
              }

              PurchasablesData.PurchasableItem purchasableItem = new PurchasablesData.PurchasableItem();
              purchasableItem.Type = itemType.Value;
              purchasableItem.Quantity = quantity;

              purchasable.Items.Add(purchasableItem);
            }
          }
        }
      }
    }

    //Analytic category
    if (res.TryGetAttribute("analytic_category", null, out stringValue))
    {
      PurchasablesData.AnalyticCategory? category = GetAnalyticCategory(stringValue);
      if (category != null)
      {
        purchasable.AnalyticCategory = category.Value;
      }
    }
  }

  /// <summary>
  /// The code is lowercased before matching, so "Coin" and "COIN" both give Coin; unknown codes
  /// return null and that entry is skipped.
  /// </summary>
  private PurchasablesData.PurchasableItemType? GetPurchasableItemType(string itemTypeCode)
  {
    switch (itemTypeCode.ToLower())
    {
    case "coin":
      {
        return PurchasablesData.PurchasableItemType.Coin;
      }
    case "life":
      {
        return PurchasablesData.PurchasableItemType.Life;
      }
    case "life_extension":
      {
        return PurchasablesData.PurchasableItemType.LifeExtension;
      }
    case "unlimited_life":
      {
        return PurchasablesData.PurchasableItemType.UnlimitedLifeHour;
      }
    case "move":
      {
        return PurchasablesData.PurchasableItemType.Move;
      }
    case "time":
      {
        return PurchasablesData.PurchasableItemType.Time;
      }
    case "rainbows_booster":
      {
        return PurchasablesData.PurchasableItemType.SpawnRainbowsBooster;
      }
    case "boov_power_booster":
      {
        return PurchasablesData.PurchasableItemType.BoovPowerBooster;
      }
    case "unlock_progression_gate":
      {
        return PurchasablesData.PurchasableItemType.UnlockProgressionGate;
      }
    case "rainbowfy_powerup":
      {
        return PurchasablesData.PurchasableItemType.RainbowfyPowerUp;
      }

    case "crossclear_powerup":
      {
        return PurchasablesData.PurchasableItemType.CrossClearPowerUp;
      }

    case "magnetic_powerup":
      {
        return PurchasablesData.PurchasableItemType.MagneticPowerUp;
      }

    case "tip":
      {
        return PurchasablesData.PurchasableItemType.Tip;
      }
    case "smek":
      {
        return PurchasablesData.PurchasableItemType.Smek;
      }
    case "lucy":
      {
        return PurchasablesData.PurchasableItemType.Lucy;
      }

    case "wheel_spin":
      {
        return PurchasablesData.PurchasableItemType.WheelOfSmekSpin;
      }

    default:
      break;
    }
    return null;
  }

  /// <summary>
  /// This match is lowercased as well, so "SCPack" gives SCPack. "none" maps explicitly to None,
  /// while an unknown code returns null and leaves AnalyticCategory unchanged.
  /// </summary>
  private PurchasablesData.AnalyticCategory? GetAnalyticCategory(string categoryCode)
  {
    switch (categoryCode.ToLower())
    {
    case "wheel":
      {
        return PurchasablesData.AnalyticCategory.WheelOfSmek;
      }

    case "character":
      {
        return PurchasablesData.AnalyticCategory.Character;
      }

    case "characterability":
      {
        return PurchasablesData.AnalyticCategory.CharacterAbility;
      }

    case "scpack":
      {
        return PurchasablesData.AnalyticCategory.SCPack;
      }

    case "life":
      {
        return PurchasablesData.AnalyticCategory.Life;
      }

    case "booster":
      {
        return PurchasablesData.AnalyticCategory.Booster;
      }

    case "powerup":
      {
        return PurchasablesData.AnalyticCategory.PowerUp;
      }

    case "none":
      {
        return PurchasablesData.AnalyticCategory.None;
      }

    default:
      break;
    }

    return null;
  }
  #endregion
}

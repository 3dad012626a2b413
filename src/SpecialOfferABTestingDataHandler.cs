/*
 * Rebuilds the special offers data from SDK resources. Init maps a config class and an offer class
 * to handlers and calls ProcessData, while the pre- and post-process hooks reset SpecialOffersData
 * to defaults and flag it dirty. Offer resources are keyed by their uid minus the "offer_" prefix,
 * and each one either updates the stored offer with that id or becomes a new offer that is filled
 * and then added.
 */
using UnityEngine;
using Swrve.ResourceManager;
using System;

public class SpecialOfferABTestingDataHandler : BaseABTestingDataHandler
{
  #region Special Offer Data
  public override void Init(SwrveSDK swrveSDK)
  {
    base.Init(swrveSDK);

    MapResourceClass("special_offer_config", ManageSpecialOfferConfigResource);
    MapResourceClass("special_offer", ManageSpecialOfferResource);

    ProcessData();
  }

  public override void OnPreDataProcess()
  {
    Database.Instance.ResetToDefaultData(ref Database.Instance.SpecialOffersData);
  }

  public override void OnPostDataProcess()
  {
    Database.Instance.SpecialOffersData.SetDirty();
  }

  private void ManageSpecialOfferConfigResource(SwrveResource res)
  {
    int intValue;

    // The frequency is written only when the attribute is read; otherwise the value already in
    // SpecialOffersData stands.
    if (res.TryGetAttribute("auto_appear_frequency", 5, out intValue))
    {
      Database.Instance.SpecialOffersData.AutoAppearanceFrequency = intValue;
    }
  }

  private void ManageSpecialOfferResource(SwrveResource res)
  {
    string uid = res.GetUid();
    const string KOfferPrefix = "offer_";
    if (uid == null || !uid.StartsWith(KOfferPrefix))
    {
      return;
    }

    // Example: "offer_starter" gives the id "starter"; a null uid or one without the prefix is
    // ignored.
    string offerId = uid.Remove(0, KOfferPrefix.Length);
    SpecialOffersData.SpecialOffer existingSpecialOffer = Database.Instance.SpecialOffersData.GetSpecialOfferById(offerId);

    //add new
    if (existingSpecialOffer == null)
    {
      existingSpecialOffer = new SpecialOffersData.SpecialOffer();
      existingSpecialOffer.Id = offerId;

      ManageSpecialOffer(res, offerId, existingSpecialOffer);
      Database.Instance.SpecialOffersData.AddSpecialOffer(existingSpecialOffer);
    }
    else
    {
      ManageSpecialOffer(res, offerId, existingSpecialOffer);
    }
  }

  private void ManageSpecialOffer(SwrveResource res, string offerId, SpecialOffersData.SpecialOffer specialOffer)
  {
    int intValue;
    string stringValue;

    if (res.TryGetAttribute("purchasable", null, out stringValue))
    {
      specialOffer.PurchasableId = stringValue;
    }

    if (res.TryGetAttribute("title", null, out stringValue))
    {
      specialOffer.Title = stringValue;
    }

    // The || short-circuits, so localization_key is read only when title_localization_key is
    // absent, and serves as its fallback.
    if (res.TryGetAttribute("title_localization_key", null, out stringValue) || res.TryGetAttribute("localization_key", null, out stringValue))
    {
      specialOffer.TitleLocalizationKey = stringValue;
    }

    if (res.TryGetAttribute("desc", null, out stringValue))
    {
      specialOffer.Description = stringValue;
    }

    if (res.TryGetAttribute("desc_localization_key", null, out stringValue))
    {
      specialOffer.DescriptionLocalizationKey = stringValue;
    }

    DateTime parsedDateTime;
    // The date changes only if the attribute exists and DateTime.TryParse, which uses the current
    // culture, accepts it; unparseable text leaves the earlier date in place.
    if (res.TryGetAttribute("start_date", null, out stringValue) && DateTime.TryParse(stringValue, out parsedDateTime))
    {
      specialOffer.StartDate = parsedDateTime;
    }

    if (res.TryGetAttribute("end_date", null, out stringValue) && DateTime.TryParse(stringValue, out parsedDateTime))
    {
      specialOffer.EndDate = parsedDateTime;
    }

    // As with every field here, the value is assigned only when the attribute is read, so absent
    // limits keep their existing values.
    if (res.TryGetAttribute("purchase_limit", -1, out intValue))
    {
      specialOffer.PurchaseLimit = intValue;
    }

    if (res.TryGetAttribute("time_limit", -1, out intValue))
    {
      specialOffer.TimeLimit = intValue;
    }

    if (res.TryGetAttribute("minimum_level", -1, out intValue))
    {
      specialOffer.MinimumLevel = intValue;
    }

    if (res.TryGetAttribute("weight", -1, out intValue))
    {
      specialOffer.Weight = intValue;
    }
  }
  #endregion
}

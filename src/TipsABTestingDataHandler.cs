/*
 * Loads tip settings from the tips_config resource class into TipsData, after the pre-process hook
 * resets TipsData to defaults. Unlike the other handlers here, it calls ProcessData again whenever
 * data is invalidated.
 */
using UnityEngine;
using Swrve.ResourceManager;

public class TipsABTestingDataHandler : BaseABTestingDataHandler
{
  #region Tips Data
  public override void Init(SwrveSDK swrveSDK)
  {
    base.Init(swrveSDK);

    MapResourceClass("tips_config", ManageTipsConfigurationResource);

    ProcessData();
  }

  public override void OnDataInvalidated()
  {
    // Base handling runs first, then the tip settings are read again.
    base.OnDataInvalidated();
    ProcessData();
  }

  public override void OnPreDataProcess()
  {
    Database.Instance.ResetToDefaultData(ref Database.Instance.TipsData);
  }

  public override void OnPostDataProcess()
  {
    Database.Instance.AdData.SetDirty();
  }

  /// <summary>
  /// Each setting is assigned only when its attribute is read, so absent keys keep the current
  /// values in TipsData.
  /// </summary>
  private void ManageTipsConfigurationResource(SwrveResource res)
  {
    int intValue;
    if (res.TryGetAttribute("hs_tip_start_level", 0, out intValue))
    {
      Database.Instance.TipsData.HelpshiftTipStartingLevel = intValue;
    }
    if (res.TryGetAttribute("hs_tip_end_level", 0, out intValue))
    {
      Database.Instance.TipsData.HelpshiftTipEndingLevel = intValue;
    }
    if (res.TryGetAttribute("hs_tip_failure_count", 0, out intValue))
    {
      Database.Instance.TipsData.HelpshiftTipShownAfterFailureCount = intValue;
    }
    string stringValue;
    if (res.TryGetAttribute("hs_tip_faq_id", string.Empty, out stringValue))
    {
      Database.Instance.TipsData.HelpshiftTipFAQId = stringValue;
    }

    // The power-up tip count and weights are read the same way from their own keys.
    if (res.TryGetAttribute("pu_tip_failure_count", 0, out intValue))
    {
      Database.Instance.TipsData.PowerUpTipShownAfterFailureCount = intValue;
    }
    if (res.TryGetAttribute("pu_tip_rainbowfy_weight", 0, out intValue))
    {
      Database.Instance.TipsData.PowerUpTipRainbowfyWeight = intValue;
    }
    if (res.TryGetAttribute("pu_tip_crossclear_weight", 0, out intValue))
    {
      Database.Instance.TipsData.PowerUpTipCrossClearWeight = intValue;
    }
    if (res.TryGetAttribute("pu_tip_magnetic_weight", 0, out intValue))
    {
      Database.Instance.TipsData.PowerUpTipMagneticWeight = intValue;
    }
  }
  #endregion
}

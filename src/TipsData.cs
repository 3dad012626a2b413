/// <summary>
/// Tuning values for in-game tips: a level range, a failure count and an FAQ id for a help tip,
/// plus a failure count and per-type weights for power-up tips.
/// </summary>
public class TipsData : DataPage
{
	public int HelpshiftTipStartingLevel = 1;
	public int HelpshiftTipEndingLevel = 16;
	
	public int HelpshiftTipShownAfterFailureCount = 3;
	public string HelpshiftTipFAQId = "59";
	
	public int PowerUpTipShownAfterFailureCount = 3;
	public int PowerUpTipRainbowfyWeight = 10;
	public int PowerUpTipCrossClearWeight = 10;
	public int PowerUpTipMagneticWeight = 10;
}

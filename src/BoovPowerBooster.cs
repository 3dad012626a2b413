/// <summary>
/// Fixes this booster's identifier, sprite name and " 100%" quantity label.
/// </summary>
public class BoovPowerBooster : Booster
{
	public override string Id { get { return "BoovPowerBooster";}}
	public override string SpriteName { get { return "BoosterPowerMove"; } }
    public override string QuantityText { get { return " 100%"; } }
}

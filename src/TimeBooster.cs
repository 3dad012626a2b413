/// <summary>
/// Fixes this booster's identifier, sprite name and "+30" quantity label.
/// </summary>
public class TimeBooster : Booster
{
    public override string Id { get { return "ExtraTimeBooster"; } }
    public override string SpriteName { get { return "BoosterTime"; } }
    public override string QuantityText { get { return "+30"; } }
}

/// <summary>
/// Fixes this booster's identifier, sprite name and "+3" quantity label.
/// </summary>
public class RainbowBooster : Booster
{
	public override string Id { get { return "SpawnRainbowsBooster";}}
    public override string SpriteName { get { return "BoosterRainbowfy"; } }
    public override string QuantityText { get { return "+3"; } }
}

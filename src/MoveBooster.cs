/// <summary>
/// Fixes this booster's identifier, sprite name and "+5" quantity label.
/// </summary>
public class MoveBooster : Booster
{
	public override string Id { get { return "ExtraMovesBooster";}}
    public override string SpriteName { get { return "BoosterMove"; } }
    public override string QuantityText { get { return "+5"; } }

}

/// <summary>
/// The popup that unlocks the current progression gate for coins. Nothing opens it in this version; the gate popup
/// only reads, once it closes, whether it unlocked the gate.
/// </summary>
public class UnlockGateNowPopup : View
{
	public bool UnlockedGate { get; private set; }
}

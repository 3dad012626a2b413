/// <summary>
/// Progression gate settings: how many friends must answer a gate key request to open a gate.
/// </summary>
public class ProgressionGatesData : DataPage
{
	/// <summary>
	/// ProgressionGateManager.VerifyIfGateShouldBeUnlocked checks this many answers.
	/// </summary>
	public const int NUMBER_OF_REQUIRED_ANSWERS = 1;
}

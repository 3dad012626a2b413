/// <summary>
/// Introduces super lianas, which clear a whole line.
/// </summary>
public class DiscoveringSuperLianas : DiscoveringSequenceBase
{
	protected override string TextKey
	{
		get
		{
			return "FTUE_SuperLianas";
		}
	}
}

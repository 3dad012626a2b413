/// <summary>
/// Introduces the boovirus, which spreads to neighbouring pieces after each move.
/// </summary>
public class DiscoveringBoovirus : DiscoveringSequenceBase
{
	protected override string TextKey
	{
		get
		{
			return "FTUE_Boovirus";
		}
	}
}

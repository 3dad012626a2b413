/// <summary>
/// Introduces rainbow bubbles, which match any colour.
/// </summary>
public class DiscoveringRainbow : DiscoveringSequenceBase
{
	protected override string TextKey
	{
		get
		{
			return "FTUE_RainbowBubbles";
		}
	}
}

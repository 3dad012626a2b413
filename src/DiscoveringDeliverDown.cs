/// <summary>
/// Introduces objects that go down to their delivery line.
/// </summary>
public class DiscoveringDeliverDown : DiscoveringSequenceBase
{
	protected override string TextKey
	{
		get
		{
			return "FTUE_DeliverDown";
		}
	}
}

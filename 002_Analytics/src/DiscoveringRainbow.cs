/// <summary>
/// Introduces rainbow bubbles, which match any colour: one guided match on the tutorial's board
/// (pieces marked with FTUEStep), then the level goes on.
/// </summary>
public class DiscoveringRainbow : FTUESteppedSequenceBase
{
	protected override int NumberOfSteps
	{
		get
		{
			return 1;
		}
	}

	protected override void Start()
	{
		base.Start();
		SetFirstStep();
	}

	protected override void ShowGenericBannerForStep(int stepIndex)
	{
		ShowGenericBanner("FTUE_RainbowBubbles".Localize(), "FTUE_RainbowBubbles_Desc".Localize());
	}

	/// <summary>
	/// This sequence logs nothing per step; the base logs the end of the tutorial.
	/// </summary>
	protected override void TriggerTutorialEvent(int stepIndex)
	{
	}
}

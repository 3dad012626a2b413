/// <summary>
/// Introduces objects that go down to their delivery line: one guided match on the tutorial's board
/// (pieces marked with FTUEStep), then the level goes on.
/// </summary>
public class DiscoveringDeliverDown : FTUESteppedSequenceBase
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
		ShowGenericBanner("FTUE_DeliverDown".Localize(), "FTUE_DeliverDown_Desc".Localize());
	}

	/// <summary>
	/// This sequence logs nothing per step; the base logs the end of the tutorial.
	/// </summary>
	protected override void TriggerTutorialEvent(int stepIndex)
	{
	}
}

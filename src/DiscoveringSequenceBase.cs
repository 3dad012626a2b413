/// <summary>
/// A one-step discovery tutorial: one guided match on the tutorial's board (pieces marked with FTUEStep) under a
/// banner whose title and description are the localized TextKey and TextKey + "_Desc", then the level goes on.
/// </summary>
public abstract class DiscoveringSequenceBase : FTUESteppedSequenceBase
{
	protected abstract string TextKey { get; }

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
		ShowGenericBanner(TextKey.Localize(), (TextKey + "_Desc").Localize());
	}

	/// <summary>
	/// These sequences log nothing per step; the base logs the end of the tutorial.
	/// </summary>
	protected override void TriggerTutorialEvent(int stepIndex)
	{
	}
}

using UnityEngine;

/// <summary>
/// Asks the player to rate the game, then closes. Yes opens the game's store page; Yes and No end the asking, Later
/// keeps the games count it was asked at, from which LevelManager asks again. Each answer is logged.
/// </summary>
public class RateThisAppPopup : View
{
	private void OnYesButtonClick()
	{
		OnAnswered(Analytics.RateThisAppEvent.Answers.Yes);
		Application.OpenURL(BundleVersion.DownloadLink);
	}

	private void OnNoButtonClick()
	{
		OnAnswered(Analytics.RateThisAppEvent.Answers.No);
	}

	private void OnLaterButtonClick()
	{
		OnAnswered(Analytics.RateThisAppEvent.Answers.Later);
	}

	private void OnAnswered(Analytics.RateThisAppEvent.Answers answer)
	{
		// Never asked before while no games count is kept.
		UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.RateThisAppEvent(answer, HomePlayerProfile.RateThisApp.LastRateThisApp == 0));
		HomePlayerProfile.RateThisApp.RateThisAppDone = answer != Analytics.RateThisAppEvent.Answers.Later;
		HomePlayerProfile.RateThisApp.LastRateThisApp = HomePlayerProfile.Stats.GamesCompleted;
		Close();
	}
}

using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// When the map asks to rate the game (LevelManager's rule on a won level, the answer kept by RateThisAppPopup).
	public class RulesRatingTests
	{
		// A save that was asked at its tenth game and answered Later, 28 games done: the 29th game won does not ask, the
		// 30th (twenty after) does; Later again keeps that count and leaves the asking on.
		[Fact]
		public void AnsweredLaterTheGameAsksAgainTwentyGamesAfter()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				JobsEconomyTests.Saved("Stats", "gc", 28);
				JobsEconomyTests.Saved("RateThisApp", "l", 10);
				run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90", "send Level1 SimulateClick", "frames 30", "send NextButton SimulateClick",
					"frames 360", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 390");
				Assert.False(GameFlowManager.Instance.ShowAppRatingPopup);
				run.Do("send RetryButton SimulateClick", "frames 400", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 60",
					"drag 75 979 467 979", "frames 390", "send NextButton SimulateClick", "frames 200", "send RewardItemPopup(Clone)/NextButton SimulateClick", "frames 90");
				Assert.Equal("RateThisAppPopup", GameRun.Shown().Name);
				run.Do("send RateThisAppPopup(Clone)/LaterButton SimulateClick", "frames 30");
				Assert.Equal(30, HomePlayerProfile.RateThisApp.LastRateThisApp);
				Assert.False(HomePlayerProfile.RateThisApp.RateThisAppDone);
				Assert.Contains(SwrveService.Instance.SDK.Events, e => e.Key == "social.app_rating.later");
			}
		}

		// Never asked, nine games done: the tenth, level 1 won, asks. Yes opens the game's store page and ends the asking.
		[Fact]
		public void AskedAtTheTenthGameYesOpensTheStorePageAndEndsTheAsking()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				JobsEconomyTests.Saved("Stats", "gc", 9);
				run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90", "send Level1 SimulateClick", "frames 30", "send NextButton SimulateClick",
					"frames 360", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 390",
					"send NextButton SimulateClick", "frames 200");
				Assert.Equal("RateThisAppPopup", GameRun.Shown().Name);
				run.Do("send RateThisAppPopup(Clone)/YesButton SimulateClick", "frames 30");
				Assert.Equal(new[] { BundleVersion.DownloadLink }, Engine.OpenedUrls);
				Assert.True(HomePlayerProfile.RateThisApp.RateThisAppDone);
				Assert.Equal(10, HomePlayerProfile.RateThisApp.LastRateThisApp);
				Assert.Contains(SwrveService.Instance.SDK.Events, e => e.Key == "social.app_rating.first_time_yes");
			}
		}
	}
}

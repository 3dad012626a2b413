using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesVideoTests
	{
		// The remote config of the lost level's video: two moves or twenty seconds a video, one video a day.
		const string Config = "{\"resources\": [{\"uid\": \"features\", \"item_class\": \"features\", \"FailScreenTheater\": \"1\"}," +
			"{\"uid\": \"fail\", \"item_class\": \"video_ad_failscreen_config\", \"move_quantity\": \"2\", \"time_quantity\": \"20\"}," +
			"{\"uid\": \"videos\", \"item_class\": \"video_ad_common_config\", \"max_views_per_day_after_level_fail\": \"1\"}]}";

		// The fail popup's video, watched, gives a moves level its moves and a timed one its seconds, and the level goes
		// on (the flow logged as the level's); the day's video spent, the next fail popup offers none.
		[Fact]
		public void TheFailScreensVideoExtendsMovesOrTimeByTheConfigUpToTheDailyCap()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.SwrveData(Config);
				run.Do("frames 30");
				Supersonic.TestSetNextVideoWatched();
				Assert.Contains("buttons: ContinueButton, VideoButton, QuitButton", run.DoFile("level-fail.txt", "send ContinueButton"));
				int coins = HomePlayerProfile.Player.VirtualCurrency;
				run.Do("send VideoButton SimulateClick", "frames 90");
				Assert.Null(GameRun.Shown());
				Assert.Equal(2, ((LimitedMoves)LevelManager.Instance.Level.Restriction).MovesLeft);
				Assert.Equal(LevelManager.GameLogicStates.Playing, LevelManager.Instance.CurrentState);
				Assert.Equal(coins, HomePlayerProfile.Player.VirtualCurrency);
				Assert.Equal(1, HomePlayerProfile.VideoAd.VideoAdsViewCount);
				Assert.Equal(new[] { "first_time_click", "first_time_complete", "close" }, SwrveService.Instance.SDK.Events
					.Select(e => e.Key).Where(k => k.StartsWith("monetization.video_ad.level.")).Select(k => k.Substring(28)));
			}

			// Level 2, the timed one, its tutorial ended: its minute spent, then the twenty seconds of the video.
			using (GameRun run = GameRun.OnTheMapAfter(() =>
			{
				HomePlayerProfile.Progression.SetLevelIsCompleted(1);
				File.WriteAllText(Path.Combine(Application.persistentDataPath, SwrveSDK.DataFile), Config);
			}))
			{
				Supersonic.TestSetNextVideoWatched();
				run.Do("send Level2 SimulateClick", "frames 30", "send NextButton SimulateClick", "frames 100", "tap 320 300", "frames 250",
					"tap 75 979", "frames 1830", "send VideoButton SimulateClick", "frames 90");
				Assert.Equal(20f, ((TimeLimit)LevelManager.Instance.Level.Restriction).AdditionalTime);
				Assert.Equal(LevelManager.GameLogicStates.Playing, LevelManager.Instance.CurrentState);

				Supersonic.TestSetNextVideoWatched();
				Assert.Contains("buttons: ContinueButton, QuitButton", run.Do("frames 630", "screen"));
				Assert.Equal("LevelFailContinue", GameRun.Shown().Name);
			}
		}
	}
}

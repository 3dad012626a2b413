using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 1-5: the start and navigation, run from the start as a player does.
	public class JobsStartTests
	{
		[Fact]
		public void Job01_BootAnswersTheAgeGateOnceThenShowsTheMainMenu()
		{
			using (GameRun run = new GameRun())
			{
				Assert.Contains("[IAPDisclaimer]", run.Do("frames 5", "screen"));
				run.PastAgeGate();
				Assert.Equal("MainMenu", GameRun.Shown().Name);
				Assert.True(AppPersistentData.General.IAPDisclaimerHasBeenSeen);
				Assert.False(AppPersistentData.General.IsAgeMinor);
				run.Do("quit");
				using (GameRun again = new GameRun(run.Data))
				{
					Assert.DoesNotContain("[IAPDisclaimer]", again.Do("frames 30", "screen"));
				}
			}
		}

		[Fact]
		public void Job02_TitleScreenOffersPlayOnlyToASupportedVersionAndPlayOpensTheMap()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				// The backend's settings in the data folder ask for a newer version (main-update.txt).
				run.Copy(MirrorsServer.SettingsFile);
				run.SwrveData("{\"resources\": [{\"uid\": \"config\", \"item_class\": \"configuration\", \"download_link\": \"https://store.example/game\"}]}");
				string screen = run.DoFile("main-update.txt", "send");
				Assert.Equal("NewVersion", GameRun.Shown().Name);
				Assert.DoesNotContain("PlayAsGuestButton", screen);
				Assert.DoesNotContain("CloseButton", screen);
				run.Do("send NewVersion(Clone)/NextButton SimulateClick");
				Assert.Equal(new[] { "https://store.example/game" }, Engine.OpenedUrls);
				run.Do("quit");
				// The next launch meets a server that no longer asks for a newer version (its settings taken back).
				File.Delete(Path.Combine(run.Data, MirrorsServer.SettingsFile));
				using (GameRun again = new GameRun(run.Data))
				{
					again.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
					Assert.Equal("MapScreen", GameRun.Shown().Name);
					Assert.True(GameFlowManager.Instance.IsGameSessionStarted);
					Assert.Equal(HomePlayerProfile.kLocalUserId, HomePlayerProfile.Instance.CurrentProfile.Id);
				}
			}
		}

		[Fact]
		public void Job03_PopupsStackOverTheMapAndATapOutsideClosesTheTopOne()
		{
			using (GameRun run = new GameRun())
			{
				run.PastAgeGate();
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90", "send NavigationMenu/MenuButton SimulateClick", "frames 20",
					"send NavigationMenu/OptionsButton SimulateClick", "frames 30");
				View settings = GameRun.Shown();
				run.Do("send Settings(Clone)/AboutButton SimulateClick", "frames 30");
				Assert.Equal("About", GameRun.Shown().Name);
				Assert.False(settings.gameObject.activeSelf);
				run.Do("tap 20 20", "frames 30");
				Assert.Same(settings, GameRun.Shown());
				Assert.True(settings.gameObject.activeSelf);
				Assert.True(ViewManager.Instance.InputBlocker.activeSelf);
				run.Do("tap 20 20", "frames 30");
				Assert.Equal("MapScreen", GameRun.Shown().Name);
				Assert.False(ViewManager.Instance.InputBlocker.activeSelf);
				run.Do("send NavigationMenu/LeaderboardButton SimulateClick", "frames 30");
				GenericPopup popup = Assert.IsType<GenericPopup>(GameRun.Shown());
				run.Do("send GenericPopup(Clone)/OkButton SimulateClick", "frames 30");
				Assert.True(popup == null);
				Assert.Equal("MapScreen", GameRun.Shown().Name);
			}
		}

		[Fact]
		public void Job04_TheMapShowsTheProgressAndItsBubblePlaysTheLevel()
		{
			using (GameRun run = GameRun.OnTheMapAfter(() =>
			{
				HomePlayerProfile.Progression.SetLevelIsCompleted(1);
				HomePlayerProfile.Progression.SetLevelStarRating(1, 2);
			}))
			{
				List<LevelMapElement> bubbles = MapScreen.Instance.LevelMapElements;
				Assert.Equal(new[] { 2, 0 }, new[] { bubbles[0].StarRatingObject.StarRating, bubbles[1].StarRatingObject.StarRating });
				Assert.Equal(new[] { true, true, false }, bubbles.GetRange(0, 3).ConvertAll(b => b.GetComponent<BoxCollider>().enabled));
				string picker = run.Do("send Level2 SimulateClick", "frames 30", "screen");
				Assert.Contains("[SelectCharacter]", picker);
				run.Do("send NextButton SimulateClick", "frames 90");
				Assert.Equal(2, (LevelManager.Instance.Level as Level).LevelNumber);
				Assert.Equal("Oh", GameFlowManager.Instance.SelectedCharacter);
			}
			// The mini map (main-minimap.txt): its first level won there, the game comes back to the mini map, the next
			// bubble open and offered; the MiniMap button brings back the normal map, and the next launch keeps the progress.
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.DoFile("main-minimap.txt", "tap 20 20");
				MapScreen map = MapScreen.Instance;
				Assert.Equal(new[] { true, false }, new[] { map.MiniMap.activeSelf, map.NormalMap.activeSelf });
				List<LevelMapElement> bubbles = map.LevelMiniMapElements;
				Assert.False(bubbles[0].gameObject.activeSelf);
				Assert.Equal(new[] { true, false }, bubbles.GetRange(1, 2).ConvertAll(b => b.GetComponent<BoxCollider>().enabled));
				Assert.Same(bubbles[1].Level, GameFlowManager.Instance.SelectedLevel);
				run.Do("tap 20 20", "frames 30", "send SpecialButtons/MiniMap SimulateClick", "frames 30");
				Assert.Equal(new[] { false, true }, new[] { map.MiniMap.activeSelf, map.NormalMap.activeSelf });
				run.Do("quit");
				using (GameRun again = new GameRun(run.Data))
				{
					again.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
					Assert.True(HomePlayerProfile.Progression.GetMiniLevelIsCompleted(1, true));
					Assert.False(HomePlayerProfile.Progression.GetMiniLevelIsCompleted(2, true));
				}
			}
		}

		// Then the map's automatic popups: the rating asked after the tenth game (main-rateapp.txt), and the Facebook
		// incentives (main-incentives.txt): connect when out of lives, invite friends once signed in.
		[Fact]
		public void Job05_AWonLevelRevealsTheNextOnTheMapWhichOffersItAndTheMapsPopupsComeWhenDue()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				// Level 2 is world 2's: the file ends once its bundle is fetched, on the map reloaded.
				run.DoFile("level-win.txt");
				List<LevelMapElement> bubbles = MapScreen.Instance.LevelMapElements;
				Assert.Equal(3, bubbles[0].StarRatingObject.StarRating);
				Assert.True(bubbles[1].GetComponent<BoxCollider>().enabled);
				run.Do("send Level2 SimulateClick", "frames 30");
				Assert.IsType<SelectCharacter>(GameRun.Shown());
				Assert.Equal(2, (GameFlowManager.Instance.SelectedLevel as Level).LevelNumber);
				run.Do("quit");
				using (GameRun again = new GameRun(run.Data))
				{
					Assert.Contains("[RateThisAppPopup]", again.DoFile("main-rateapp.txt", "send RateThisAppPopup"));
					again.Do("send RateThisAppPopup(Clone)/YesButton SimulateClick", "frames 30");
					Assert.Equal(new[] { BundleVersion.DownloadLink }, Engine.OpenedUrls);
					Assert.True(HomePlayerProfile.RateThisApp.RateThisAppDone);
					Assert.Equal(10, HomePlayerProfile.RateThisApp.LastRateThisApp);
					Assert.Contains(SwrveService.Instance.SDK.Events, e => e.Key == "social.app_rating.first_time_yes");
				}
			}
			using (GameRun run = new GameRun())
			{
				run.Copy("accounts.json");
				run.Copy("swrve-incentives.json", SwrveSDK.DataFile);
				run.DoFile("main-boot.txt");
				run.Do("quit");
				using (GameRun again = new GameRun(run.Data))
				{
					again.DoFile("main-incentives.txt", "send IncentiveFacebookConnectPopup");
					Assert.Equal(0, HomePlayerProfile.Player.Lives);
					again.Do("send IncentiveFacebookConnectPopup(Clone)/OkButton SimulateClick", "frames 150");
					Assert.Equal("fb_ann", HomePlayerProfile.Instance.CurrentProfile.Id);
					Assert.Equal(25 + 50, HomePlayerProfile.Player.VirtualCurrency);
					Assert.Equal("IncentiveFacebookInviteFriendsPopup", GameRun.Shown().Name);
					again.Do("send IncentiveFacebookInviteFriendsPopup(Clone)/OkButton SimulateClick", "frames 30");
					Assert.Equal(new[] { "Come and play with me!" }, Facebook.Unity.FBStandIn.Current.Dialogs);
				}
			}
		}
	}
}

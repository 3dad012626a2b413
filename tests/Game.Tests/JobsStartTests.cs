/*
 * Plays the game's first screens through GameRun commands and checks each result on the game's own
 * singletons and views: the first boot's disclaimer and age gate, the title's version check,
 * popups stacked over the map, the map's level bubbles, and a won level opening the next. Each
 * test runs inside a using block so its GameRun is disposed. Tests that check what persists quit
 * and then start a second GameRun on run.Data, so that launch reads what the first one saved.
 */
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
				// On a fresh data folder the disclaimer must already be up within five frames,
				// before any input.
				Assert.Contains("[IAPDisclaimer]", run.Do("frames 5", "screen"));
				// A wheel swiped again while the first swipe's snap still runs snaps where the second swipe ends.
				Assert.Contains("AgeCheck/DayButton/Text: \"4\"", run.Do("tap 320 500", "send Days BackgroundButtonDown", "drag 320 500 320 555",
					"send Days BackgroundButtonRelease", "frames 1", "send Days BackgroundButtonDown", "drag 320 555 320 635",
					"send Days BackgroundButtonRelease", "frames 30", "screen"));
				run.PastAgeGate();
				Assert.Equal("MainMenu", GameRun.Shown().Name);
				Assert.True(AppPersistentData.General.IAPDisclaimerHasBeenSeen);
				Assert.False(AppPersistentData.General.IsAgeMinor);
				run.Do("quit");
				// This launch reuses the first run's data folder, so the seen-disclaimer flag
				// saved before the quit should keep the disclaimer from showing again.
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
				// This configuration resource supplies the store link that the popup's NextButton
				// below must open, as the only URL opened.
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
					// With the settings file deleted, the title screen offers PlayAsGuestButton
					// again, and a guest session starts on the local profile.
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
				// The settings view is kept by reference so that, once About closes, the test can
				// check that this same instance comes back and is active again.
				View settings = GameRun.Shown();
				run.Do("send Settings(Clone)/AboutButton SimulateClick", "frames 30");
				Assert.Equal("About", GameRun.Shown().Name);
				Assert.False(settings.gameObject.activeSelf);
				// A tap at 20,20 lands outside the popups. The first tap closes About only, and
				// the input blocker stays up because settings is still open. The second tap closes
				// settings and takes the blocker down.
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
				// Unity's overloaded == reports a destroyed object as null, so this checks that
				// the popup was destroyed, not just hidden.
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
				// Bubbles 1 and 2 (the completed level and the next one) take taps; bubble 3 stays
				// locked.
				Assert.Equal(new[] { true, true, false }, bubbles.GetRange(0, 3).ConvertAll(b => b.GetComponent<BoxCollider>().enabled));
				string picker = run.Do("send Level2 SimulateClick", "frames 30", "screen");
				Assert.Contains("[SelectCharacter]", picker);
				run.Do("send NextButton SimulateClick", "frames 90");
				Assert.Equal(2, (LevelManager.Instance.Level as Level).LevelNumber);
				// No character is picked on the way, so "Oh" is the one the picker's NextButton
				// plays with.
				Assert.Equal("Oh", GameFlowManager.Instance.SelectedCharacter);
			}
		}

		[Fact]
		public void Job05_AWonLevelRevealsTheNextOnTheMapWhichOffersIt()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				// Level 2 is world 2's: the file ends once its bundle is fetched, on the map reloaded.
				run.DoFile("level-win.txt");
				List<LevelMapElement> bubbles = MapScreen.Instance.LevelMapElements;
				// level-win.txt wins level 1 with three stars, which also unlocks bubble 2.
				Assert.Equal(3, bubbles[0].StarRatingObject.StarRating);
				Assert.True(bubbles[1].GetComponent<BoxCollider>().enabled);
				run.Do("send Level2 SimulateClick", "frames 30");
				Assert.IsType<SelectCharacter>(GameRun.Shown());
				Assert.Equal(2, (GameFlowManager.Instance.SelectedLevel as Level).LevelNumber);
			}
		}
	}
}

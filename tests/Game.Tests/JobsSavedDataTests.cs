/*
 * Drives whole game runs by command and checks what the saved data keeps: a profile edited on two
 * devices, an old local save loaded through migration, and settings kept across a relaunch. A run
 * made with a previous run's Data folder relaunches on that folder. Server copies one run's
 * backend store into another's so that devices can meet. Each test reads the outcome from the
 * screen text that Do and DoFile return, and from the game's singletons.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 23-25: the saved data (player profile, save migration, settings), run from the start as a player does.
	public class JobsSavedDataTests
	{
		// The command files profile-device1.txt, profile-device2.txt and profile-conflict.txt, on two devices' data folders
		// that share the backend's store: the conflict's popup closed unanswered, the map's conflict button opens it again.
		[Fact]
		public void Job23_AProfileChangedOnTwoDevicesAsksWhichToKeepAgainFromTheMapsButtonAndTakesTheOnlineOne()
		{
			// The first device signs in and changes its profile, then quits so that its data is on
			// disk before the second device starts.
			using (GameRun first = new GameRun())
			{
				first.Copy("accounts.json");
				first.DoFile("profile-device1.txt");
				first.Do("quit");
				// The second run is nested so that the first run's folder is still there when it
				// is relaunched below.
				using (GameRun second = new GameRun())
				{
					second.Copy("accounts.json");
					// The second device starts from the first device's uploaded store, and its own
					// changes go back to the first device afterwards, so that each side holds a
					// different profile.
					Server(first, second);
					second.DoFile("profile-device2.txt");
					second.Do("quit");
					Server(second, first);
				}
				// This relaunches the first device's folder, and it then finds both its local
				// profile and the newer online one.
				using (GameRun again = new GameRun(first.Data))
				{
					// DoFile stops before the given command, so the conflict popup is still open
					// in the returned screen text.
					string conflict = again.DoFile("profile-conflict.txt", "tap");
					Assert.Contains("LocalProfileButton/Coins: \"25\"", conflict);
					Assert.Contains("OnlineProfileButton/Coins: \"15\"", conflict);
					// The tap lands outside the popup and closes it without a choice, which leaves
					// the conflict open for the map's button.
					again.Do("tap 20 20", "frames 30");
					Assert.Equal("MapScreen", GameRun.Shown().Name);
					again.Do("send SpecialButtons/ProfileConflict SimulateClick", "frames 30");
					Assert.Equal("PlayerProfileConflictPopup", GameRun.Shown().Name);
					again.Do("send OnlineProfileButton SimulateClick", "frames 150");
					// Picking the online profile takes its coins (15, not the local 25), clears
					// the conflict flag and hides the map's button.
					Assert.Equal("fb_ann", HomePlayerProfile.Instance.CurrentProfile.Id);
					Assert.Equal(15, HomePlayerProfile.Player.VirtualCurrency);
					Assert.False(HomePlayerProfile.Instance.CurrentProfileHasConflicts);
					Assert.False(GameRun.Find<PlayerProfileConflictButton>().Body.activeSelf);
				}
			}
		}

		[Fact]
		public void Job24_AnOldLocalSaveShowsItsProgressOnTheMap()
		{
			using (GameRun run = new GameRun(null, false))
			{
				// The save is written in the old layout straight into PlayerPrefs, before any
				// scene loads.
				PlayerPrefs.SetString("PlayerProfile.LocalUser.Progression", "{\"lv\": {\"Level 1\": {\"c\": 1, \"s\": 3, \"sc\": 5600}, " +
					"\"Level 2\": {\"c\": 1, \"s\": 1, \"sc\": 4100}, \"Level 3\": {\"e\": 1, \"p\": 1}}, \"fte\": false}");
				// Boot loads only after the prefs are set, so its first load reads and migrates
				// the old save.
				Engine.LoadScene("Boot");
				run.PastAgeGate();
				string map = run.Do("send PlayAsGuestButton SimulateClick", "frames 90", "screen");
				// Levels 1 and 2 hold 3 and 1 stars, which shows as 4 stars in all.
				Assert.Contains("StarsMenuIcon/Number: \"4\"", map);
				Assert.Equal(new[] { 3, 1, 0 }, MapScreen.Instance.LevelMapElements.GetRange(0, 3).ConvertAll(e => e.StarRatingObject.StarRating));
				// Levels 1 to 3 can be tapped and level 4 cannot.
				Assert.Equal(new[] { true, true, true, false }, MapScreen.Instance.LevelMapElements.GetRange(0, 4).ConvertAll(e => e.GetComponent<BoxCollider>().enabled));
				// After migration the local save is marked with schema version 2.
				Assert.Equal(2, PlayerPrefs.GetInt("PlayerProfile.LocalUser.SaveInfo.SchemaVersion.Local"));
			}
		}

		[Fact]
		public void Job25_SettingsFromTheMapAreKeptAndShownInThePauseMenu()
		{
			using (GameRun run = new GameRun())
			{
				run.PastAgeGate();
				// On the options screen the test turns off music and sound, turns on colour-blind
				// mode and opens the terms link.
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90", "send NavigationMenu/MenuButton SimulateClick", "frames 20",
					"send NavigationMenu/OptionsButton SimulateClick", "frames 30", "send MusicButton SimulateClick", "send SoundButton SimulateClick",
					"send ColorBlindButton SimulateClick", "send ToSButton SimulateClick", "frames 20");
				Assert.False(AudioController.MusicEnabled);
				Assert.True(AudioController.SoundMuted);
				Assert.Equal(new[] { "http://www.studio.example/legal-en/" }, Engine.OpenedUrls);
				run.Do("quit");
				// The relaunch on the same folder has to read back the settings that the first run
				// saved.
				using (GameRun again = new GameRun(run.Data))
				{
					again.Do("frames 30");
					Assert.False(AudioController.MusicEnabled);
					Assert.True(AudioController.SoundMuted);
					again.Do("send PlayAsGuestButton SimulateClick", "frames 90", "send Level1 SimulateClick", "frames 30",
						"send NextButton SimulateClick", "frames 300", "send PauseButton SimulateClick", "frames 30");
					PauseMenu pause = GameRun.Find<PauseMenu>();
					// The pause menu's toggles show the saved state: music off, sound off,
					// colour-blind on.
					Assert.Equal(new[] { false, false, true }, new[] { pause.MusicToggleBtn.IsOn, pause.SFXToggleBtn.IsOn, pause.ColorBlindToggleBtn.IsOn });
					// Each toggle has to change the stored settings and the audio controller
					// together.
					again.Do("send PauseMenu(Clone)/MusicToggle SimulateClick", "send PauseMenu(Clone)/SoundToggle SimulateClick");
					Assert.True(AppPersistentData.Settings.MusicOn && AppPersistentData.Settings.SoundOn);
					Assert.True(AudioController.MusicEnabled && !AudioController.SoundMuted);
				}
			}
		}

		// The devices share the backend, whose store is kept in the data folder: it goes from one device's folder to the other's.
		static void Server(GameRun from, GameRun to)
		{
			// Every file in the source run's Mirrors folder is written, under the same name, into
			// the target run's backend.
			foreach (string file in Directory.GetFiles(Path.Combine(from.Data, "Mirrors")))
				to.Backend(Path.GetFileName(file), File.ReadAllText(file));
		}
	}
}

using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AppPersistentDataPages;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 26-29 and 33-38: remote config, analytics, messages, achievements, support, notifications, bundles,
	// debug tools, run from the start as a player does.
	public class JobsServicesTests
	{
		// What a tap on the debug menu's button for that field does (the menu shown first): the button that `screen`
		// lists with that label, sent to by the path it prints.
		static void Cheat(GameRun run, string field)
		{
			// The debug menu needs two frames to build its list before the screen text is read.
			string screen = run.Do("send DebugMenu SimulateClick", "frames 2", "screen");
			// The regex takes the text with no spaces just before the quoted label; for a screen
			// line such as Panel/Item "AddSmekCoin" it sends to Panel/Item.
			run.Do("send " + Regex.Match(screen, "(\\S+) \"" + field + "\"").Groups[1].Value + " SimulateClick", "frames 30");
		}

		[Fact]
		public void Job26_RemoteConfigFromSwrveChangesTheDatabaseAtBoot()
		{
			using (GameRun run = new GameRun())
			{
				// The remote data is set before the boot, so the boot's config pass changes the
				// price of RefillLife to 25.
				run.SwrveData("{\"resources\": [{\"uid\": \"RefillLife\", \"item_class\": \"virtual_purchasable\", \"price\": \"25\"}]}");
				run.PastAgeGate();
				Assert.Equal(25, ((PurchasablesData.VirtualCurrencyPurchasable)Database.Instance.PurchasablesData.GetPurchasableById("RefillLife")).Price);
			}
		}

		[Fact]
		public void Job27_AnsweringTheAgeGateLogsAnEventThatReachesSwrve()
		{
			using (GameRun run = new GameRun())
			{
				run.PastAgeGate();
				// Single also checks that the event was logged exactly once.
				var logged = SwrveService.Instance.SDK.Events.Single(e => e.Key == "gameplay.tutorial.count_players_after_age_gate");
				Assert.Equal("NO", logged.Value["Under_13_yo"]);
			}
		}

		[Fact]
		public void Job28_ASwrveMessageOnTheMapPausesTheGameAndItsButtonOpensTheLifeStoreAndFilesAnInboxMessage()
		{
			using (GameRun run = new GameRun())
			{
				run.Copy("swrve.json");
				// The file stops before message 1 is acted on; at that point the message is on
				// screen and the game is paused, with ViewManager disabled.
				run.DoFile("phone-messages.txt", "message 1");
				Assert.False(ViewManager.Instance.enabled);

				// Acting on the message resumes the game, opens the life store and files one
				// message in the inbox.
				run.Do("message 1", "frames 60");
				Assert.True(ViewManager.Instance.enabled);
				Assert.Equal("BuyLivesMenu", GameRun.Shown().Name);
				MessageData message = Assert.Single(HomePlayerProfile.Messages.GetMessages());
				Assert.Equal("Lives on sale", message.ShortText);
				Assert.Equal("open_life_store", message.ActionType);
			}
		}

		[Fact]
		public void Job29_TheMapsInboxDropsAnExpiredPushShowsTheOtherAndReadingItTakesItOffTheList()
		{
			using (GameRun run = new GameRun())
			{
				run.PastAgeGate();
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
				// The first push's end date has passed, so only the second should be kept and
				// listed.
				run.Do("push text=Old news message_center=true shortText=Old endDate=2001-01-01",
					"push text=Twice the coins this weekend message_center=true shortText=Coin weekend");
				run.Do("send MessageCenter SimulateClick", "frames 30");
				Assert.Equal("MessageCenterPopup", GameRun.Shown().Name);
				SwrveInAppMessageButton item = Assert.Single(Object.FindObjectsOfType<SwrveInAppMessageButton>());
				Assert.Equal("Coin weekend", item.ShortText.text);
				Assert.Single(HomePlayerProfile.Messages.GetMessages());

				// Opening the item shows its full text, and the stored message is removed at once.
				run.Do("send SwrveInAppMessageButton(Clone) SimulateClick", "frames 30");
				MessagePopup popup = Assert.IsType<MessagePopup>(GameRun.Shown());
				Assert.Equal("Twice the coins this weekend", popup.Message.text);
				Assert.Empty(HomePlayerProfile.Messages.GetMessages());
				// Closing the message returns to the inbox, which now has no items.
				run.Do("tap 20 20", "frames 30");
				Assert.Equal("MessageCenterPopup", GameRun.Shown().Name);
				Assert.Empty(Object.FindObjectsOfType<SwrveInAppMessageButton>());
			}
		}

		[Fact]
		public void Job33_TheFirstLevelWonReachesGooglePlayOnceThePlayerIsSignedIn()
		{
			using (GameRun run = new GameRun())
			{
				run.Copy("accounts.json");
				run.DoFile("accounts-googleplay.txt");
				Assert.True(GamePlatformServicesManager.Instance.IsPlayerAuthenticated);
				Assert.Equal(100.0, Assert.IsType<GooglePlayGames.PlayGamesPlatform>(Social.Active).Achievements["first_level"]);
			}
		}

		[Fact]
		public void Job34_HelpFromTheSettingsAsksForNotificationsThenOpensTheFAQsWithTheBreadcrumbs()
		{
			using (GameRun run = new GameRun())
			{
				run.PastAgeGate();
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90", "send NavigationMenu/MenuButton SimulateClick", "frames 20",
					"send NavigationMenu/OptionsButton SimulateClick", "frames 30", "send HelpButton SimulateClick", "frames 30");
				// Help first asks for notification permission.
				Assert.Equal("NotificationConfirmationPopup", GameRun.Shown().Name);
				run.Do("send YesButton SimulateClick", "frames 30");
				Helpshift.HelpshiftSdk support = Helpshift.HelpshiftSdk.getInstance();
				Assert.Equal("showFAQs", support.Calls.Last());
				Assert.Contains("Settings menu UI event: HelpButton", support.BreadCrumbs);
				// Yes records the Helpshift permission, and only then are the FAQs opened.
				Assert.True(AppPersistentData.Permissions.IsNotificationAllowed(PagePermissions.NotificationPermission.Helpshift));
				// The support session muted the music while it was open; its end brings the music back.
				Assert.True(AudioController.MusicEnabled);
			}
		}

		[Fact]
		public void Job35_AllowedNotificationsScheduleTheRefillForFullLivesOnLeavingTheApp()
		{
			using (GameRun run = new GameRun())
			{
				// The file stops at the permission popup with no lives left, so a refill is due.
				run.DoFile("phone-pause.txt", "send YesButton");
				Assert.Equal("NotificationConfirmationPopup", GameRun.Shown().Name);
				Assert.Equal(0, HomePlayerProfile.Player.Lives);
				var device = LocalNotificationsController.Device.Pending;
				// Before permission is given, leaving the app schedules nothing.
				run.Do("pause");
				Assert.Empty(device);

				// After Yes, leaving the app schedules the refill.
				run.Do("resume", "frames 30", "send YesButton SimulateClick", "frames 30", "pause");
				// A notification's id is its name's hash code; the five lives come back 20 minutes apart.
				var refill = Assert.Single(device);
				Assert.Equal("LifeRefill".GetHashCode(), refill.Key);
				// The fire time must fall within one second after the timer start plus 100
				// minutes.
				Assert.InRange(refill.Value.FireTimeUtc - HomePlayerProfile.Player.NewLifeTimerStart.AddMinutes(5 * 20), System.TimeSpan.Zero, System.TimeSpan.FromSeconds(1));
				// Coming back cancels the pending refill.
				run.Do("resume");
				Assert.Empty(device);
			}
		}

		[Fact]
		public void Job36_TheBootFetchesTheBundlesDueFromTheShippedCDNAndAWorldsLevelsWaitForItsBundleWhichTheMapFetches()
		{
			// LaterLaunch starts from a data folder in which a first launch has already run.
			using (GameRun run = GameRun.LaterLaunch())
			{
				// The first launch's boot check fetched the one bundle due from the start: the wheel's.
				string files = Path.Combine(run.Data, "Bundles", "Files");
				Assert.Equal(new[] { "wheelofsmek.bundle" }, Directory.GetFiles(files).Select(Path.GetFileName));

				// Level 1 won: world 2's bundle is due, and level 2 stays hidden until it is fetched.
				string map = run.DoFile("level-win.txt", "send DownloadLevel");
				// Only the text after the last map screen header is searched, so earlier screens
				// in the output can't match.
				Assert.DoesNotContain("Offset/NormalMap/Level2", map.Substring(map.LastIndexOf("[MapScreen]")));
				Assert.False(BundleManager.IsMasterBundleDownloaded("World2"));

				string success = run.Do("send DownloadLevel SimulateClick", "frames 30", "send CDN_MoreLevel(Clone)/YesButton SimulateClick", "frames 30", "screen");
				Assert.Contains("[CDN_Success]", success);
				Assert.Equal(new[] { "wheelofsmek.bundle", "world2.bundle" }, Directory.GetFiles(files).Select(Path.GetFileName).OrderBy(f => f));
				Assert.True(BundleManager.IsMasterBundleDownloaded("World2"));
				// Only the world that became due is fetched.
				Assert.False(BundleManager.IsMasterBundleDownloaded("World3"));
				// After the success popup closes, the map takes 200 frames to show level 2.
				Assert.Contains("Offset/NormalMap/Level2", run.Do("send CDN_Success(Clone)/YesButton SimulateClick", "frames 200", "screen"));
			}
		}

		[Fact]
		public void Job37_TheDebugMenuListsEverySectionsFieldsAndItsCoinCheatAddsCoins()
		{
			using (GameRun run = new GameRun())
			{
				run.PastAgeGate();
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
				Cheat(run, "AddSmekCoin");
				// The menu lists 8 section headers, and the UnlockStars slider starts at 0.
				Assert.Equal(8, Object.FindObjectsOfType<DebugFieldHeader>().Length);
				Assert.Contains(Object.FindObjectsOfType<DebugFieldSlider>(), s => s.FieldInfo.Name == "UnlockStars" && s.LabelValue.text == "0");
				// The 25 coins the run starts with plus 50 from the cheat make 75, and the coin
				// counter shows the same.
				Assert.Equal(25 + 50, HomePlayerProfile.Player.VirtualCurrency);
				Assert.Contains("AmountText: \"75\"", run.Do("screen"));
			}
		}

		[Fact]
		public void Job38_AMinorsNavigationMenuHidesTheAchievementsButKeepsHomeAndTheGamesLogGoesToAFile()
		{
			using (GameRun run = new GameRun())
			{
				// main-minor.txt answers the age gate as a minor; the run stops before the home
				// button.
				string menu = run.DoFile("main-minor.txt", "send NavigationMenu/HomeButton");
				Assert.True(AppPersistentData.General.IsAgeMinor);
				Assert.Contains("NavigationMenu/HomeButton", menu);
				Assert.DoesNotContain("LeaderboardButton", menu);
				// Home from the map leads back to the title screen.
				run.Do("send NavigationMenu/HomeButton SimulateClick", "frames 90");
				Assert.Equal("MainMenu", GameRun.Shown().Name);
				// The title screen's sign-in to the game platform logged on the way, in the data folder's log.
				Assert.Contains(File.ReadAllLines(Path.Combine(run.Data, "debug.log")), line => line.Contains("Log") && line.EndsWith("AuthenticatePlayer******************"));
			}
		}
	}
}

using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesServicesTests : RulesTest
	{
		// Once the player has signed in to Google Play from the navigation menu's achievements button (which hands the
		// game's achievements to the services), the counters that a level's end reports (here the shipped gate's first
		// challenge level, which reports only these) reach Google Play as their share of the achievement's target: whole once
		// reached, at least 1% once begun, nothing before.
		[Fact]
		public void AchievementCountersReachGooglePlayAsTheirShareOfTheTarget()
		{
			Asset("GamePlatformServicesData", "{\"Achievements\": [" +
				"{\"Type\": \"Match 1000 Blue tiles\", \"GPGSReleaseID\": \"blue1\", \"ProgressCounters\": 100}," +
				"{\"Type\": \"Match 10 000 Blue tiles\", \"GPGSReleaseID\": \"blue2\", \"ProgressCounters\": 1000}," +
				"{\"Type\": \"Match 100 000 Blue tiles\", \"GPGSReleaseID\": \"blue3\", \"ProgressCounters\": 100000}," +
				"{\"Type\": \"Rescue 50 Baby Boovs\", \"GPGSReleaseID\": \"babies\", \"ProgressCounters\": 50}]}");
			Saved("Achievements", "{\"bm\": 5009}");
			Run.Accounts("{\"google_play\": {\"id\": \"g_ann\"}}");
			Boot();
			Run.PastAgeGate();
			Run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
			Run.Do("send MenuButton SimulateClick", "frames 30", "send LeaderboardButton SimulateClick", "frames 2");

			AchievementManager.Instance.UpdateEndLevelRelatedAchievements(WorldMap.Instance.GetGateByNumber(1).Challenges[0], true);
			Engine.Frames(2);

			var reported = Assert.IsType<GooglePlayGames.PlayGamesPlatform>(Social.Active).Achievements;
			Assert.Equal(100.0, reported["blue1"], 3);
			Assert.Equal(50.0, reported["blue2"], 3);
			Assert.Equal(1.0, reported["blue3"], 3);
			Assert.Equal(0.0, reported["babies"]);
		}

		// A promotion running (the sample campaign swrve-promotion.json: "sequel" and its Swrve message): the map of a later
		// launch shows its message once, and not on the next launch; the map's promotion button shows it again, and its first
		// button opens the promoted game's store page.
		[Fact]
		public void APromotionsMessageShowsOnceOnTheMapThenFromItsButtonWhichOpensThePromotedGamesPage()
		{
			Run.Copy("swrve-promotion.json", SwrveSDK.DataFile);
			Boot();
			Run.PastAgeGate();
			Run.Do("send PlayAsGuestButton SimulateClick", "frames 400");
			Relaunch();
			Assert.Contains("swrve message (trigger triggers.ShowPromotion)", Run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90", "screen"));
			Run.Do("message 2", "frames 30");
			Relaunch();
			Assert.DoesNotContain("swrve message", Run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90", "screen"));

			Run.Do("send SpecialButtons/Promotion SimulateClick", "frames 30", "message 1");
			Assert.Equal(new[] { "https://store.example/sequel" }, Engine.OpenedUrls);
		}

		// A device that an older dictionary of the CDN left: the wheel's bundle under its old file, world 2's as it still
		// is, and a bundle that the CDN has since dropped. The boot's check against the shipped CDN fetches the changed
		// file, deletes the old and the dropped ones, keeps the unchanged one without fetching it again, and stores the
		// new dictionary.
		[Fact]
		public void TheBootsBundleCheckFetchesWhatTheCDNsDictionaryChangedAndDeletesWhatItDropped()
		{
			string bundles = Path.Combine(Run.Data, "Bundles");
			Directory.CreateDirectory(Path.Combine(bundles, "Files"));
			File.WriteAllText(Path.Combine(bundles, "dictionary"), "<Dictionary><Resource Name=\"World2\"><Bundle Name=\"world2\" Size=\"0\"/></Resource>" +
				"<Resource Name=\"WheelOfSmek\"><Bundle Name=\"wheelofsmek_old\" Size=\"0\"/></Resource><Resource Name=\"Retired\"><Bundle Name=\"retired\" Size=\"0\"/></Resource></Dictionary>");
			File.WriteAllText(Path.Combine(bundles, "masterbundles"), "World2\nWheelOfSmek");
			File.WriteAllText(Path.Combine(bundles, "schema"), "dictionary.xml");
			foreach (string file in new[] { "world2", "wheelofsmek_old", "retired" })
				File.WriteAllText(Path.Combine(bundles, "Files", file + ".bundle"), "kept");

			Boot();
			Run.PastAgeGate();

			Assert.Equal(new[] { "wheelofsmek.bundle", "world2.bundle" }, Directory.GetFiles(Path.Combine(bundles, "Files")).Select(Path.GetFileName).OrderBy(f => f));
			Assert.Equal("kept", File.ReadAllText(Path.Combine(bundles, "Files", "world2.bundle")));
			Assert.Equal(File.ReadAllText(Path.Combine(GameRun.Repo, "Resources", "CDN", "dictionary.xml")), File.ReadAllText(Path.Combine(bundles, "dictionary")));
			Assert.True(BundleManager.IsMasterBundleDownloaded("WheelOfSmek"));
			Assert.True(BundleManager.IsMasterBundleDownloaded("World2"));
		}

		// Ann, signed in with Facebook on the title screen, wins level 1 (the map's first visit enters it), a best score.
		// Back on the map (the give-lives popup closed), she is asked to be told when a friend beats it: Yes, and the map
		// registers the device for pushes (GCM) and subscribes its registration id on the backend under her id.
		[Fact]
		public void AllowedHighScoreNotificationsSubscribeTheDevicesPushIdOnTheBackend()
		{
			Run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\"}}");
			Boot();
			Run.PastAgeGate();
			Run.Do("send LoginButton SimulateClick", "frames 500", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979", "frames 60", "drag 75 979 467 979",
				"frames 390", "send NextButton SimulateClick", "frames 200", "send GiveLivesPopup(Clone)/CloseButton SimulateClick", "frames 30");
			NotificationConfirmationPopup ask = Assert.IsType<NotificationConfirmationPopup>(GameRun.Shown());
			Assert.Equal(AppPersistentDataPages.PagePermissions.NotificationPermission.HighScore, ask.NotificationPermission);
			Run.Do("send YesButton SimulateClick", "frames 60");

			var subscriber = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(Run.Data, "Mirrors", "subscribers.json")))["ann"];
			Assert.Equal(new[] { "gcm", File.ReadAllText(Path.Combine(Run.Data, GCM.RegistrationFile)) }, new[] { (string)subscriber["Proto"], (string)subscriber["Token"] });
		}
	}
}

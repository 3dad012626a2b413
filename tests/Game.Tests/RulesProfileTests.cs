using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Profile pages go to PlayerPrefs as JSON and come back on the next launch.
	public class RulesProfileTests : RulesTest
	{
		[Fact]
		public void EveryKindOfValueComesBackAfterARelaunch()
		{
			DateTime unlock = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			Boot();
			HomePlayerProfile.Player.AddVirtualCurrency(52);
			HomePlayerProfile.Player.RemoveLives(2);
			HomePlayerProfile.Progression.SetLevelIsCompleted(4);
			HomePlayerProfile.Progression.SetLevelStarRating(2, 3);
			HomePlayerProfile.Progression.SetLevelBestScore(false, 2, 1234);
			HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime = unlock;
			HomePlayerProfile.Progression.FirstTimeEver = false;
			HomePlayerProfile.SpecialOffers.IncrementSpecialOfferPurchaseCount("Starter");

			HomePlayerProfile.Instance.SaveAllLocally();
			Relaunch();

			Assert.Equal(77, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Equal(3, HomePlayerProfile.Player.Lives);
			Assert.Equal(5, HomePlayerProfile.Progression.LevelReached);
			Assert.Equal(3, HomePlayerProfile.Progression.GetLevelStarRating(2));
			Assert.Equal(1234, HomePlayerProfile.Progression.GetLevelBestScore(2));
			Assert.Equal(unlock.Ticks, HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime.Ticks);
			Assert.False(HomePlayerProfile.Progression.FirstTimeEver);
			Assert.Equal(1, HomePlayerProfile.SpecialOffers.GetSpecialOfferPurchaseCount("Starter"));
		}

		[Fact]
		public void TheAgeGateWheelsReachTheirLastEntries()
		{
			Boot();
			string gate = Run.Do("frames 5", "tap 320 500", "send Days BackgroundButtonDown", "drag 320 500 320 2000", "send Days BackgroundButtonRelease",
				"send Months BackgroundButtonDown", "drag 320 2000 320 3500", "send Months BackgroundButtonRelease",
				"send Years BackgroundButtonDown", "drag 320 3500 320 9000", "send Years BackgroundButtonRelease", "frames 30", "screen");

			Assert.Contains("DayButton/Text: \"31\"", gate);
			Assert.Contains("MonthButton/Text: \"December\"", gate);
			Assert.Contains("YearButton/Text: \"" + DateTime.Now.Year + "\"", gate);
		}

		[Fact]
		public void AKeyThePageDoesNotKnowIsKeptWhenItIsSavedAgain()
		{
			Saved("Progression", "{\"lr\": 5, \"later\": \"kept\"}");
			Boot();
			HomePlayerProfile.Progression.SetLevelIsCompleted(5);

			HomePlayerProfile.Instance.SaveAllLocally();
			Relaunch();

			Assert.Equal(6, HomePlayerProfile.Progression.LevelReached);
			Assert.Contains("\"later\":\"kept\"", PlayerPrefs.GetString("PlayerProfile.LocalUser.Progression"));
		}

		// Ann's profile as profile-device1.txt leaves it, here and on the backend (her inbox's message changed here since),
		// then her pages on the backend as `edit` changes them, and the title's Play at the next launch: what it shows.
		string PlayedAfterTheBackendChanged(Action<JsonNode> edit)
		{
			Run.Copy("accounts.json");
			Boot();
			Run.DoFile("profile-device1.txt");
			string players = Path.Combine(Run.Data, "Mirrors", "players.json");
			JsonNode store = JsonNode.Parse(File.ReadAllText(players));
			edit(store["ann"]["States"]);
			File.WriteAllText(players, store.ToJsonString());
			Relaunch();
			Run.Do("frames 60", "send PlayButton SimulateClick", "frames 150");
			return Run.Do("screen");
		}

		// Her coins changed on the backend (40, the Player page a version on): saved by another device, the newer page is
		// taken without asking, the page changed here (the inbox's message) kept; saved last by this device, the page
		// here is kept.
		[Theory]
		[InlineData("another device", 40)]
		[InlineData(null, 25)]
		public void ANewerPageOnTheBackendIsTakenWithoutAskingUnlessThisDeviceSavedItAndThePageChangedHereIsKept(string device, int coins)
		{
			string map = PlayedAfterTheBackendChanged(pages =>
			{
				pages["Player"]["Data"]["c"] = 40;
				pages["Player"]["Version"] = 3;
				if (device != null)
					pages["SaveInfo"]["Data"]["i"] = device;
			});

			Assert.Contains("[MapScreen]", map);
			Assert.DoesNotContain("PlayerProfileConflictPopup", map);
			Assert.Equal("fb_ann", HomePlayerProfile.Instance.CurrentProfile.Id);
			Assert.Equal(coins, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Single(HomePlayerProfile.Messages.GetMessages());
		}

		// The backend's profile saved by a newer schema (3): the title forces the update and offers no Play.
		[Fact]
		public void AProfileOfANewerSchemaOnTheBackendForcesTheUpdate()
		{
			string title = PlayedAfterTheBackendChanged(pages => pages["SaveInfo"]["SchemaVersion"] = "3");

			Assert.Contains("[NewVersion]", title);
			Assert.DoesNotContain("PlayButton", title);
		}
	}
}

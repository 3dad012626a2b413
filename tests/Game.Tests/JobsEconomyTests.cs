using System;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 15-22: coins, the store, lives, rewards, offers, gates and video ads, run from the start as a player does.
	public class JobsEconomyTests
	{
		// A later launch (GameRun.LaterLaunch), with Swrve's remote config (its user resources) if given.
		static GameRun NextLaunch(params string[] swrveResources)
		{
			GameRun run = GameRun.LaterLaunch();
			if (swrveResources.Length > 0)
				run.SwrveData("{\"resources\": [" + string.Join(",", swrveResources) + "]}");
			return run;
		}

		// The next launch, played as a guest: the map.
		static GameRun OnTheMap(params string[] swrveResources)
		{
			GameRun run = NextLaunch(swrveResources);
			run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
			return run;
		}

		// Sets one value of a page of the local player's save as the game keeps it in PlayerPrefs (before Play).
		internal static void Saved(string page, string key, long value)
		{
			string pref = "PlayerProfile.LocalUser." + page;
			JsonObject data = JsonNode.Parse(PlayerPrefs.GetString(pref, "{}")).AsObject();
			data[key] = value;
			PlayerPrefs.SetString(pref, data.ToJsonString());
		}

		[Fact]
		public void Job15_LivesRefillSpendsCoinsForTheMissingLivesAndAPurchaseShortOfCoinsOpensTheCoinStore()
		{
			using (GameRun run = OnTheMap())
			{
				run.Do("send LivesBox/AddButton SimulateClick", "frames 30", "send RefillButton SimulateClick", "frames 30");
				Assert.Equal(15, HomePlayerProfile.Player.VirtualCurrency);
				Assert.Equal(5, HomePlayerProfile.Player.Lives);
				Assert.Equal("MapScreen", GameRun.Shown().Name);

				run.Do("send LivesBox/AddButton SimulateClick", "frames 30", "send LifePoolButton SimulateClick", "frames 30");
				Assert.Equal("GetCoinsMenu", GameRun.Shown().Name);
				Assert.Equal(15, HomePlayerProfile.Player.VirtualCurrency);
				Assert.False(HomePlayerProfile.Player.MaxLivesExtended);
			}
		}

		[Fact]
		public void Job16_TheStoreListsItsPacksAndAPackLeftUnpaidByBillingClosesItsResult()
		{
			using (GameRun run = OnTheMap())
			{
				string store = run.Do("send CoinsBox/AddButton SimulateClick", "frames 30", "screen");
				Assert.Contains("ItemsPanel/Pack1/QuantityText: \"100 Coins\"", store);
				Assert.Contains("ItemsPanel/Pack2/QuantityText: \"250 Coins\"", store);
				Assert.Contains("ItemsPanel/Pack3/QuantityText: \"600 Coins\"", store);
				// Twice: the first answer leaves the store free for the next purchase.
				for (int purchase = 0; purchase < 2; purchase++)
				{
					run.Do("send Pack2/BuyButton SimulateClick");
					Assert.IsType<IAPResultPopup>(GameRun.Shown());
					run.Do("frames 30");
					Assert.Equal("GetCoinsMenu", GameRun.Shown().Name);
				}
				Assert.Equal(25, HomePlayerProfile.Player.VirtualCurrency);
				Assert.Equal(0, HomePlayerProfile.Stats.PurchaseCount);
			}
		}

		[Fact]
		public void Job17_ALevelLeftByQuittingTheAppCostsALifeAndTheLivesBoxCountsDownToTheNext()
		{
			using (GameRun run = NextLaunch())
			{
				string map = run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90", "screen");
				Assert.Equal(4, HomePlayerProfile.Player.Lives);
				Assert.False(HomePlayerProfile.Game.ShouldLoseLifeAtLaunch);
				Assert.Contains("TopBar/LivesBox/LifeAmount/Text: \"4\"", map);
				Assert.Matches("TopBar/LivesBox/Chrono: \"19:5\\d\"", map);
			}
		}

		[Fact]
		public void Job18_ThreeStarsOnLevel1ReachTheFirstStarRewardWhichTheRisingStarsTutorialLeadsToClaim()
		{
			// Remote config brings the first star reward (50 coins) down to the 3 stars a best win on level 1 gives.
			using (GameRun run = NextLaunch("{\"uid\": \"unlockable_StarsCoins50\", \"item_class\": \"rewardables_unlockables\", \"collected_stars\": \"3\"}"))
			{
				run.DoFile("level-win.txt");
				Assert.Equal(3, HomePlayerProfile.Progression.CollectedStars);
				int coins = HomePlayerProfile.Player.VirtualCurrency;

				Assert.Contains("[StarsMenu]", run.Do("send RisingStarsFTUECollider SimulateClick", "frames 60", "screen"));
				run.Do("send StarsMenuItem(Clone)/Collider SimulateClick", "frames 30");
				Assert.Equal(coins + 50, HomePlayerProfile.Player.VirtualCurrency);
				Assert.True(RewardSystemLib.ItemIsUnlocked(Database.Instance.RewardablesData.GetUnlockableItemByName("StarsCoins50")));
			}
		}

		[Fact]
		public void Job19_ARemoteOfferShowsOnTheMapWithItsCountdownAndIsBoughtFromItsMenu()
		{
			string feature = "{\"uid\": \"features\", \"item_class\": \"features\", \"SpecialOffers\": \"1\"}";
			string offer = "{\"uid\": \"offer_Refill\", \"item_class\": \"special_offer\", \"purchasable\": \"RefillLife\", \"title\": \"A life\", \"time_limit\": \"3600\", \"purchase_limit\": \"1\"}";
			using (GameRun run = OnTheMap(feature, offer))
			{
				string menu = run.Do("send SpecialOfferMenu(Clone)/CloseButton SimulateClick", "frames 30", "send SpecialOfferButton SimulateClick", "frames 30", "screen");
				Assert.Matches("SpecialOfferButton/Timer: \"00:59:5\\d\"", menu);
				Assert.Contains("TitleText: \"A life\"", menu);
				Assert.Matches("TimerText: \"00:59:5\\d\"", menu);

				run.Do("send SpecialOfferMenu(Clone)/BuyButton SimulateClick", "frames 30");
				Assert.Equal(15, HomePlayerProfile.Player.VirtualCurrency);
				Assert.Equal(5, HomePlayerProfile.Player.Lives);
				Assert.Equal("MapScreen", GameRun.Shown().Name);
				Assert.False(SpecialOffersManager.Instance.SpecialOfferButton.gameObject.activeSelf);
			}
		}

		[Fact]
		public void Job21_ReachingANewWorldClosesItsGateWhichCoinsOpen()
		{
			using (GameRun run = NextLaunch())
			{
				// A save that has reached level 4: past world 2 (levels 2-3 of the six shared by four worlds), closed by a gate.
				Saved("Progression", "lr", 4);
				Saved("Player", "c", 150);
				run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90");
				Assert.True(HomePlayerProfile.Progression.ProgressionGate);
				Assert.InRange((HomePlayerProfile.Progression.ProgressionGateAutoUnlockTime - DateTime.UtcNow).TotalDays, 5.99, 6.0);
				Assert.False(WorldMap.Instance.GetLevelByNumber(4).AreRequirementsMet());

				Assert.Contains("[ProgressionGatePopupWithFriends]", run.Do("send Gate1 SimulateClick", "frames 30", "screen"));
				run.Do("send UnlockGateNowButton SimulateClick", "frames 30");
				Assert.Equal(50, HomePlayerProfile.Player.VirtualCurrency);
				Assert.False(HomePlayerProfile.Progression.ProgressionGate);
				Assert.True(WorldMap.Instance.GetLevelByNumber(4).AreRequirementsMet());
				// The car leaves the gate's island; at its events the map grows level 4 in, in the same session.
				run.Do("frames 90");
				Assert.Equal(Vector3.one, MapScreen.Instance.LevelMapElements[3].CachedTransform.localScale);
			}
		}

		[Fact]
		public void Job22_WithTheShippedConfigTheMapOffersAVideoWhoseRewardIsPaidUpToTheDailyCap()
		{
			using (GameRun run = NextLaunch())
			{
				// The ad network has a video for each view (the ad stand-in, on the test's call, once the game has started it).
				run.Do("frames 30");
				Supersonic.TestSetNextVideoWatched();
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90");
				int coins = HomePlayerProfile.Player.VirtualCurrency;

				// The map offers the first video by itself, then from its theater button; the game is muted while one plays.
				for (int view = 1; view <= 3; view++)
				{
					if (view > 1)
					{
						Supersonic.TestSetNextVideoWatched();
						run.Do("frames 1", "send TheaterButton SimulateClick", "frames 30");
					}
					Assert.Equal("TheaterPopup", GameRun.Shown().Name);
					run.Do("send TheaterPopup(Clone)/OkButton SimulateClick", "frames 30");
					Assert.False(AudioController.MusicEnabled);
					Assert.Contains("CoinPlusQuantity: \"+3\"", run.Do("frames 60", "screen"));
					Assert.True(AudioController.MusicEnabled);
					Assert.Equal(coins + 3 * view, HomePlayerProfile.Player.VirtualCurrency);
					run.Do("send RewardItemPopup(Clone)/NextButton SimulateClick", "frames 30");
				}
				// The third video of the day reached the cap: a fourth from the network is not offered.
				Supersonic.TestSetNextVideoWatched();
				run.Do("frames 30");
				Assert.Equal("MapScreen", GameRun.Shown().Name);
				Assert.False(MapScreen.Instance.TheaterButton.activeSelf);
			}
		}
	}
}

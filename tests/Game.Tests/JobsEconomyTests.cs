using System;
using System.Linq;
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
		public void Job16_TheStoreShowsThePacksPricesAndOneBoughtGoesToBillingWhichAnswersUnpaidSoNoCoinsCome()
		{
			using (GameRun run = OnTheMap())
			{
				Assert.Contains("ItemsPanel/Pack2/PriceText: \"$1.99\"", run.Do("send CoinsBox/AddButton SimulateClick", "frames 30", "screen"));
				run.Do("send Pack2/BuyButton SimulateClick");
				Assert.Equal("IAPResultPopup", GameRun.Shown().Name);
				run.Do("frames 30");
				Assert.Equal("GetCoinsMenu", GameRun.Shown().Name);
				Assert.Equal(25, HomePlayerProfile.Player.VirtualCurrency);
				Assert.Contains("IAP purchase cancelled : coins_250. User canceled", Helpshift.HelpshiftSdk.getInstance().BreadCrumbs);
			}
		}

		[Fact]
		public void Job16_RemoteConfigCanSwapTheStoreForTheSuggestedPackWithItsPrice()
		{
			using (GameRun run = OnTheMap("{\"uid\": \"ui\", \"item_class\": \"ui\", \"GetCoinsMenu\": \"CoinPackSuggestionPopup\"}"))
			{
				string offer = run.Do("send CoinsBox/AddButton SimulateClick", "frames 30", "screen");
				Assert.Contains("[CoinPackSuggestionPopup]", offer);
				Assert.Contains("QuantityText: \"+250\"", offer);
				Assert.Contains("PriceText: \"$1.99\"", offer);
				run.Do("send CoinPackSuggestionPopup(Clone)/BuyButton SimulateClick", "frames 40");
				Assert.Equal("MapScreen", GameRun.Shown().Name);
				Assert.Equal(25, HomePlayerProfile.Player.VirtualCurrency);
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
			}
		}

		[Fact]
		public void Job22_WithTheMapVideoFeatureOnButNoAdTheMapOffersNoVideo()
		{
			using (GameRun run = OnTheMap("{\"uid\": \"features\", \"item_class\": \"features\", \"MapScreenTheater\": \"1\"}"))
			{
				Assert.True(Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.MapScreenTheater));
				Assert.False(SupersonicAdsManager.Instance.MapScreenVideosAreAvailable);
				Assert.False(MapScreen.Instance.TheaterButton.activeSelf);
				Assert.Equal("MapScreen", GameRun.Shown().Name);
			}
		}

		// An ad network with a video to show (the ad stand-in never has one).
		sealed class VideoReady : VideoAdProvider
		{
			public override bool AreAdsAvailable { get { return true; } }

			public override void Init()
			{
			}
		}

		[Fact]
		public void Job22_WithAVideoToShowTheMapOffersItAndOKPlaysIt()
		{
			using (GameRun run = NextLaunch("{\"uid\": \"features\", \"item_class\": \"features\", \"MapScreenTheater\": \"1\"}"))
			{
				run.Do("frames 30");
				SupersonicAdsManager ads = SupersonicAdsManager.Instance;
				ads.VideoProviders = ads.VideoProviders.Append(ads.gameObject.AddComponent<VideoReady>()).ToArray();
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90", "send TheaterPopup(Clone)/CancelButton SimulateClick", "frames 30");
				Assert.True(MapScreen.Instance.TheaterButton.activeSelf);
				run.Do("send TheaterButton SimulateClick", "frames 30", "send TheaterPopup(Clone)/OkButton SimulateClick", "frames 30");
				// The game is muted while the video plays.
				Assert.False(AudioController.MusicEnabled);
				Assert.Equal("MapScreen", GameRun.Shown().Name);
			}
		}
	}
}

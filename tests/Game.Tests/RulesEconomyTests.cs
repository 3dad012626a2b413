using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesEconomyTests : RulesTest
	{
		PurchasesManager Shop(int coins)
		{
			Boot();
			HomePlayerProfile.Player.RemoveLives(HomePlayerProfile.Player.Lives);
			HomePlayerProfile.Player.UseVirtualCurrency(HomePlayerProfile.Player.VirtualCurrency);
			HomePlayerProfile.Player.AddVirtualCurrency(coins);
			return PurchasesManager.Instance;
		}

		[Fact]
		public void TotalPriceAppliesTheModifiersInTurnThenTheAmount()
		{
			PurchasesManager shop = Shop(0);
			var lives = (PurchasablesData.VirtualCurrencyPurchasable)Database.Instance.PurchasablesData.GetPurchasableById("RefillLife");

			Assert.Equal(24, shop.GetTotalPrice(lives, 3, PriceModifier.Add(5), PriceModifier.Multiply(0.5f)));
			Assert.Equal(0, shop.GetTotalPrice(lives, 3, PriceModifier.Add(-25), PriceModifier.Clamp(0, 100)));
		}

		[Fact]
		public void PurchaseOfAnUnknownIdFailsAndSpendsNothing()
		{
			PurchasesManager shop = Shop(9);

			Assert.False(shop.Purchase("Nothing"));
			Assert.Equal(9, HomePlayerProfile.Player.VirtualCurrency);
			Assert.Equal(0, HomePlayerProfile.Player.Lives);
		}

		// The map's video needs its feature on and an adult player; a daily limit of -1 lets every view through.
		[Fact]
		public void TheMapVideoNeedsItsFeatureAndAnAdultAndALimitOfMinusOneHasNoCap()
		{
			string uncapped = "{\"uid\": \"videos\", \"item_class\": \"video_ad_common_config\", \"max_views_per_day_in_map_screen\": \"-1\"}";
			Run.SwrveData("{\"resources\": [" + uncapped + "]}");
			Boot();
			SupersonicAdsManager ads = SupersonicAdsManager.Instance;
			Supersonic.TestSetNextVideoWatched();
			Engine.Frame();
			for (int view = 0; view < 5; view++)
				HomePlayerProfile.VideoAd.IncrementVideoCount();
			Assert.False(ads.MapScreenVideosAreAvailable);

			Run.SwrveData("{\"resources\": [" + uncapped + ", {\"uid\": \"features\", \"item_class\": \"features\", \"MapScreenTheater\": \"1\"}]}");
			Engine.Pause(false);
			Assert.True(ads.MapScreenVideosAreAvailable);

			AppPersistentData.General.IsAgeMinor = true;
			Assert.False(ads.MapScreenVideosAreAvailable);
		}
	}
}

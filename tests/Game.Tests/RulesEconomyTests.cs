/*
 * Checks the shop's price and purchase rules, the map video's gating, and buying a locked
 * character from the level picker. Shop boots the game and resets lives and coins to a known
 * balance before handing back the PurchasesManager. The remaining tests set remote data with
 * SwrveData before Boot, or relaunch after main-boot.txt, and then check the profile's coins,
 * lives and unlocks.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesEconomyTests : RulesTest
	{
		/// <summary>
		/// Lives and coins are cleared and then refilled to the given amount, so each test starts
		/// from that exact balance.
		/// </summary>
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

			// The modifiers apply in turn and the amount last: 24 is 8 per unit times 3. In the
			// second call the price minus 25 is clamped up to 0, so 3 units cost 0.
			Assert.Equal(24, shop.GetTotalPrice(lives, 3, PriceModifier.Add(5), PriceModifier.Multiply(0.5f)));
			Assert.Equal(0, shop.GetTotalPrice(lives, 3, PriceModifier.Add(-25), PriceModifier.Clamp(0, 100)));
		}

		[Fact]
		public void PurchaseOfAnUnknownIdFailsAndSpendsNothing()
		{
			PurchasesManager shop = Shop(9);

			// An unknown id returns false and leaves the 9 coins and 0 lives as they were.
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
			// Five views counted with the cap at -1 still give no video, because the feature is
			// off.
			for (int view = 0; view < 5; view++)
				HomePlayerProfile.VideoAd.IncrementVideoCount();
			Assert.False(ads.MapScreenVideosAreAvailable);

			Run.SwrveData("{\"resources\": [" + uncapped + ", {\"uid\": \"features\", \"item_class\": \"features\", \"MapScreenTheater\": \"1\"}]}");
			// The app is resumed after the feature data is set, and the check that follows expects
			// the feature to be on.
			Engine.Pause(false);
			Assert.True(ads.MapScreenVideosAreAvailable);

			// A minor player loses the video again, even with the feature on.
			AppPersistentData.General.IsAgeMinor = true;
			Assert.False(ads.MapScreenVideosAreAvailable);
		}

		// A later launch's level picker (25 coins): a drag brings Pig to the centre, locked, and Unlock (his price) is
		// offered, not Next. Short of coins, Unlock opens the coin store; with them it buys him and his move, and Next is
		// offered.
		[Fact]
		public void ALockedCharacterOnTheLevelPickerIsBoughtForItsPriceOrTheCoinStoreOpens()
		{
			Boot();
			Run.DoFile("main-boot.txt");
			Relaunch();
			// The drag spans 128 pixels per position of Pig in the list and is centred on x 320;
			// at index 2 it runs from 448 to 192 over 286 frames.
			int width = 128 * System.Array.IndexOf(Character.kAvailableCharacters, Character.kPig);
			string picker = Run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90", "send Level1 SimulateClick", "frames 30",
				"drag " + (320 + width / 2) + " 568 " + (320 - width / 2) + " 568", "frames " + (width + 30), "screen");
			Assert.Contains("  buttons: UnlockButton, HighscoreButton, ", picker);
			Run.Do("send UnlockButton SimulateClick", "frames 30");
			// Without enough coins, Unlock opens the coin store and Pig stays locked.
			Assert.Equal("GetCoinsMenu", GameRun.Shown().Name);
			Run.Do("send GetCoinsMenu(Clone)/CloseButton SimulateClick", "frames 30");
			Assert.False(HomePlayerProfile.Characters.IsCharacterUnlocked(Character.kPig));

			HomePlayerProfile.Player.AddVirtualCurrency(200);
			Assert.Contains("  buttons: NextButton, HighscoreButton, ", Run.Do("send UnlockButton SimulateClick", "frames 330", "screen"));
			// With 225 coins, buying Pig leaves 25, so the unlock took the 200 that were added; it
			// also unlocks Pig's special move.
			Assert.Equal(25, HomePlayerProfile.Player.VirtualCurrency);
			Assert.True(HomePlayerProfile.Characters.IsCharacterUnlocked(Character.kPig));
			Assert.True(HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked(Character.kPigSpecialAbility));
		}
	}
}

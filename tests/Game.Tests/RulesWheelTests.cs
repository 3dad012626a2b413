/*
 * Each test writes its own reward pages, boots, and then either loads the wheel scene and reads
 * its active slots as icon and amount, or checks the wheel's cooldown in the profile. Any Saved()
 * page must come before Data(), because Data() boots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesWheelTests : RulesTest
	{
		/// <summary>
		/// Four givables (two coin amounts, a life and a power-up) and a wheel with an hour's
		/// cooldown and the given rewards.
		/// </summary>
		void Data(string rewards)
		{
			Asset("RewardablesData", "{\"Givables\": [{\"Id\": \"Coins\", \"ItemType\": \"Coin\", \"Amount\": 50}," +
				"{\"Id\": \"Lives\", \"ItemType\": \"Life\", \"Amount\": 1}, {\"Id\": \"Rainbow\", \"ItemType\": \"RainbowfyPowerUp\", \"Amount\": 1}," +
				"{\"Id\": \"Gold\", \"ItemType\": \"Coin\", \"Amount\": 500}]}");
			Asset("WheelOfSmekData", "{\"Cooldown\": 3600, \"Rewards\": [" + rewards + "]}");
			Boot();
		}

		// The wheel scene as the start builds it, once its rewards are revealed: each shown slot's icon and amount.
		static string[] Wheel()
		{
			Engine.LoadScene("WheelOfSmek");
			Engine.Frames(90);
			return WheelOfSmekManager.Instance.Slots.Where(slot => slot.gameObject.activeSelf).Select(slot => slot.Icon + " " + slot.QuantityText).ToArray();
		}

		[Fact]
		public void TheSelectionIsSeededByTheProfileAndComesBackOnTheNextVisit()
		{
			Data("{\"LinkedGivableId\": \"Coins\"}, {\"LinkedGivableId\": \"Lives\"}, {\"LinkedGivableId\": \"Gold\"}");

			string[] first = Wheel();
			// After the first visit, the profile keeps the seed of the selection.
			int seed = HomePlayerProfile.WheelOfSmek.RewardSelectionSeed;

			// Reseeding Unity's global generator means a matching second wheel can only come from
			// the stored seed.
			UnityEngine.Random.InitState(seed + 100);

			Assert.NotEqual(-1, seed);
			Assert.Equal(first, Wheel());
			Assert.Equal(seed, HomePlayerProfile.WheelOfSmek.RewardSelectionSeed);
		}

		[Fact]
		public void LockedMissingAndWeightlessRewardsStayOffTheWheelAndEachCategoryGetsASlot()
		{
			// Rainbow's power-up isn't unlocked in a new profile, Nothing names no givable, and
			// Gold weighs zero. Lives has no weight of its own but still gets a slot beside the
			// coins.
			Data("{\"LinkedGivableId\": \"Coins\", \"Weight\": 1000}, {\"LinkedGivableId\": \"Lives\"}, {\"LinkedGivableId\": \"Rainbow\", \"Weight\": 1000}," +
				"{\"LinkedGivableId\": \"Nothing\", \"Weight\": 1000}, {\"LinkedGivableId\": \"Gold\", \"Weight\": 0}");

			string[] slots = Wheel();

			Assert.Equal(8, slots.Length);
			Assert.Contains("LivesBig 1", slots);
			Assert.All(slots, slot => Assert.True(slot == "SmekCoinBig 50" || slot == "LivesBig 1"));
		}

		[Fact]
		public void TheFirstRespinEverDrawsWithItsOwnWeights()
		{
			Data("{\"LinkedGivableId\": \"Coins\", \"FirstRespinEverWeight\": 0}, {\"LinkedGivableId\": \"Lives\", \"Weight\": 0}");
			// Lives weighs zero on a normal draw, so every slot holds coins.
			Assert.All(Wheel(), slot => Assert.Equal("SmekCoinBig 50", slot));

			// The selection is dropped and the wheel made available with true, so the next draw
			// counts as the first respin, where coins weigh zero.
			HomePlayerProfile.WheelOfSmek.InvalidateRewardSelection();
			HomePlayerProfile.WheelOfSmek.SetAsAvailable(true);

			Assert.All(Wheel(), slot => Assert.Equal("LivesBig 1", slot));
		}

		// A target slot kept from a wheel of more slots (the ninth; this wheel has eight): the spin stops on the last slot
		// and gives its reward.
		[Fact]
		public void AKeptTargetSlotPastTheLastSlotStopsOnTheLastSlot()
		{
			Saved("Wheel", "{\"ss\": 1, \"ts\": 8}");
			Data("{\"LinkedGivableId\": \"Coins\"}");
			Wheel();
			int coins = HomePlayerProfile.Player.VirtualCurrency;

			Run.Do("frames 300", "send PlayButton SimulateClick", "frames 300");

			// Every slot holds the 50-coin reward, so stopping on the last one pays 50.
			Assert.Equal(coins + 50, HomePlayerProfile.Player.VirtualCurrency);
		}

		[Fact]
		public void TheWheelIsReadyUntilSpunThenWaitsForItsCooldown()
		{
			Data("");
			Assert.Equal(TimeSpan.Zero, WheelOfSmekHelper.GetTimeRemainingBeforeWheelAvailable());

			// Marking the wheel unavailable starts the 3600-second cooldown, which leaves about
			// sixty minutes.
			HomePlayerProfile.WheelOfSmek.SetAsUnavailable();

			Assert.InRange(WheelOfSmekHelper.GetTimeRemainingBeforeWheelAvailable().TotalMinutes, 59.9, 60.0);
		}

		[Fact]
		public void ACooldownStartedLongAgoHasRunOut()
		{
			Saved("Wheel", "{\"t\": " + DateTime.UtcNow.AddHours(-2).Ticks + "}");
			Data("");

			// A timestamp two hours back leaves no time remaining, yet the wheel is still not
			// marked available, since the elapsed cooldown does not set that flag by itself.
			Assert.False(HomePlayerProfile.WheelOfSmek.IsAvailable());
			Assert.Equal(TimeSpan.Zero, WheelOfSmekHelper.GetTimeRemainingBeforeWheelAvailable());
		}
	}
}

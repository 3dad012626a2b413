using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesWheelTests : RulesTest
	{
		void Data(string rewards)
		{
			Asset("RewardablesData", "{\"Givables\": [{\"Id\": \"Coins\", \"ItemType\": \"Coin\", \"Amount\": 50}," +
				"{\"Id\": \"Lives\", \"ItemType\": \"Life\", \"Amount\": 1}, {\"Id\": \"Rainbow\", \"ItemType\": \"RainbowfyPowerUp\", \"Amount\": 1}," +
				"{\"Id\": \"Gold\", \"ItemType\": \"Coin\", \"Amount\": 500}]}");
			Asset("WheelOfSmekData", "{\"Cooldown\": 3600, \"Rewards\": [" + rewards + "]}");
			Managers();
		}

		// The wheel screen as far as its Awake reaches: slots, play button, one dot.
		static string[] Wheel()
		{
			GameObject root = new GameObject("WheelOfSmek");
			root.SetActive(false);
			WheelOfSmekManager wheel = root.AddComponent<WheelOfSmekManager>();
			for (int i = 0; i < 6; i++)
			{
				GameObject slot = new GameObject("Slot" + i);
				slot.transform.parent = root.transform;
				wheel.Slots.Add(slot.AddComponent<WheelOfSmekRewardSlot>());
			}
			Placeholders.Fill(root);
			wheel.MainSlotPlayButton.AddComponent<tk2dSprite>();
			wheel.MainSlotPlayButton.AddComponent<BoxCollider>();
			new GameObject("Dot").AddComponent<tk2dSprite>().transform.parent = wheel.DotsParent.transform;
			root.SetActive(true);
			var selection = (List<WheelOfSmekData.Reward>)typeof(WheelOfSmekManager).GetField("_rewardSelection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wheel);
			return selection.Select(r => r.LinkedGivableId).ToArray();
		}

		[Fact]
		public void TheSelectionIsSeededByTheProfileAndComesBackOnTheNextVisit()
		{
			Data("{\"LinkedGivableId\": \"Coins\"}, {\"LinkedGivableId\": \"Lives\"}, {\"LinkedGivableId\": \"Gold\"}");

			string[] first = Wheel();
			int seed = HomePlayerProfile.WheelOfSmek.RewardSelectionSeed;

			UnityEngine.Random.InitState(seed + 100);

			Assert.NotEqual(-1, seed);
			Assert.Equal(first, Wheel());
			Assert.Equal(seed, HomePlayerProfile.WheelOfSmek.RewardSelectionSeed);
		}

		[Fact]
		public void LockedMissingAndWeightlessRewardsStayOffTheWheelAndEachCategoryGetsASlot()
		{
			Data("{\"LinkedGivableId\": \"Coins\", \"Weight\": 1000}, {\"LinkedGivableId\": \"Lives\"}, {\"LinkedGivableId\": \"Rainbow\", \"Weight\": 1000}," +
				"{\"LinkedGivableId\": \"Nothing\", \"Weight\": 1000}, {\"LinkedGivableId\": \"Gold\", \"Weight\": 0}");

			string[] slots = Wheel();

			Assert.Equal(6, slots.Length);
			Assert.Contains("Lives", slots);
			Assert.All(slots, id => Assert.True(id == "Coins" || id == "Lives"));
		}

		[Fact]
		public void TheFirstRespinEverDrawsWithItsOwnWeights()
		{
			Data("{\"LinkedGivableId\": \"Coins\", \"FirstRespinEverWeight\": 0}, {\"LinkedGivableId\": \"Lives\", \"Weight\": 0}");
			Assert.All(Wheel(), id => Assert.Equal("Coins", id));

			HomePlayerProfile.WheelOfSmek.InvalidateRewardSelection();
			HomePlayerProfile.WheelOfSmek.SetAsAvailable(true);

			Assert.All(Wheel(), id => Assert.Equal("Lives", id));
		}

		[Fact]
		public void TheWheelIsReadyUntilSpunThenWaitsForItsCooldown()
		{
			Data("");
			Assert.Equal(TimeSpan.Zero, WheelOfSmekHelper.GetTimeRemainingBeforeWheelAvailable());

			HomePlayerProfile.WheelOfSmek.SetAsUnavailable();

			Assert.InRange(WheelOfSmekHelper.GetTimeRemainingBeforeWheelAvailable().TotalMinutes, 59.9, 60.0);
		}

		[Fact]
		public void ACooldownStartedLongAgoHasRunOut()
		{
			Saved("Wheel", "{\"t\": " + DateTime.UtcNow.AddHours(-2).Ticks + "}");
			Data("");

			Assert.False(HomePlayerProfile.WheelOfSmek.IsAvailable());
			Assert.Equal(TimeSpan.Zero, WheelOfSmekHelper.GetTimeRemainingBeforeWheelAvailable());
		}
	}
}

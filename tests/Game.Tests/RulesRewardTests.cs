using Xunit;

namespace Game.Tests
{
	public class RulesRewardTests
	{
		// What level 1 won with three stars (level-win.txt) unlocks, once the remote config puts rewards on it (and no coins on its pieces): the items
		// of that level, except the wheel while its feature is off, and a character whose stars are reached.
		[Fact]
		public void AWonLevelUnlocksItsItemsAndTheCharactersItsStarsReachButNotAWheelThatIsOff()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.SwrveData("{\"resources\": [" +
					"{\"uid\": \"unlockable_Rainbowfy\", \"item_class\": \"rewardables_unlockables\", \"level\": \"1\"}," +
					"{\"uid\": \"unlockable_WheelOfSmek\", \"item_class\": \"rewardables_unlockables\", \"level\": \"1\"}," +
					"{\"uid\": \"unlockable_Lucy\", \"item_class\": \"rewardables_unlockables\", \"collected_stars\": \"3\"}," +
					"{\"uid\": \"unlockable_Gift\", \"item_class\": \"rewardables_unlockables\", \"level\": \"1\", \"type\": \"coins\", \"amount\": \"30\"}," +
					"{\"uid\": \"pieces\", \"item_class\": \"level_manager\", \"coin_odd\": \"0\", \"spawn_coins_at_boov_number\": \"99\"}]}");
				run.DoFile("level-win.txt", "frames 300");
				int coins = HomePlayerProfile.Player.VirtualCurrency;
				run.Do("frames 300");
				Assert.IsType<LevelPassMenu>(GameRun.Shown());

				Assert.True(HomePlayerProfile.Powerup.IsPowerUpUnlocked("Rainbowfy"));
				Assert.False(HomePlayerProfile.Powerup.IsPowerUpUnlocked("CrossClear"));
				Assert.False(HomePlayerProfile.WheelOfSmek.IsWheelUnlocked);
				Assert.True(HomePlayerProfile.Characters.IsCharacterUnlocked("Lucy"));
				Assert.Equal("Lucy", HomePlayerProfile.Progression.CharacterToForce);
				// The gift's coins are given (no piece carries a coin: the remote config's odds) and wait for the map's feedback.
				Assert.Equal(30, RewardFeedBackManager.Instance.VirtualCurrencyPendingFeedback);
				Assert.Equal(coins + 30, HomePlayerProfile.Player.VirtualCurrency);
			}
		}

		// Level 1 won (level-win.txt) with the remote config putting two gifts and a plain reward on it: the map shows them
		// in turn in the one reward popup, each gift opening by itself, and the plain reward after a gift shows its icon.
		[Fact]
		public void TheRewardPopupOpensEachGiftInTurnAndShowsAPlainRewardsIconAfterAGift()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.SwrveData("{\"resources\": [" +
					"{\"uid\": \"unlockable_GiftA\", \"item_class\": \"rewardables_unlockables\", \"level\": \"1\", \"type\": \"coins\", \"amount\": \"30\", \"is_gift\": \"true\"}," +
					"{\"uid\": \"unlockable_GiftB\", \"item_class\": \"rewardables_unlockables\", \"level\": \"1\", \"type\": \"coins\", \"amount\": \"20\", \"is_gift\": \"true\"}," +
					"{\"uid\": \"unlockable_Plain\", \"item_class\": \"rewardables_unlockables\", \"level\": \"1\", \"type\": \"coins\", \"amount\": \"10\"}]}");
				run.DoFile("level-win.txt", "frames 300");
				run.Do("frames 300", "send NextButton SimulateClick", "frames 200", "send RewardItemPopup(Clone)/NextButton SimulateClick");
				Assert.Contains("ItemName: \"20\"", run.Do("frames 200", "screen"));
				run.Do("send RewardItemPopup(Clone)/NextButton SimulateClick", "frames 30");
				Assert.True(GameRun.Find<RewardItemPopup>().Gift.activeSelf);
			}
		}
	}
}

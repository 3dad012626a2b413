using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesLevelTests : RulesTest
	{
		static Level Placed(int number, bool miniMap = false)
		{
			Level level = ScriptableObject.CreateInstance<Level>();
			level.isMiniMapLevel = miniMap;
			level.SetWorldMapInfo(miniMap ? 0 : 1, number);
			return level;
		}

		[Fact]
		public void AnUnplacedLevelIsLockedAndTheFirstIsOpen()
		{
			Boot();

			Assert.False(ScriptableObject.CreateInstance<Level>().AreRequirementsMet());
			Assert.True(Placed(1).AreRequirementsMet());
		}

		[Fact]
		public void ALevelBehindAPendingGateStaysLocked()
		{
			Boot();
			HomePlayerProfile.Progression.SetLevelIsCompleted(3);
			HomePlayerProfile.Progression.ProgressionGate = true;

			Assert.False(Placed(4).AreRequirementsMet());
			Assert.True(Placed(3).AreRequirementsMet());
		}

		[Fact]
		public void AMiniMapLevelFollowsTheMiniMapProgressNotTheMainOne()
		{
			Boot();
			HomePlayerProfile.Progression.SetLevelIsCompleted(5);
			HomePlayerProfile.Progression.SetMiniLevelIsCompleted(1);
			HomePlayerProfile.Progression.ProgressionGate = true;

			Assert.True(Placed(2, true).AreRequirementsMet());
			Assert.False(Placed(3, true).AreRequirementsMet());
		}

		[Fact]
		public void StarRatingCountsTheThresholdsReached()
		{
			Level level = Placed(1);
			level.StarRatingRequirements.AddRange(new[] { 1000, 2500, 5000 });

			Assert.Equal(0, level.GetStarRatingForScore(999));
			Assert.Equal(1, level.GetStarRatingForScore(1000));
			Assert.Equal(2, level.GetStarRatingForScore(4999));
			Assert.Equal(3, level.GetStarRatingForScore(80000));
			Assert.Equal(0, ScriptableObject.CreateInstance<Level>().GetStarRatingForScore(80000));
		}

		// The mini map (main-minimap.txt, on what main-boot.txt leaves): its first level won, the tally's Next comes back to
		// the mini map, the level's bubble gone and the next open and offered, the last locked; the MiniMap button brings
		// back the normal map, and the next launch keeps the mini map's progress.
		[Fact]
		public void AMiniLevelWonComesBackToTheMiniMapWhichOffersTheNext()
		{
			Boot();
			Run.DoFile("main-boot.txt");
			Relaunch();
			Run.DoFile("main-minimap.txt", "tap 20 20");
			MapScreen map = MapScreen.Instance;
			Assert.Equal(new[] { true, false }, new[] { map.MiniMap.activeSelf, map.NormalMap.activeSelf });
			var bubbles = map.LevelMiniMapElements;
			Assert.False(bubbles[0].gameObject.activeSelf);
			Assert.Equal(new[] { true, false }, bubbles.GetRange(1, 2).ConvertAll(b => b.GetComponent<BoxCollider>().enabled));
			Assert.Same(bubbles[1].Level, GameFlowManager.Instance.SelectedLevel);
			Run.Do("tap 20 20", "frames 30", "send SpecialButtons/MiniMap SimulateClick", "frames 30");
			Assert.Equal(new[] { false, true }, new[] { map.MiniMap.activeSelf, map.NormalMap.activeSelf });

			Relaunch();
			Assert.True(HomePlayerProfile.Progression.GetMiniLevelIsCompleted(1, true));
			Assert.False(HomePlayerProfile.Progression.GetMiniLevelIsCompleted(2, true));
		}
	}
}

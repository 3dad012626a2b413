using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The shipped levels of the map (Resources/Levels): which are open, and their stars.
	public class RulesLevelTests : RulesTest
	{
		[Fact]
		public void TheFirstLevelIsOpenAndALevelBehindAPendingGateStaysLocked()
		{
			Boot();
			Assert.True(WorldMap.Instance.GetLevelByNumber(1).AreRequirementsMet());
			Assert.False(WorldMap.Instance.GetLevelByNumber(2).AreRequirementsMet());

			// Level 3 closes world 2, whose gate is pending.
			HomePlayerProfile.Progression.SetLevelIsCompleted(3);
			HomePlayerProfile.Progression.ProgressionGate = true;
			Assert.False(WorldMap.Instance.GetLevelByNumber(4).AreRequirementsMet());
			Assert.True(WorldMap.Instance.GetLevelByNumber(3).AreRequirementsMet());
		}

		[Fact]
		public void AMiniMapLevelFollowsTheMiniMapProgressNotTheMainOne()
		{
			Boot();
			HomePlayerProfile.Progression.SetLevelIsCompleted(5);
			HomePlayerProfile.Progression.SetMiniLevelIsCompleted(1);
			HomePlayerProfile.Progression.ProgressionGate = true;
			// The mini levels numbered as the map numbers them.
			WorldMap.Instance.MiniLevelSelector();

			Assert.True(WorldMap.Instance.GetMiniLevelByNumber(2).AreRequirementsMet());
			Assert.False(WorldMap.Instance.GetMiniLevelByNumber(3).AreRequirementsMet());
		}

		// Level 1's thresholds: 3,500, 4,500 and 5,500 points.
		[Fact]
		public void StarRatingCountsTheThresholdsReached()
		{
			Boot();
			Level level = WorldMap.Instance.GetLevelByNumber(1);

			Assert.Equal(0, level.GetStarRatingForScore(3499));
			Assert.Equal(1, level.GetStarRatingForScore(3500));
			Assert.Equal(2, level.GetStarRatingForScore(5499));
			Assert.Equal(3, level.GetStarRatingForScore(80000));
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

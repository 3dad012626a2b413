using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

namespace Game.Tests
{
	// What the obstacles of the shipped levels 2 and 3 do after a move or when hit, played from the start as a player does
	// (the map's level bubble, the level's tutorial ended by a tap), checked against the game's own objects.
	public class RulesObstacleTests
	{
		// Level 2 on the data level-win.txt leaves (the mystery box unlocked), up to its board after the tutorial, then the
		// drags of level-obstacles.txt (one colour: a straight drag over three or more pieces is a chain) with one more, and
		// the win. A baby goes free only by a match beside it; the ice spreads once a move onto a piece beside its source
		// or its ice; the virus source, hit, infects one piece, which after the next move infects none and pops into a
		// bubble; a match beside the bubble pops it; the box forced into the board gives one of its prizes.
		[Fact]
		public void Level2sIceVirusBubbleBabyAndMysteryBoxFollowTheirRules()
		{
			string data;
			using (GameRun first = GameRun.LaterLaunch())
			{
				first.DoFile("level-win.txt");
				first.Do("quit");
				data = first.Data;
			}
			using (GameRun run = new GameRun(data))
			{
				run.DoFile("level-obstacles.txt", "screen");
				LevelManager level = LevelManager.Instance;
				FreezingSource ice = Assert.Single(level.Objects.OfType<FreezingSource>());
				BoovirusSource virus = Assert.Single(level.Objects.OfType<BoovirusSource>());
				Assert.False(HomePlayerProfile.MysteryBox.MysteryBoxNeedsToBeForced);
				Assert.Single(level.Objects.OfType<MysteryBox>());

				// Row 1 beside the baby and the box (top left): the baby freed, the box grabbed. The ice's first block, beside
				// its source, has the source's freezing level as hit points.
				run.Do("drag 75 881 467 881", "frames 90");
				Assert.Equal(1, level.GetNumberOfObstacleMatches("BoovBaby"));
				Assert.True(level.MysteryBoxGrabbed);
				Assert.Empty(level.Objects.OfType<MysteryBox>());
				Frozen frozen = Assert.Single(ice.FrozenChilds);
				Assert.Equal(ice.FreezingLevel, frozen.CachedDamageable.HP);
				Assert.True(level.IsNeighbour(ice, frozen));

				// The match beside the block breaks it (the ice's one match); the second baby, far from these moves, stays.
				run.Do("drag 467 881 467 1077", "frames 90", "drag 271 587 271 391", "frames 90");
				Assert.Empty(ice.FrozenChilds);
				Assert.Equal(1, level.GetNumberOfObstacleMatches("Frozen"));
				run.Do("drag 565 881 565 1077", "frames 90", "drag 369 489 565 489", "frames 90");

				// The match beside the virus source: the source, which never dies, infects one piece, its power gone, that
				// will infect none.
				run.Do("drag 369 587 369 391", "frames 90");
				Assert.Equal(1, virus.CachedDamageable.HP);
				Boov infected = Assert.Single(level.Objects.OfType<Boov>(), b => b.GetComponent<Infected>() != null);
				Assert.Equal(0, infected.GetComponent<Infected>().GiveVirusToXSurroundingBoov);
				Assert.Equal(Boov.Powers.None, infected.Power);
				Vector3 sick = infected.CachedTransform.position;
				Assert.Equal(1, level.GetNumberOfObstacleMatches("BoovBaby"));

				// Beside the second baby: freed. After this move the infected piece is a bubble in its place, no piece infected.
				run.Do("drag 75 489 271 489", "frames 90");
				Assert.Equal(2, level.GetNumberOfObstacleMatches("BoovBaby"));
				Assert.DoesNotContain(level.Objects, o => o.GetComponent<Infected>() != null);
				Bubble bubble = Assert.Single(level.Objects.OfType<Bubble>());
				Assert.Equal(sick, bubble.CachedTransform.position);

				// Row 3 beside the bubble pops it (the one bubble match). The piece beside the ice source, still since the
				// move before, becomes ice in its very place.
				Boov beside = At(173, 391);
				Vector3 slot = beside.CachedTransform.localPosition;
				run.Do("drag 369 685 565 685", "frames 90");
				Assert.Equal(1, level.GetNumberOfObstacleMatches("Bubble"));
				Assert.Empty(level.Objects.OfType<Bubble>());
				frozen = Assert.Single(ice.FrozenChilds);
				Assert.Equal(slot, frozen.CachedTransform.localPosition);
				Assert.DoesNotContain(beside, level.Objects);

				// The cluster's last pieces win the level: the box's prize, drawn by weight among its contents (the draw
				// seeded), given at the tally; level 2 unlocks Rainbowfy with one charge.
				int lives = HomePlayerProfile.Player.Lives;
				Random.InitState(3);
				run.Do("drag 369 391 565 391", "frames 400");
				Assert.Equal(LevelManager.GameCompletionStates.Completed, level.CompletionState);
				RewardablesData.GivableItem gift = Assert.Single(Database.Instance.RewardablesData.Givables, g => g.IsMysteryGift);
				Assert.Contains(gift.Id, Database.Instance.MysteryBoxData.MysteryBoxPossibleContent.Select(c => c.LinkedGivableId));
				Assert.Equal(gift.ItemType == RewardablesData.GivableItem.Type.Coin ? gift.Amount : 0, RewardFeedBackManager.Instance.VirtualCurrencyPendingFeedback);
				Assert.Equal(lives + (gift.ItemType == RewardablesData.GivableItem.Type.Life ? gift.Amount : 0), HomePlayerProfile.Player.Lives);
				Assert.Equal(1 + (gift.ItemType == RewardablesData.GivableItem.Type.RainbowfyPowerUp ? gift.Amount : 0), HomePlayerProfile.Powerup.GetPowerUpCount(Rainbowfy.Id));
			}
		}

		// Level 3 (its bomb tutorial ended by a tap), played by chains of three: the bomb counts down at each move and at
		// zero fails the level. At each move the switch takes the colour it drew before, then draws the next among the
		// level's colours, never its own (blue at first, it takes purple, the first colour: a placed switch of fixed colour
		// has drawn none); the sizing obstacle swaps its two sizes (radii 30 and 49), the one shown growing or shrinking to
		// their mean (39.5), then the other from it.
		[Fact]
		public void Level3sBombCountsDownToFailTheLevelTheSwitchChangesColourAndTheSizingObstacleSwapsAtEachMove()
		{
			using (GameRun run = GameRun.OnTheMapAfter(() =>
			{
				HomePlayerProfile.Progression.SetLevelIsCompleted(1);
				HomePlayerProfile.Progression.SetLevelIsCompleted(2);
			}))
			{
				Random.InitState(3);
				run.Do("send Level3 SimulateClick", "frames 30", "send NextButton SimulateClick", "frames 100", "tap 320 300", "frames 300");
				LevelManager level = LevelManager.Instance;
				Bomb bomb = Assert.Single(level.Objects.OfType<Bomb>(), b => b.IsBomb());
				Switch tile = Assert.Single(level.Objects.OfType<Switch>());
				SizingStatesObstacles sizing = GameRun.Find<SizingStatesObstacles>();
				Assert.Equal(10, bomb.DetonationCounter);
				Assert.Equal(Boov.Colors.Blue, tile.Color);

				PlayChainOfThree();
				List<(int state, float radius)> growing = Sizes(run, sizing);
				Assert.Equal(9, bomb.DetonationCounter);
				Assert.Equal(Boov.Colors.Purple, tile.Color);
				Assert.Equal(new[] { (0, 30f), (1, 49f) }, new[] { growing.First(), growing.Last() });
				Assert.Equal(growing.OrderBy(s => s.radius), growing);
				Assert.All(growing, s => Assert.True(s.state == 0 ? s.radius < 39.51f : s.radius > 39.49f));

				PlayChainOfThree();
				List<(int state, float radius)> shrinking = Sizes(run, sizing);
				Assert.Equal(new[] { (1, 49f), (0, 30f) }, new[] { shrinking.First(), shrinking.Last() });
				Assert.Equal(shrinking.OrderByDescending(s => s.radius), shrinking);
				Assert.All(shrinking, s => Assert.True(s.state == 0 ? s.radius < 39.51f : s.radius > 39.49f));
				Boov.Colors colour = tile.Color;
				Assert.NotEqual(Boov.Colors.Purple, colour);
				Assert.Contains(colour, level.Level.GetColors());

				for (int i = 2; i < 10; i++)
				{
					PlayChainOfThree();
					run.Do("frames 60");
					Assert.NotEqual(colour, tile.Color);
					Assert.Contains(tile.Color, level.Level.GetColors());
					colour = tile.Color;
				}
				run.Do("frames 60");
				Assert.Equal(0, bomb.DetonationCounter);
				Assert.Equal("LevelFailContinue", GameRun.Shown().Name);
				Assert.Equal(LevelManager.GameCompletionStates.Failed, level.CompletionState);
				Assert.Equal(10, ((LimitedMoves)level.Level.Restriction).MovesLeft);
				Assert.Equal(4, HomePlayerProfile.Player.Lives);
			}
		}

		// The state the sizing obstacle shows and its radius (the state's collider at its scale) at each of the next 60
		// frames.
		static List<(int state, float radius)> Sizes(GameRun run, SizingStatesObstacles sizing)
		{
			List<(int, float)> sizes = new List<(int, float)>();
			for (int i = 0; i < 60; i++)
			{
				run.Do("frames 1");
				SizingStatesObstacles.State shown = Assert.Single(sizing.States, s => s.StateGameObject.activeSelf);
				sizes.Add((shown.Index, shown.Collider.radius * shown.StateGameObject.transform.localScale.x));
			}
			return sizes;
		}

		// The piece shown at this point of the screen.
		static Boov At(int x, int y)
		{
			LevelManager level = LevelManager.Instance;
			return Assert.Single(level.Objects.OfType<Boov>(), b => Vector2.Distance(level.GameCamera.WorldToScreenPoint(b.CachedTransform.position), new Vector2(x, y)) < 1f);
		}

		// A move on the board: a chain of three same-coloured plain pieces, each beside the one before (in a row or a
		// column), dragged through as a player does.
		static void PlayChainOfThree()
		{
			LevelManager level = LevelManager.Instance;
			Dictionary<(int, int), Boov> board = new Dictionary<(int, int), Boov>();
			foreach (Boov boov in level.Objects.OfType<Boov>().Where(b => b.GetType() == typeof(Boov) && b.IsSelectable))
			{
				Vector3 point = level.GameCamera.WorldToScreenPoint(boov.CachedTransform.position);
				board[(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y))] = boov;
			}
			(int, int)[] steps = { (98, 0), (-98, 0), (0, 98), (0, -98) };
			foreach (((int x, int y) a, Boov first) in board)
				foreach ((int dx, int dy) in steps)
					foreach ((int ex, int ey) in steps)
					{
						(int, int) b = (a.x + dx, a.y + dy), c = (a.x + dx + ex, a.y + dy + ey);
						Boov second, third;
						if (c != a && board.TryGetValue(b, out second) && board.TryGetValue(c, out third) && second.Color == first.Color && third.Color == first.Color)
						{
							Player.Commands.Run($"drag {a.x} {a.y} {b.Item1} {b.Item2} {c.Item1} {c.Item2}", System.IO.TextWriter.Null);
							return;
						}
					}
			Assert.Fail("no chain of three on the board");
		}
	}
}

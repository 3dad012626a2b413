using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Game.Tests
{
	// What the obstacles of the shipped levels 2 and 3 do after a move or when hit, played from the start as a player does
	// (the map's level bubble, the level's tutorial ended by a tap), checked against the game's own objects.
	public class RulesObstacleTests
	{
		// Level 2 on the data level-win.txt leaves, played as level-obstacles.txt plays it (Job12 checks what each move does)
		// up to its last move, then one more: the match beside the bubble pops it, and the piece beside the ice source,
		// still since the move before, becomes ice in its very place. The last move wins the level: the mystery box's
		// prize, drawn among its contents, given at the tally to the coins, the lives (four) or the Rainbowfy charges (one
		// from its unlock at level 2).
		[Fact]
		public void Level2sBubblePopsBesideAMatchTheIceTakesTheStillPiecesPlaceAndTheMysteryBoxGivesItsPrize()
		{
			using (GameRun run = new GameRun(GameRun.DataAfter("level-win.txt")))
			{
				run.DoFile("level-obstacles.txt", "drag 369 391");
				LevelManager level = LevelManager.Instance;
				FreezingSource ice = Assert.Single(level.Objects.OfType<FreezingSource>());
				Boov beside = At(173, 391);
				Vector3 slot = beside.CachedTransform.localPosition;
				run.Do("drag 369 685 565 685", "frames 90");
				Assert.Equal(1, level.GetNumberOfObstacleMatches("Bubble"));
				Assert.Empty(level.Objects.OfType<Bubble>());
				Assert.Equal(slot, Assert.Single(ice.FrozenChilds).CachedTransform.localPosition);
				Assert.DoesNotContain(beside, level.Objects);

				int coins = HomePlayerProfile.Player.VirtualCurrency, lives = HomePlayerProfile.Player.Lives;
				run.Do("drag 369 391 565 391", "frames 400");
				Assert.Equal(LevelManager.GameCompletionStates.Completed, level.CompletionState);
				RewardablesData.GivableItem gift = Assert.Single(Database.Instance.RewardablesData.Givables, g => g.IsMysteryGift);
				Assert.Contains(gift.Id, Database.Instance.MysteryBoxData.MysteryBoxPossibleContent.Select(c => c.LinkedGivableId));
				int Prize(RewardablesData.GivableItem.Type type) => gift.ItemType == type ? gift.Amount : 0;
				// The coin pieces of the last move and of the fanfare add fewer coins of their own than a coin prize.
				Assert.InRange(HomePlayerProfile.Player.VirtualCurrency - coins, Prize(RewardablesData.GivableItem.Type.Coin), Prize(RewardablesData.GivableItem.Type.Coin) + 49);
				Assert.Equal(lives + Prize(RewardablesData.GivableItem.Type.Life), HomePlayerProfile.Player.Lives);
				Assert.Equal(1 + Prize(RewardablesData.GivableItem.Type.RainbowfyPowerUp), HomePlayerProfile.Powerup.GetPowerUpCount(Rainbowfy.Id));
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
			using (GameRun run = InLevel3())
			{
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

		// Level 3's row above the board, played as level-switch.txt plays it: the bomb, the blue piece and the blue activator
		// clear the bomb, and the activator's hit moves its platform a column right, so that the delivery line on it reaches
		// the object to deliver, which is delivered. The switch, purple since, with the purple piece and the purple activator:
		// the switch cleared, and the line destroyer's platform moved onto the object that clears its line.
		[Fact]
		public void Level3sActivatorsPlatformsTakeTheDeliveryLineToItsObjectAndTheLineDestroyerToItsClearer()
		{
			using (GameRun run = InLevel3())
			{
				LevelManager level = LevelManager.Instance;
				run.Do("drag 75 1077 271 1077", "frames 90");
				Assert.Equal(1, level.GetNumberOfObstacleMatches("Bomb"));
				Assert.Equal(1, level.GetNumberOfObstacleMatches("ObjectDelivery"));
				Assert.Empty(level.Objects.OfType<ObjectDelivery>());
				run.Do("drag 369 1077 565 1077", "frames 90");
				Assert.Equal(1, level.GetNumberOfObstacleMatches("Switch"));
				Assert.Equal(1, level.GetNumberOfObstacleMatches("LineDestroyerObject"));
				Assert.Empty(Object.FindObjectsOfType<LineDestroyerObject>());
			}
		}

		// Level 3 for a save with levels 1 and 2 done (the draws seeded once on the map): its bomb tutorial ended by a tap,
		// its board.
		static GameRun InLevel3()
		{
			GameRun run = GameRun.OnTheMapAfter(() =>
			{
				HomePlayerProfile.Progression.SetLevelIsCompleted(1);
				HomePlayerProfile.Progression.SetLevelIsCompleted(2);
			});
			Random.InitState(3);
			run.Do("send Level3 SimulateClick", "frames 30", "send NextButton SimulateClick", "frames 100", "tap 320 300", "frames 300");
			return run;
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

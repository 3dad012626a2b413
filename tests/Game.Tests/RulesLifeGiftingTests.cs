using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Xunit;

namespace Game.Tests
{
	public class RulesLifeGiftingTests
	{
		static List<string> SentLives(string from)
		{
			return FBStandIn.Current.Requests.Where(r => ((Dictionary<string, object>)r["from"])["id"] as string == from && r["action_type"] as string == "send")
				.Select(r => ((Dictionary<string, object>)r["to"])["id"] as string).ToList();
		}

		// Ann (4 lives, her last level left cleanly, her last sessions two days ago, the give-lives popup shown twice in a
		// week that began eight days ago, a life sent to Bob an hour ago and to Cid two days ago) signs in with Facebook: her
		// friends' lives come in up to the cap, Dan's ask is answered, and the map offers to give lives to the friends who
		// had none from her today.
		[Fact]
		public void IncomingLivesStopAtTheCapAndTheGiveLivesPopupComesInItsWindowForFriendsNotGivenOneToday()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				// Ann's friends, who sent her lives (Bob, Cid) or asked for one (Dan).
				string friends = string.Join(", ", new[] { "bob", "cid", "dan" }.Select(f => "{\"id\": \"" + f + "\", \"name\": \"" + f + "\"}"));
				run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\", \"friends\": [" + friends + "], \"requests\": [" +
					"{\"from\": \"bob\", \"action_type\": \"send\", \"object\": \"life\"}, {\"from\": \"cid\", \"action_type\": \"send\", \"object\": \"life\"}," +
					"{\"from\": \"dan\", \"action_type\": \"askfor\", \"object\": \"life\"}]}}");
				run.Do("frames 30");
				DateTime now = DateTime.UtcNow;
				HomePlayerProfile.Player.RemoveLives(1);
				HomePlayerProfile.Game.ShouldLoseLifeAtLaunch = false;
				HomePlayerProfile.Stats.LastSessionStartedTicks = HomePlayerProfile.Stats.ThisSessionStartedTicks = now.AddDays(-2).Ticks;
				HomePlayerProfile.Stats.ThisWeekStartedTicks = now.AddDays(-8).Ticks;
				HomePlayerProfile.Progression.FirstTimeLoggingToFacebook = false;
				HomePlayerProfile.LifeGifting.IncrementGiveLivesPopupShownThisWeekCounter();
				HomePlayerProfile.LifeGifting.IncrementGiveLivesPopupShownThisWeekCounter();
				HomePlayerProfile.LifeGifting.SetLifeSent("bob", now.AddHours(-1));
				HomePlayerProfile.LifeGifting.SetLifeSent("cid", now.AddDays(-2));

				// Requests are fetched at most once in seven seconds (the first time at boot, before the sign-in).
				run.Do("frames 210", "send LoginButton SimulateClick", "frames 150");
				Assert.Equal(5, HomePlayerProfile.Player.Lives);
				MessageData message = Assert.Single(HomePlayerProfile.Messages.GetMessages());
				Assert.Equal((int)MessageData.MessageType.FacebookLifeReceived, message.Type);
				Assert.Equal("cid", message.FBFriendId);
				Assert.Equal(new[] { "dan" }, SentLives("ann"));
				Assert.DoesNotContain(FBStandIn.Current.Requests, r => ((Dictionary<string, object>)r["to"])["id"] as string == "ann");

				Assert.Equal("GiveLivesPopup", GameRun.Shown().Name);
				Assert.Equal(1, HomePlayerProfile.LifeGifting.GiveLivesPopupShownThisWeekCounter);
				Assert.Equal(new[] { "cid", "dan" }, UnityEngine.Object.FindObjectsOfType<FriendButton>().Select(b => b.FBId).OrderBy(id => id));
				run.Do("send GiveLivesPopup(Clone)/NextButton SimulateClick", "frames 30");
				Assert.Equal(new[] { "dan", "cid", "dan" }, SentLives("ann"));
				Assert.True(HomePlayerProfile.LifeGifting.IsAlreadySendToId("cid", 1));
			}
		}
	}
}

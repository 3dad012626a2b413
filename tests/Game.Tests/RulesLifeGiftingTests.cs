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

		// Ann (her last sessions two days ago, the give-lives popup shown twice in a week that began eight days ago, a life
		// sent to Bob an hour ago and to Cid two days ago) signs in with Facebook: the map offers to give lives to the
		// friends who had none from her today, and the popup's Next sends them one each.
		[Fact]
		public void TheGiveLivesPopupComesInItsWindowForTheFriendsNotGivenOneToday()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				string friends = string.Join(", ", new[] { "bob", "cid", "dan" }.Select(f => "{\"id\": \"" + f + "\", \"name\": \"" + f + "\"}"));
				run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\", \"friends\": [" + friends + "]}}");
				run.Do("frames 30");
				DateTime now = DateTime.UtcNow;
				HomePlayerProfile.Stats.LastSessionStartedTicks = HomePlayerProfile.Stats.ThisSessionStartedTicks = now.AddDays(-2).Ticks;
				HomePlayerProfile.Stats.ThisWeekStartedTicks = now.AddDays(-8).Ticks;
				HomePlayerProfile.Progression.FirstTimeLoggingToFacebook = false;
				HomePlayerProfile.LifeGifting.IncrementGiveLivesPopupShownThisWeekCounter();
				HomePlayerProfile.LifeGifting.IncrementGiveLivesPopupShownThisWeekCounter();
				HomePlayerProfile.LifeGifting.SetLifeSent("bob", now.AddHours(-1));
				HomePlayerProfile.LifeGifting.SetLifeSent("cid", now.AddDays(-2));

				run.Do("send LoginButton SimulateClick", "frames 150");
				Assert.Equal("GiveLivesPopup", GameRun.Shown().Name);
				Assert.Equal(1, HomePlayerProfile.LifeGifting.GiveLivesPopupShownThisWeekCounter);
				Assert.Equal(new[] { "cid", "dan" }, UnityEngine.Object.FindObjectsOfType<FriendButton>().Select(b => b.FBId).OrderBy(id => id));
				run.Do("send GiveLivesPopup(Clone)/NextButton SimulateClick", "frames 30");
				Assert.Equal(new[] { "cid", "dan" }, SentLives("ann").OrderBy(id => id));
				Assert.True(HomePlayerProfile.LifeGifting.IsAlreadySendToId("cid", 1));
			}
		}
	}
}

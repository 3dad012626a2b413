using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 30-32: Facebook sign-in, friends and leaderboards, run from the start as a player does. The Facebook
	// stand-in signs in only the user that the run's accounts file names.
	public class JobsSocialTests
	{
		// A later launch (GameRun.LaterLaunch), up to the title screen;
		// Ann (fb id "ann") is the Facebook user of the device, Bob and Cid her friends.
		internal static GameRun LaterLaunch()
		{
			GameRun run = GameRun.LaterLaunch();
			run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\", \"friends\": [{\"id\": \"bob\", \"name\": \"Bob Example\"}, " +
				"{\"id\": \"cid\", \"name\": \"Cid Example\"}]}}");
			run.Do("frames 30");
			return run;
		}

		[Fact]
		public void Job30_SignInFromTheSettingsMovesTheGuestToFacebookAndSignOutBringsTheGuestBack()
		{
			using (GameRun run = LaterLaunch())
			{
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90", "send NavigationMenu/MenuButton SimulateClick", "frames 20",
					"send NavigationMenu/OptionsButton SimulateClick", "frames 30", "send LogInButton SimulateClick", "frames 60");
				Assert.True(ServerCommandManager.Instance.IsLoggedInFacebook());
				Assert.Equal("fb_ann", HomePlayerProfile.Instance.CurrentProfile.Id);
				Assert.Equal(25 + 50, HomePlayerProfile.Player.VirtualCurrency);
				Assert.Contains("LogOutButton", run.Do("screen"));

				run.Do("send LogOutButton SimulateClick", "frames 90");
				Assert.Equal("MainMenu", GameRun.Shown().Name);
				Assert.False(ServerCommandManager.Instance.IsLoggedInFacebook());
				Assert.False(FB.IsLoggedIn);
				Assert.Equal(HomePlayerProfile.kLocalUserId, HomePlayerProfile.Instance.CurrentProfile.Id);
			}
		}

		// The requests waiting for the user at sign-in (accounts-facebook.txt): a life from Bob waits in the inbox (the
		// lives are full) with his name and picture, and Cid's ask for a life is answered with one, then cleared. At the
		// next launch (accounts-push.txt) nothing comes again: Bob's life is still filed once.
		[Fact]
		public void Job31_TheRequestsWaitingAtSignInFileAFriendsLifeAndAnswerAnAskForALife()
		{
			string data;
			using (GameRun run = new GameRun())
			{
				run.Copy("accounts.json");
				run.DoFile("accounts-facebook.txt");
				MessageData life = Assert.Single(HomePlayerProfile.Messages.GetMessages());
				Assert.Equal(new[] { "Bob Example", "https://example.com/bob.jpg" }, new[] { life.ShortText, life.ImageUrl });
				Dictionary<string, object> answer = Assert.Single(FBStandIn.Current.Requests);
				Assert.Equal(new object[] { "cid", "send", "life" }, new[] { ((Dictionary<string, object>)answer["to"])["id"], answer["action_type"],
					((Dictionary<string, object>)answer["object"])["id"] });
				run.Do("quit");
				data = run.Data;
			}
			using (GameRun run = new GameRun(data))
			{
				run.DoFile("accounts-push.txt", "send MessageCenterPopup");
				Assert.Equal("Bob Example", Assert.Single(HomePlayerProfile.Messages.GetMessages()).ShortText);
			}
		}

		// Ann signs in and picks level 1: the level picker's strip ranks her with her friends' scores from the backend (Bob
		// and Cid 5,000, Ann and Dan 3,000, eight others 100 to 800): ties share a rank, she comes first among equals,
		// and only the top ten show.
		[Fact]
		public void Job32_TheLevelPickersStripRanksTheFriendsScoresInATopTenAndGivesThemLivesInvitesAndFindsThePlayer()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				string[] crowd = Enumerable.Range(1, 8).Select(i => "f" + i).ToArray();
				run.Backend("players.json", "{\"bob\": {\"Name\": \"bob\"}, \"cid\": {\"Name\": \"cid\"}, \"dan\": {\"Name\": \"dan\"}" +
					string.Concat(crowd.Select(f => ", \"" + f + "\": {\"Name\": \"" + f + "\"}")) + "}");
				run.Backend("scores.json", "{\"level1\": {\"bob\": 5000, \"cid\": 5000, \"dan\": 3000, \"ann\": 3000" +
					string.Concat(crowd.Select((f, i) => ", \"" + f + "\": " + (i + 1) * 100)) + "}}");
				run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\", \"friends\": [" +
					string.Join(", ", new[] { "bob", "cid", "dan" }.Concat(crowd).Select(f => "{\"id\": \"" + f + "\", \"name\": \"" + f + "\"}")) + "]}}");
				run.Do("frames 30", "send LoginButton SimulateClick", "frames 90", "send Level1 SimulateClick", "frames 60");
				UILeaderboardEntry[] strip = Object.FindObjectsOfType<UILeaderboardEntry>().OrderBy(e => int.Parse(e.LabelPosition.text)).ToArray();
				Assert.Equal(new[] { "BOB", "CID", "ANN", "DAN", "F8", "F7", "F6", "F5", "F4", "F3" }, strip.Select(e => e.LabelName.text));
				Assert.Equal(new[] { "5,000", "3,000", "300" }, new[] { 1, 3, 9 }.Select(i => strip[i].LabelScore.text));
				Assert.Equal("3", GameRun.Find<Highscore>().SelfPosition.text);
				// The strip's buttons (as accounts-highscores.txt taps them on the tally's): a life to Bob from his circle, then
				// to the other friends shown from give-to-all, each circle then off; the invite; the pin scrolls to Ann.
				run.Do("send LeaderboardEntry(Clone)[1]/GiveLifeCircle SimulateClick", "frames 30");
				Assert.Equal("bob", ((Dictionary<string, object>)Assert.Single(FBStandIn.Current.Requests)["to"])["id"]);
				run.Do("send GiveToAllButton SimulateClick", "frames 30", "send AddFriendButton SimulateClick", "send PositionCircle SimulateClick", "frames 60");
				Assert.Equal(new[] { "bob", "cid", "dan", "f8", "f7", "f6", "f5", "f4", "f3" }, FBStandIn.Current.Requests.Select(r => ((Dictionary<string, object>)r["to"])["id"]));
				Assert.All(FBStandIn.Current.Requests, r => Assert.Equal("send", r["action_type"]));
				Assert.DoesNotContain(Object.FindObjectsOfType<UILeaderboardEntry>(), e => e.GiveLifeCircle.activeSelf && e.GiveLifeCollider.enabled);
				Assert.Equal(new[] { "Come and play with me!" }, FBStandIn.Current.Dialogs);
				Assert.Equal(0.281f, GameRun.Find<Highscore>().ScrollableArea.Value, 3);
			}
		}

		// A guest with no name among the scores (Bob 5,000, the guest 4,000, Ann 3,000): the strip is built whole, the guest
		// shown as Guest, and Bob's circle still offers a life.
		[Fact]
		public void Job32_AGuestWithNoNameOnTheStripShowsAsGuest()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.Backend("players.json", "{\"bob\": {\"Name\": \"bob\"}, \"gus\": {}}");
				run.Backend("scores.json", "{\"level1\": {\"bob\": 5000, \"gus\": 4000, \"ann\": 3000}}");
				run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\", \"friends\": [{\"id\": \"bob\", \"name\": \"bob\"}, {\"id\": \"gus\", \"name\": \"gus\"}]}}");
				run.Do("frames 30", "send LoginButton SimulateClick", "frames 90", "send Level1 SimulateClick", "frames 60");
				UILeaderboardEntry[] strip = Object.FindObjectsOfType<UILeaderboardEntry>().OrderBy(e => int.Parse(e.LabelPosition.text)).ToArray();
				Assert.Equal(new[] { "BOB", "Guest", "ANN" }, strip.Select(e => e.LabelName.text));
				Assert.Equal("3", GameRun.Find<Highscore>().SelfPosition.text);
				Assert.True(strip[0].GiveLifeCollider.enabled);
			}
		}
	}
}

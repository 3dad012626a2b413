using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The friends' requests beside Job31's path: asking friends for a life, a gate's key asked and a life read on coming
	// back to the app, an app link's request; and a Facebook sign-in cancelled.
	public class RulesFriendsTests
	{
		[Fact]
		public void AskingFriendsForALifeListsTheFriendsNotAskedAndSendsTheRequestToThosePicked()
		{
			using (GameRun run = JobsSocialTests.LaterLaunch())
			{
				run.Do("send PlayAsGuestButton SimulateClick", "frames 90", "send LivesBox/AddButton SimulateClick", "frames 30",
					"send AskFriendsButton SimulateClick", "frames 120");
				Assert.Equal("AskFriendsForLivesPopup", GameRun.Shown().Name);
				Assert.Equal(new[] { "bob", "cid" }, Object.FindObjectsOfType<FriendButton>().Select(b => b.FBId));
				GameObject next = GameRun.Find<AskFriendsForLivesPopup>().NextButton;
				run.Do("send CheckAllButton SimulateClick", "frames 2");
				Assert.False(next.activeSelf);
				Assert.All(Object.FindObjectsOfType<FriendButton>(), b => Assert.False(b.Selected));
				run.Do("send CheckAllButton SimulateClick", "send FriendButton(Clone)[1] SimulateClick", "frames 2");
				Assert.True(next.activeSelf);

				run.Do("send AskFriendsForLivesPopup(Clone)/NextButton SimulateClick", "frames 30");
				Dictionary<string, object> request = Assert.Single(FBStandIn.Current.Requests);
				Assert.Equal("cid", ((Dictionary<string, object>)request["to"])["id"]);
				Assert.Equal("askfor", request["action_type"]);
				Assert.Equal("BuyLivesMenu", GameRun.Shown().Name);

				// Cid asked already: opened again, the popup lists Bob alone.
				run.Do("send AskFriendsButton SimulateClick", "frames 120");
				Assert.Equal("AskFriendsForLivesPopup", GameRun.Shown().Name);
				Assert.Equal("bob", Assert.Single(Object.FindObjectsOfType<FriendButton>()).FBId);
			}
		}

		[Fact]
		public void AtAGateALifeFromAFriendComesInAsALifeAndTheGateAsksFriendsForItsKey()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				// Ann's friends: Bob, who sent her a life, and Carl, who has a picture (on the backend).
				run.Backend("players.json", "{\"bob\": {\"Name\": \"Bob Example\"}, \"carl\": {\"Name\": \"Carl Example\", \"AvatarImageUrl\": \"carl.png\"}}");
				run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\", \"friends\": [{\"id\": \"bob\", \"name\": \"Bob Example\"}," +
					"{\"id\": \"carl\", \"name\": \"Carl Example\"}], \"requests\": [{\"from\": \"bob\", \"action_type\": \"send\", \"object\": \"life\"}]}}");
				// A save that has reached the first gate (level 4), one life short.
				JobsEconomyTests.Saved("Progression", "lr", 4);
				run.Do("frames 30", "send LoginButton SimulateClick", "frames 240");
				Assert.NotNull(AvatarImageManager.Instance.GetPlayerEntry("carl"));
				// She leaves the app and comes back: Bob's life is read.
				run.Do("pause", "resume", "frames 30");
				Assert.Equal(5, HomePlayerProfile.Player.Lives);
				Assert.Empty(HomePlayerProfile.Messages.GetMessages());
				Assert.Empty(FBStandIn.Current.Requests);

				run.Do("send Gate1 SimulateClick", "frames 30", "send AskFriendButton SimulateClick", "frames 60", "send AskFriendsForSlushPopup(Clone)/NextButton SimulateClick", "frames 30");
				Assert.Equal(new[] { "bob", "carl" }, FBStandIn.Current.Requests.Select(r => ((Dictionary<string, object>)r["to"])["id"]));
				Assert.All(FBStandIn.Current.Requests, r => Assert.Equal("gate_key", ((Dictionary<string, object>)r["object"])["id"]));
			}
		}

		// Cid's ask for a life is answered on coming back to the app; Bob asks later: coming back again answers Bob alone.
		[Fact]
		public void AnAskForALifeAnsweredIsNotAnsweredAgainWithALaterAsk()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				run.Accounts("{\"facebook\": {\"id\": \"ann\", \"name\": \"Ann Example\", \"friends\": [{\"id\": \"bob\", \"name\": \"Bob Example\"}, " +
					"{\"id\": \"cid\", \"name\": \"Cid Example\"}], \"requests\": [{\"from\": \"cid\", \"action_type\": \"askfor\", \"object\": \"life\"}]}}");
				run.Do("frames 30", "send LoginButton SimulateClick", "frames 240", "pause", "resume", "frames 30");
				FBStandIn.Current.Requests.Add(new Dictionary<string, object> { { "id", "2000_ann" }, { "from", new Dictionary<string, object> { { "id", "bob" } } },
					{ "to", new Dictionary<string, object> { { "id", "ann" } } }, { "action_type", "askfor" }, { "object", new Dictionary<string, object> { { "id", "life" } } } });
				run.Do("pause", "resume", "frames 30");
				Assert.Equal(new[] { "cid", "bob" }, FBStandIn.Current.Requests.Select(r => ((Dictionary<string, object>)r["to"])["id"]));
				Assert.All(FBStandIn.Current.Requests, r => Assert.Equal("send", r["action_type"]));
			}
		}

		// An app link's request (accounts-deeplink.txt): signed in within the title's 7-second wait, Ann's sign-in reads
		// no waiting requests; the link, queued before she signed in, delivers Bob's life once the session starts.
		[Fact]
		public void AnAppLinksRequestIsFetchedAndAppliedOnceTheSessionStarts()
		{
			using (GameRun run = new GameRun())
			{
				run.Copy("accounts-deeplink.json", FBStandIn.AccountsFile);
				run.DoFile("accounts-deeplink.txt");
				Assert.Equal("Bob Example", Assert.Single(HomePlayerProfile.Messages.GetMessages()).ShortText);
			}
		}

		// The map's Facebook incentives (main-incentives.txt, with the sample accounts and swrve-incentives.json, which has
		// the invite offered after level 1): a guest who never signed in, out of lives for the first time, is offered to
		// connect, whose OK signs Ann in; signed in, she is offered to invite friends, whose OK opens Facebook's invite.
		[Fact]
		public void AGuestOutOfLivesIsOfferedToConnectAndOnceSignedInToInviteFriends()
		{
			using (GameRun run = new GameRun())
			{
				run.Copy("accounts.json");
				run.Copy("swrve-incentives.json", SwrveSDK.DataFile);
				run.DoFile("main-boot.txt");
				run.Do("quit");
				using (GameRun again = new GameRun(run.Data))
				{
					again.DoFile("main-incentives.txt", "send IncentiveFacebookConnectPopup");
					Assert.Equal("IncentiveFacebookConnectPopup", GameRun.Shown().Name);
					again.Do("send IncentiveFacebookConnectPopup(Clone)/OkButton SimulateClick", "frames 150");
					Assert.Equal("fb_ann", HomePlayerProfile.Instance.CurrentProfile.Id);
					Assert.Equal("IncentiveFacebookInviteFriendsPopup", GameRun.Shown().Name);
					again.Do("send IncentiveFacebookInviteFriendsPopup(Clone)/OkButton SimulateClick", "frames 30");
					Assert.Equal(new[] { "Come and play with me!" }, FBStandIn.Current.Dialogs);
				}
			}
		}

		// A Facebook sign-in cancelled: with no Facebook user in the run's accounts, the sign-in dialog answers cancelled.
		// From the title screen the server-down popup shows and the guest's profile loads again, the title offering both
		// buttons; from the map's settings the switch popup closes on the settings, which still offer the sign-in.
		[Fact]
		public void ACancelledFacebookSignInKeepsTheGuestsProfileAndOffersTheSignInAgain()
		{
			using (GameRun run = new GameRun())
			{
				run.PastAgeGate();
				Assert.Contains("view Main/ViewManager/ServerDownPopup(Clone)", run.Do("send LoginButton SimulateClick", "frames 150", "screen"));
				Assert.Contains("buttons: LoginButton, PlayAsGuestButton", run.Do("send ServerDownPopup(Clone)/OkButton SimulateClick", "frames 60", "screen"));
				Assert.False(AppPersistentData.General.LoggedFacebook);
				Assert.Equal("LocalUser", HomePlayerProfile.Instance.CurrentProfile.Id);

				string settings = run.Do("send PlayAsGuestButton SimulateClick", "frames 90", "send NavigationMenu/MenuButton SimulateClick", "frames 20",
					"send NavigationMenu/OptionsButton SimulateClick", "frames 30", "send LogInButton SimulateClick", "frames 150", "screen");
				Assert.DoesNotContain("PlayerProfileSwitchPopup", settings);
				Assert.Contains("RestoreButton, LogInButton", settings);
				Assert.False(AppPersistentData.General.LoggedFacebook);
				Assert.Equal("LocalUser", HomePlayerProfile.Instance.CurrentProfile.Id);
			}
		}
	}
}

using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesLeaderboardTests
	{
		// Ann signs in with Facebook and picks level 1: the level picker's strip ranks her with her friends from the backend
		// (Bob and Cid 5,000, Ann and Dan 3,000, eight others 100 to 800).
		[Fact]
		public void TheStripRanksThePlayerFirstAmongEqualsTiesSharingARankAndKeepsTheTopTen()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				string[] crowd = Enumerable.Range(1, 8).Select(i => "f" + i).ToArray();
				run.Backend("players.json", "{\"bob\": {\"Name\": \"Bob Example\"}, \"cid\": {\"Name\": \"Cid Example\"}, \"dan\": {\"Name\": \"Dan Example\"}" +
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
			}
		}
	}
}

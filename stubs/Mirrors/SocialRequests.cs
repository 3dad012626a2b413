// Stands in for the studio's backend client (Mirrors): requests about the signed-in player's friends, saved states
// and scores, answered from the local store (MirrorsServer).
using System.Collections.Generic;
using System.Linq;

public class GetFriendsRequest : MirrorsRequest<GetFriendsRequest>
{
	private string _stateKey;

	public MirrorsPlayer.FriendsList RequestFriendsList;

	public void SetupRequest(string stateKey)
	{
		_stateKey = stateKey;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		RequestFriendsList = new MirrorsPlayer.FriendsList();
		foreach (object id in MirrorsServer.List(MirrorsServer.Entry(MirrorsServer.Load("players"), player.Id), "Friends"))
		{
			MirrorsPlayer.Friend friend = MirrorsServer.GetPlayer<MirrorsPlayer.Friend>((string)id);
			if (friend != null)
			{
				friend.State = MirrorsServer.ToState(_stateKey, MirrorsServer.States(friend.Id).GetValueOrDefault(_stateKey));
				RequestFriendsList.Result.Add(friend);
			}
		}
		return RequestResult.Succeeded;
	}
}

public class AddNewFriendRequest
{
}

public class FetchStatesRequest : MirrorsRequest<FetchStatesRequest>
{
	public Dictionary<string, MirrorsPlayer.State> ResponseStates;

	public void SetupRequest()
	{
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		ResponseStates = MirrorsServer.States(player.Id).ToDictionary(pair => pair.Key, pair => MirrorsServer.ToState(pair.Key, pair.Value));
		return RequestResult.Succeeded;
	}
}

public class SaveStatesRequest : MirrorsRequest<SaveStatesRequest>
{
	private List<MirrorsPlayer.State> _states;

	public void SetupRequest(List<MirrorsPlayer.State> states)
	{
		_states = states;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		Dictionary<string, object> stored = MirrorsServer.States(player.Id);
		foreach (MirrorsPlayer.State state in _states)
		{
			MirrorsPlayer.State current = MirrorsServer.ToState(state.Key, stored.GetValueOrDefault(state.Key));
			if (current != null && current.Version > state.Version)
			{
				return Fail(RequestErrorCode.Conflict);
			}
		}
		foreach (MirrorsPlayer.State state in _states)
		{
			stored[state.Key] = new Dictionary<string, object> { { "Data", MirrorsServer.Copy(state.Data) }, { "SchemaVersion", state.SchemaVersion }, { "Version", (long)state.Version } };
		}
		MirrorsServer.Save("players");
		return RequestResult.Succeeded;
	}
}

public class PostScoreRequest : MirrorsRequest<PostScoreRequest>
{
	private string[] _leaderboards;

	private int[] _scores;

	public void SetupRequest(string leaderboard, int score)
	{
		_leaderboards = new[] { leaderboard };
		_scores = new[] { score };
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		return Post(player, _leaderboards, _scores);
	}

	internal static RequestResult Post(MirrorsPlayer.Player player, string[] leaderboards, int[] scores)
	{
		Dictionary<string, object> boards = MirrorsServer.Load("scores");
		for (int i = 0; i < leaderboards.Length; i++)
		{
			Dictionary<string, object> board = MirrorsServer.Entry(boards, leaderboards[i]);
			board[player.Id] = System.Math.Max(scores[i], (long)board.GetValueOrDefault(player.Id, 0L));
		}
		MirrorsServer.Save("scores");
		return RequestResult.Succeeded;
	}
}

public class PostMassScoreRequest : MirrorsRequest<PostMassScoreRequest>
{
	private string[] _leaderboards;

	private int[] _scores;

	public void SetupRequest(string[] leaderboards, int[] scores)
	{
		_leaderboards = leaderboards;
		_scores = scores;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		return PostScoreRequest.Post(player, _leaderboards, _scores);
	}
}

public class FetchLeaderboardRequest : MirrorsRequest<FetchLeaderboardRequest>
{
	private string _leaderboard;

	public string LeaderboardName;

	public MirrorsPlayer.Leaderboard ResponseLeaderboard;

	public void SetupRequest(string leaderboard, LeaderboardCollection collection)
	{
		_leaderboard = LeaderboardName = leaderboard;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		Dictionary<string, object> board = MirrorsServer.Entry(MirrorsServer.Load("scores"), _leaderboard);
		List<object> members = new List<object>(MirrorsServer.List(MirrorsServer.Entry(MirrorsServer.Load("players"), player.Id), "Friends")) { player.Id };
		ResponseLeaderboard = new MirrorsPlayer.Leaderboard();
		foreach (string id in members.Where(id => board.ContainsKey((string)id)).OrderByDescending(id => (long)board[(string)id]))
		{
			MirrorsPlayer.LeaderboardEntry entry = new MirrorsPlayer.LeaderboardEntry { Player = MirrorsServer.GetPlayer(id), Value = (int)(long)board[id], Rank = ResponseLeaderboard.Items.Count + 1 };
			ResponseLeaderboard.Items.Add(entry);
			if (id == player.Id)
			{
				ResponseLeaderboard.PlayerScore = entry;
			}
		}
		return RequestResult.Succeeded;
	}
}

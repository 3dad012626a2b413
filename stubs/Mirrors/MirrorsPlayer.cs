// Stands in for the studio's backend client (Mirrors): the data it sends and receives about players, their saved
// states, friends, leaderboards, the version check and push notifications.
using System.Collections.Generic;

public class MirrorsPlayer
{
	public class Player
	{
		public string Id;

		public string Name;

		public string AvatarImageUrl;

		public bool IsDefaultPlayer;

		public bool IsOnlinePlayer;
	}

	public class Friend : Player
	{
		internal State State;

		public State GetState()
		{
			return State;
		}
	}

	public class FriendsList
	{
		public List<Friend> Result = new List<Friend>();
	}

	public class State
	{
		public string Key;

		public Dictionary<string, object> Data;

		public string SchemaVersion;

		public int Version;
	}

	public class LeaderboardEntry
	{
		public Player Player;

		public int Value;

		public int Rank;
	}

	public class Leaderboard
	{
		public List<LeaderboardEntry> Items = new List<LeaderboardEntry>();

		public LeaderboardEntry PlayerScore;
	}

	public class RevisionCheck
	{
		public enum Status
		{
			OK,
			DEPRECATED,
			INVALID
		}

		public Status RevisionStatus;
	}

	public class Subscriber
	{
		public string Id;

		public string Lang;

		public string Proto;

		public string Token;
	}

	public class PushdPayload
	{
		public int NotificationId;

		public bool SummaryMode;

		public string Msg;

		public string Title;

		public string Sound;

		public string[] Args;

		public PushdPayload()
		{
		}

		public PushdPayload(string msg, string title, string sound, params string[] args)
		{
			Msg = msg;
			Title = title;
			Sound = sound;
			Args = args;
		}
	}

	public class PushDirectNotification
	{
		public PushdPayload Payload;

		public List<string> FriendsList;
	}
}

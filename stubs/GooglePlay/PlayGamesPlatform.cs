// Stand-in for the Google Play Games platform (GooglePlayGames.PlayGamesPlatform), Social's active platform once the
// Google Play stand-in has signed its player in: that player, and the achievements (percent completed) and the
// leaderboard scores (the best of each board) reported to it, which its loads give back and its achievements screen
// shows (as a line of the log). Achievement descriptions live in the Play console, which it lacks: none load. No
// network.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
		public readonly Dictionary<string, IScore> Scores = new Dictionary<string, IScore>();
		public readonly string PictureUrl;

		private readonly Dictionary<string, DateTime> _reportedAt = new Dictionary<string, DateTime>();
		private readonly Player _player;

		public PlayGamesPlatform(string id, string name, string pictureUrl)
		{
			_player = new Player { id = id, userName = name ?? id };
			PictureUrl = pictureUrl ?? string.Empty;
		}

		public ILocalUser localUser { get { return _player; } }

		public void ReportProgress(string id, double percent)
		{
			double reported;
			Achievements[id] = Math.Min(100.0, Math.Max(percent, Achievements.TryGetValue(id, out reported) ? reported : 0.0));
			_reportedAt[id] = DateTime.Now;
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			IScore best;
			if (!Scores.TryGetValue(board, out best) || score > best.value)
			{
				Scores[board] = new Score { userID = _player.id, value = score, date = DateTime.Now };
			}
			if (callback != null)
			{
				callback(true);
			}
		}

		public ILeaderboard CreateLeaderboard()
		{
			return new Board { Platform = this };
		}

		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
			if (callback != null)
			{
				callback(userIDs.Contains(_player.id) ? new IUserProfile[] { _player } : new IUserProfile[0]);
			}
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(Achievements.Select(a => (IAchievement)new Achievement { id = a.Key, percentCompleted = a.Value, lastReportedDate = _reportedAt[a.Key] }).ToArray());
			}
		}

		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievementDescription[0]);
			}
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Google Play achievements of " + _player.userName + ": " + (Achievements.Count == 0 ? "none" :
				string.Join(", ", Achievements.Select(a => a.Key + " " + a.Value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "%"))));
		}

		private class Player : ILocalUser
		{
			public string id { get; set; }
			public string userName { get; set; }
			public bool isFriend { get { return false; } }
			public bool authenticated { get { return true; } }

			public void Authenticate(Action<bool> callback)
			{
				if (callback != null)
				{
					callback(true);
				}
			}
		}

		private class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
			public bool hidden { get { return false; } }
			public DateTime lastReportedDate { get; set; }
		}

		private class Score : IScore
		{
			public DateTime date { get; set; }
			public string formattedValue { get { return value.ToString(); } }
			public string userID { get; set; }
			public int rank { get { return 1; } }
			public long value { get; set; }
		}

		// A board's query: its scores are the player's best on it, the only one this platform knows.
		private class Board : ILeaderboard
		{
			public PlayGamesPlatform Platform;
			public string id { get; set; }
			public UserScope userScope { get; set; }
			public IScore[] scores { get; private set; } = new IScore[0];

			public void LoadScores(Action<bool> callback)
			{
				IScore best;
				scores = Platform.Scores.TryGetValue(id, out best) ? new[] { best } : new IScore[0];
				if (callback != null)
				{
					callback(true);
				}
			}
		}
	}
}

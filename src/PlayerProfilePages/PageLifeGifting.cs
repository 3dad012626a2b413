/*
 * Keeps two maps from friend id to the time a life was sent or asked for, plus a popup counter,
 * loaded and saved under short keys through GrabData and PutData. Each change to these calls
 * Unsync. Queries skip expired entries without removing them; only ClearSent and ClearAskedFor
 * remove them from the maps.
 */
using System;
using System.Collections.Generic;

namespace PlayerProfilePages
{
	/// <summary>
	/// Lives sent to and asked from friends, keyed by friend id with the time of the request, and
	/// how often the give-lives popup was shown this week. Entries older than the wait time (in
	/// days) no longer count and are purged by ClearSent / ClearAskedFor.
	/// </summary>
	public class PageLifeGifting : HomePlayerProfilePage
	{
		private Dictionary<string, LifeGiftingData> _livesSent = new Dictionary<string, LifeGiftingData>();
		private Dictionary<string, LifeGiftingData> _livesAsked = new Dictionary<string, LifeGiftingData>();
		private int _giveLivesPopupShownThisWeekCounter;

		public int GiveLivesPopupShownThisWeekCounter { get { return _giveLivesPopupShownThisWeekCounter; } }

		protected override void GrabData()
		{
			_livesSent = Data.GrabPlayerProfileDataDictionary<LifeGiftingData>("ls");
			_livesAsked = Data.GrabPlayerProfileDataDictionary<LifeGiftingData>("la");
			_giveLivesPopupShownThisWeekCounter = Data.GrabInt("gp", 0);
		}

		protected override void PutData()
		{
			Data.PutPlayerProfileDataDictionary("ls", _livesSent);
			Data.PutPlayerProfileDataDictionary("la", _livesAsked);
			Data.Put("gp", _giveLivesPopupShownThisWeekCounter);
		}

		public void SetLifeSent(string id, DateTime time)
		{
			SetTime(_livesSent, id, time);
		}

		public void SetLifeAsked(string id, DateTime time)
		{
			SetTime(_livesAsked, id, time);
		}

		public bool IsAlreadySendToId(string id, int days)
		{
			LifeGiftingData data;
			// An id is reported as sent only while its entry is younger than days; an expired
			// entry stays in the map until ClearSent runs.
			return _livesSent.TryGetValue(id, out data) && !IsExpired(data, days);
		}

		public List<string> GetAlreadyAskedForIds(double days)
		{
			List<string> ids = new List<string>();
			foreach (var kvp in _livesAsked)
			{
				if (!IsExpired(kvp.Value, days))
				{
					ids.Add(kvp.Key);
				}
			}

			return ids;
		}

		public void ClearSent(double days)
		{
			ClearExpired(_livesSent, days);
		}

		public void ClearAskedFor(double days)
		{
			ClearExpired(_livesAsked, days);
		}

		public void IncrementGiveLivesPopupShownThisWeekCounter()
		{
			_giveLivesPopupShownThisWeekCounter++;
			Unsync();
		}

		public void ResetGiveLivesPopupShownThisWeekCounter()
		{
			if (_giveLivesPopupShownThisWeekCounter != 0)
			{
				_giveLivesPopupShownThisWeekCounter = 0;
				Unsync();
			}
		}

		/// <summary>
		/// Null or empty ids are ignored. A repeated id overwrites its earlier entry, so its
		/// waiting time starts again from the new time.
		/// </summary>
		private void SetTime(Dictionary<string, LifeGiftingData> map, string id, DateTime time)
		{
			if (string.IsNullOrEmpty(id))
			{
				return;
			}

			LifeGiftingData data = new LifeGiftingData();
			data.TimeStamp = time;
			map[id] = data;
			Unsync();
		}

		private bool IsExpired(LifeGiftingData data, double days)
		{
			// Age is measured against DateTime.UtcNow, and the test is >=: with days = 3, an entry
			// stamped exactly 3 days ago already counts as expired.
			return (DateTime.UtcNow - data.TimeStamp).TotalDays >= days;
		}

		private void ClearExpired(Dictionary<string, LifeGiftingData> map, double days)
		{
			// Expired keys are collected first and removed afterwards, because removing from a
			// Dictionary while enumerating it throws InvalidOperationException.
			List<string> expiredIds = new List<string>();
			foreach (var kvp in map)
			{
				if (IsExpired(kvp.Value, days))
				{
					expiredIds.Add(kvp.Key);
				}
			}

			for (int i = 0; i < expiredIds.Count; i++)
			{
				map.Remove(expiredIds[i]);
			}

			if (expiredIds.Count > 0)
			{
				Unsync();
			}
		}
	}
}

/*
 * Tracks power-up unlock flags, per-power-up counts and FTUE counts, each indexed by the
 * power-up's position in kPowerUpIds. Unknown ids resolve to index -1 and are ignored or read as
 * 0. Loaded count lists may be shorter than the id list, so reads bound-check and writes first pad
 * with zeros. Every change calls Unsync.
 */
using System;
using System.Collections.Generic;

namespace PlayerProfilePages
{
	public class PagePowerup : HomePlayerProfilePage
	{
		/// <summary>
		/// List order defines each id's index in the bitfield and both lists, so reordering remaps
		/// saved data.
		/// </summary>
		private readonly List<string> kPowerUpIds = new List<string>
		{
			"Rainbowfy", "CrossClear", "MagneticPowerup"
		};

		private PersistentDataBitfield _unlockedPowerUps = new PersistentDataBitfield();
		private List<int> _powerUpCounts = new List<int>();
		private List<int> _powerUpFTUECounts = new List<int>();

		protected override void GrabData()
		{
			// The bitfield is sized to the number of known ids.
			_unlockedPowerUps = Data.GrabBitfield("pu", kPowerUpIds.Count);
			_powerUpCounts = Data.GrabList<int>("pc");
			_powerUpFTUECounts = Data.GrabList<int>("pfc");
		}

		protected override void PutData()
		{
			Data.Put("pu", _unlockedPowerUps);
			Data.Put("pc", _powerUpCounts);
			Data.Put("pfc", _powerUpFTUECounts);
		}

		public int GetPowerUpCount(string id)
		{
			int index = GetPowerUpIndex(id);
			if (index < 0 || index >= _powerUpCounts.Count)
			{
				return 0;
			}

			return _powerUpCounts[index];
		}

		public int GetPowerUpFTUECount(string id)
		{
			int index = GetPowerUpIndex(id);
			if (index < 0 || index >= _powerUpFTUECounts.Count)
			{
				return 0;
			}

			return _powerUpFTUECounts[index];
		}

		public bool IsPowerUpUnlocked(string id)
		{
			int index = GetPowerUpIndex(id);
			return index >=0 && _unlockedPowerUps.Get(index);
		}

		/// <summary>
		/// Unlocks only once: an already-set bit returns early, otherwise the bit is set and one
		/// count is granted. The value argument is not read.
		/// </summary>
		public void SetPowerUpUnlocked(string id, bool value)
		{
			int index = GetPowerUpIndex(id);
			if (index < 0 || _unlockedPowerUps.Get(index))
			{
				return;
			}

			_unlockedPowerUps.Set(index, true);
			IncrementPowerUpCount(id);
			Unsync();
		}
		
		public void SetMinilevelPowerUpUnlocked(string id)
		{
			int index = GetPowerUpIndex(id);
			if (index < 0)
			{
				return;
			}

			// Grants three uses without setting the unlock bit.
			IncrementPowerUpCount(id, 3);
			Unsync();
		}

		public void IncrementPowerUpCount(string id, int value = 1)
		{
			int index = GetPowerUpIndex(id);
			if (index < 0)
			{
				return;
			}

			// Pads with zeros until index is valid. For example, an empty list and index 2 gain
			// three entries.
			while (_powerUpCounts.Count <= index)
			{
				_powerUpCounts.Add(0);
			}

			_powerUpCounts[index] += value;
			Unsync();
		}

		public void DecrementPowerUpCount(string id, int value = 1)
		{
			int index = GetPowerUpIndex(id);
			if (index < 0)
			{
				return;
			}

			while (_powerUpCounts.Count <= index)
			{
				_powerUpCounts.Add(0);
			}

			_powerUpCounts[index] -= value;
			Unsync();
		}

		public void IncrementPowerUpFTUECount(string id, int value = 1)
		{
			int index = GetPowerUpIndex(id);
			if (index < 0)
			{
				return;
			}

			while (_powerUpFTUECounts.Count <= index)
			{
				_powerUpFTUECounts.Add(0);
			}

			_powerUpFTUECounts[index] += value;
			Unsync();
		}

		public void DecrementPowerUpFTUECount(string id, int value = 1)
		{
			int index = GetPowerUpIndex(id);
			if (index < 0)
			{
				return;
			}

			while (_powerUpFTUECounts.Count <= index)
			{
				_powerUpFTUECounts.Add(0);
			}

			_powerUpFTUECounts[index] -= value;
			Unsync();
		}

		private int GetPowerUpIndex(string id)
		{
			return kPowerUpIds.IndexOf(id);
		}
	}
}

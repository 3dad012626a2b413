using System.Collections.Generic;

namespace PlayerProfilePages
{
	/// <summary>
	/// Unlocked pre-level boosters (one bit per id) and whether the booster menu is unlocked.
	/// </summary>
	public class PageBoosters : HomePlayerProfilePage
	{
		/// <summary>
		/// List position is the bit index, as written by MigrationToSchemaVersion1; add new ids only
		/// at the end.
		/// </summary>
		private readonly List<string> kBoosterIds = new List<string>
		{
			"SpawnRainbowsBooster", "ExtraMovesBooster", "ExtraTimeBooster", "BoovPowerBooster"
		};

		private PersistentDataBitfield _unlockedBoosters = new PersistentDataBitfield();
		private bool _boosterMenuUnlocked;

		protected override void GrabData()
		{
			_unlockedBoosters = Data.GrabBitfield("bu", kBoosterIds.Count);
			_boosterMenuUnlocked = Data.GrabBool("bmu", false);
		}

		protected override void PutData()
		{
			Data.Put("bu", _unlockedBoosters);
			Data.Put("bmu", _boosterMenuUnlocked);
		}

		public bool IsBoosterMenuUnlocked()
		{
			return _boosterMenuUnlocked;
		}

		public void SetBoosterMenuUnlocked(bool value)
		{
			if (_boosterMenuUnlocked != value)
			{
				Unsync();
				_boosterMenuUnlocked = value;
			}
		}

		public bool IsBoosterUnlocked(string id)
		{
			int index = kBoosterIds.IndexOf(id);
			return index >= 0 && _unlockedBoosters.Get(index);
		}

		public void SetBoosterUnlocked(string id)
		{
			int index = kBoosterIds.IndexOf(id);
			if (index < 0 || _unlockedBoosters.Get(index))
			{
				return;
			}

			_unlockedBoosters.Set(index, true);
			Unsync();
		}
	}
}

using System;

namespace PlayerProfilePages
{
	/// <summary>
	/// Unlocked characters, one bit per id. Oh, the starting character, is always unlocked.
	/// </summary>
	public class PageCharacters : HomePlayerProfilePage
	{
		/// <summary>
		/// Array position is the bit index, matching MigrationToSchemaVersion1.
		/// </summary>
		private readonly string[] kCharacterIds = Character.kAvailableCharacters;

		private PersistentDataBitfield _unlockedCharacters = new PersistentDataBitfield();

		/// <summary>
		/// Debug cheat, not saved: every character reads as unlocked while set.
		/// </summary>
		public bool DebugCharactersUnlocked { get; set; }

		protected override void GrabData()
		{
			_unlockedCharacters = Data.GrabBitfield("cu", kCharacterIds.Length);
		}

		protected override void PutData()
		{
			Data.Put("cu", _unlockedCharacters);
		}

		public bool IsCharacter(string id)
		{
			return Array.IndexOf(kCharacterIds, id) >= 0;
		}

		public bool IsCharacterUnlocked(string id)
		{
			int index = Array.IndexOf(kCharacterIds, id);
			return index >= 0 && (DebugCharactersUnlocked || id == Character.kOh || _unlockedCharacters.Get(index));
		}

		public void SetCharacterUnlocked(string id)
		{
			int index = Array.IndexOf(kCharacterIds, id);
			if (index < 0 || _unlockedCharacters.Get(index))
			{
				return;
			}

			_unlockedCharacters.Set(index, true);
			Unsync();
		}
	}
}

namespace PlayerProfilePages
{
	/// <summary>
	/// Whether the mystery box is unlocked, and whether the first box after unlocking has already
	/// been forced into a level.
	/// </summary>
	public class PageMysteryBox : HomePlayerProfilePage
	{
		private bool _unlocked;
		private bool _wasForced;

		public bool IsMysteryBoxUnlocked { get { return _unlocked; } }

		/// <summary>
		/// True from the unlock until the first box has been spawned.
		/// </summary>
		public bool MysteryBoxNeedsToBeForced { get { return _unlocked && !_wasForced; } }

		protected override void GrabData()
		{
			_unlocked = Data.GrabBool("u", false);
			_wasForced = Data.GrabBool("f", false);
		}

		protected override void PutData()
		{
			Data.Put("u", _unlocked);
			Data.Put("f", _wasForced);
		}

		public void SetAsUnlocked()
		{
			if (!_unlocked)
			{
				_unlocked = true;
				Unsync();
			}
		}

		public void SetWasForced()
		{
			if (!_wasForced)
			{
				_wasForced = true;
				Unsync();
			}
		}
	}
}

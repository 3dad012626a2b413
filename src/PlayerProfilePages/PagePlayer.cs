/*
 * Keeps the player's lives, unlimited-lives timer, max-lives extension and coin balances as one
 * profile page. GrabData reads them from Data under short keys and PutData writes them back. Each
 * mutator changes a private field and calls Unsync to flag the page as changed, and lives and coin
 * changes also raise the matching event with the new value. Max lives comes from a bought
 * extension if there is one, else from an A/B override or the profile default, and AddLives and
 * RefillLives cap against it.
 */
using System;
using UnityEngine;

namespace PlayerProfilePages
{
	public class PagePlayer : HomePlayerProfilePage
	{
		/// <summary>
		/// Default coin balance. VirtualCurrency adds only this and _googleVirtualCurrency, and
		/// spending drains the google balance first.
		/// </summary>
		private int _virtualCurrency;
		private int _iosVirtualCurrency;
		private int _googleVirtualCurrency;
		private int _amazonVirtualCurrency;

		private int _lives;
		private bool _livesLostFTUESeen;
		private DateTime _newLifeTimerStart;

		private DateTime _unlimitedLifeTimerStart;
		private int _unlimitedLifeBoughtTime;

		private bool _maxLivesExtended;
		private int _maxLivesExtensionBought;

		public event Action<int> OnVirtualCurrencyChanged = delegate {};
		public event Action<int> OnLivesChanged = delegate {};              // Called when 'Lives' count changes
		public event Action<int> OnMaxLivesChanged = delegate {};           // Called when player bought 'Max Lives Extension'

		/// <summary>
		/// The setter marks the page unsynced only on a real change and raises no event, so
		/// AddLives and RemoveLives fire OnLivesChanged themselves.
		/// </summary>
		public int Lives
		{
			get { return _lives; }
			set
			{
				if (_lives != value)
				{
					Unsync();
					_lives = value;
				}
			}
		}

		public bool LivesLostFTUESeen
		{
			get { return _livesLostFTUESeen; }
			set
			{
				if (_livesLostFTUESeen != value)
				{
					Unsync();
					_livesLostFTUESeen = value;
				}
			}
		}

		public DateTime NewLifeTimerStart
		{
			get { return _newLifeTimerStart; }
			set
			{
				if (_newLifeTimerStart != value)
				{
					Unsync();
					_newLifeTimerStart = value;
				}
			}
		}

		public DateTime UnlimitedLifeTimerStart
		{
			get { return _unlimitedLifeTimerStart; }
		}

		public int UnlimitedLifeBoughtTime
		{
			get { return _unlimitedLifeBoughtTime; }
		}

		public bool MaxLivesExtended
		{
			get { return _maxLivesExtended; }
		}

		/// <summary>
		/// Example: not extended with override -1 gives the profile default, and override 7 gives
		/// 7. Once extended, the stored extension value wins over both.
		/// </summary>
		public int MaxLives
		{
			get
			{
				if (_maxLivesExtended)
				{
					return _maxLivesExtensionBought;
				}

				return Database.Instance.ABTestingData.MaxLivesOverride == -1 ? HomePlayerProfile.Instance.DefaultMaxLives : Database.Instance.ABTestingData.MaxLivesOverride;
			}
		}

		/// <summary>
		/// True whenever any bought seconds are stored; time elapsed since UnlimitedLifeTimerStart
		/// is not checked here.
		/// </summary>
		public bool UnlimitedLives { get { return UnlimitedLifeBoughtTime > 0; } }

		protected override void GrabData()
		{
			_virtualCurrency = Data.GrabInt("c", HomePlayerProfile.Instance.StartingCoins);
			_iosVirtualCurrency = Data.GrabInt("iv", 0);
			_googleVirtualCurrency = Data.GrabInt("gv", 0);
			_amazonVirtualCurrency = Data.GrabInt("av", 0);

			// A fresh profile starts with full default lives and a new-life timer set to the
			// moment of loading.
			_lives = Data.GrabInt("l", HomePlayerProfile.Instance.DefaultMaxLives);
			_livesLostFTUESeen = Data.GrabBool("llfs", false);
			_newLifeTimerStart = Data.GrabDateTime("lt", DateTime.UtcNow);

			_maxLivesExtended = Data.GrabBool("le", false);
			// -1 means no extension value was stored, which the check below relies on.
			_maxLivesExtensionBought = Data.GrabInt("leb", -1);

			_unlimitedLifeTimerStart = Data.GrabDateTime("ult", DateTime.MinValue);
			_unlimitedLifeBoughtTime = Data.GrabInt("ulb", 0);

			// BE-163: Cap up old players who don't have correct onceBoughtMaxLives value
			if (_maxLivesExtended && _maxLivesExtensionBought < 0)
			{
				_maxLivesExtensionBought = 8;
			}
		}

		protected override void PutData()
		{
			Data.Put("c", _virtualCurrency);
			Data.Put("iv", _iosVirtualCurrency);
			Data.Put("gv", _googleVirtualCurrency);
			Data.Put("av", _amazonVirtualCurrency);

			Data.Put("l", _lives);
			Data.Put("llfs", _livesLostFTUESeen);
			Data.Put("lt", _newLifeTimerStart);

			Data.Put("le", _maxLivesExtended);
			Data.Put("leb", _maxLivesExtensionBought);

			Data.Put("ult", _unlimitedLifeTimerStart);
			Data.Put("ulb", _unlimitedLifeBoughtTime);
		}

		/// <summary>
		/// Pulls either timer start that lies after the current UTC time back to now, marking the
		/// page unsynced for each one changed.
		/// </summary>
		public void FixTimersIfNeeded()
		{
			if (_newLifeTimerStart > DateTime.UtcNow)
			{
				_newLifeTimerStart = DateTime.UtcNow;
				Unsync();
			}

			if (_unlimitedLifeTimerStart > DateTime.UtcNow)
			{
				_unlimitedLifeTimerStart = DateTime.UtcNow;
				Unsync();
			}
		}

		/// <summary>
		/// Without canBeOverMax nothing is added once lives reach max. Example: lives 3, max 5,
		/// amount 4 gives 5, while lives 6 with max 5 stays 6.
		/// </summary>
		public void AddLives(int amount, bool canBeOverMax = false)
		{
			int newLives = _lives;

			if (canBeOverMax)
			{
				newLives = _lives + amount;
			}
			else if (_lives < MaxLives)
			{
				// Cap it at max lives
				newLives = Math.Min(MaxLives, _lives + amount);
			}

			if (newLives != _lives)
			{
				Lives = newLives;
				OnLivesChanged(newLives);
			}
		}

		/// <summary>
		/// Returns false with no change while unlimited lives are active or lives are short. An
		/// amount of 0 returns true and raises no event.
		/// </summary>
		public bool RemoveLives(int amount)
		{
			if (!UnlimitedLives && HasEnoughLives(amount))
			{
				int newLives = Math.Max(0, _lives - amount);

				if (newLives != _lives)
				{
					// Reaching zero bumps the ran-out count, and only the first time (count 1
					// after the increment) sets the connect-incentive flag.
					if (newLives == 0)
					{
						HomePlayerProfile.Stats.IncrementRanOutOfLivesCount();

						if (HomePlayerProfile.Stats.RanOutOfLivesCount < 2)
						{
							GameFlowManager.Instance.ShowIncentiveFBConnect = true;
						}
					}

					Lives = newLives;
					OnLivesChanged(newLives);
				}

				return true;
			}

			return false;
		}

		public void RefillLives()
		{
			// Adds exactly the gap to max. When lives already exceed max the gap clamps to 0 and
			// nothing changes.
			AddLives(Math.Max(0, MaxLives - Lives));
		}

		public bool HasEnoughLives(int amount)
		{
			return UnlimitedLives || _lives >= amount;
		}

		/// <summary>
		/// One-time purchase: later calls return false and keep the first value. The new max is the
		/// A/B override unless that is -1, else the profile's extended default.
		/// </summary>
		public bool ExtendMaxLives()
		{
			if (!_maxLivesExtended)
			{
				Unsync();

				_maxLivesExtensionBought = Database.Instance.ABTestingData.ExtendedMaxLivesOverride == -1 ? HomePlayerProfile.Instance.ExtendedMaxLives : Database.Instance.ABTestingData.ExtendedMaxLivesOverride;
				_maxLivesExtended = true;

				OnMaxLivesChanged(_maxLivesExtensionBought);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Example: a timer started 600 s ago with 3600 bought, plus 1800 added, stores 1800 + 3000
		/// = 4800 counted from now. An expired timer contributes 0, and a MinValue start means none
		/// was running.
		/// </summary>
		public void AddUnlimitedLivesTime(int timeInSeconds)
		{
			if (_unlimitedLifeTimerStart > DateTime.MinValue)
			{
				_unlimitedLifeBoughtTime = timeInSeconds + Mathf.Max(0, (int)(_unlimitedLifeTimerStart.AddSeconds(_unlimitedLifeBoughtTime) - DateTime.UtcNow).TotalSeconds);
			}
			else
			{
				_unlimitedLifeBoughtTime = timeInSeconds;
			}

			_unlimitedLifeTimerStart = DateTime.UtcNow;
			Unsync();
		}

		/// <summary>
		/// The page is marked unsynced only when there was something to clear.
		/// </summary>
		public void ClearUnlimitedLives()
		{
			if (_unlimitedLifeBoughtTime > 0 || _unlimitedLifeTimerStart > DateTime.MinValue)
			{
				_unlimitedLifeBoughtTime = 0;
				_unlimitedLifeTimerStart = DateTime.MinValue;
				Unsync();
			}
		}

		public int VirtualCurrency
		{
			get { return _virtualCurrency + _googleVirtualCurrency; }
		}

		/// <summary>
		/// Amounts of zero or less are ignored with no event. platformSpecific credits the google
		/// balance, otherwise the default balance, and the event carries the combined total.
		/// </summary>
		public void AddVirtualCurrency(int amount, bool platformSpecific = false)
		{
			if (amount <= 0)
			{
				return;
			}

			if(platformSpecific)
			{
				_googleVirtualCurrency += amount;
			}
			else
			{
				_virtualCurrency += amount;

			}

			Unsync();

			OnVirtualCurrencyChanged(VirtualCurrency);
		}

		/// <summary>
		/// Negative amounts are rejected, while 0 succeeds without touching balances or firing the
		/// event.
		/// </summary>
		public bool UseVirtualCurrency(int amount)
		{
			if (amount < 0)
			{
				return false;
			}
			if (HasEnoughCurrency(amount))
			{
				if (amount > 0)
				{
					RemoveVirtualCurrency(ref _googleVirtualCurrency, amount);
					Unsync();

					OnVirtualCurrencyChanged(VirtualCurrency);
				}

				return true;
			}

			return false;
		}

		public bool HasEnoughCurrency(int amount)
		{
			return VirtualCurrency >= amount;
		}

		/// <summary>
		/// Spends the given platform balance first and charges only the remainder to
		/// _virtualCurrency. Example: platform 30, default 100, amount 50 leaves platform 0 and
		/// default 80. Callers check the combined total first, as UseVirtualCurrency does.
		/// </summary>
		protected void RemoveVirtualCurrency(ref int platformVirtualCurrency, int amount)
		{
			int chargeFromDefault = amount - platformVirtualCurrency;

			if (amount <= platformVirtualCurrency)
			{
				platformVirtualCurrency -= amount;
			}
			else
			{
				_virtualCurrency -= chargeFromDefault;
				platformVirtualCurrency = 0;
			}
		}

		/// <summary>
		/// Unless SELLARIA_DEBUG_ON is defined, calls to this method are removed at compile time.
		/// </summary>
		[System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
		public void DebugLogVirtualCurrency()
		{
		}
	}
}

/*
 * Keeps the lifetime achievement counters as one saved profile page. GrabData copies each stored
 * value into a private field under a short key, and PutData writes the fields back under the same
 * keys. The read-only properties expose the fields without changing them. Each increment method
 * changes a counter in memory and calls Unsync, which marks the page as changed so the next save
 * writes it. A call that changes nothing leaves the page unmarked.
 */
namespace PlayerProfilePages
{
	/// <summary>
	/// Lifetime counters behind the platform achievements: pieces matched per colour, character
	/// abilities used, belly taps, babies rescued and the cumulated score.
	/// </summary>
	public class PageAchievements : HomePlayerProfilePage
	{
		private int _blueBoovsMatched;
		private int _purpleBoovsMatched;
		private int _orangeBoovsMatched;
		private int _greenBoovsMatched;
		private int _yellowBoovsMatched;
		private int _pinkBoovsMatched;
		private int _redBoovsMatched;
		private int _useACharacterAbilityCounter;
		private int _tapCharacterBelly;
		private int _babiesRescued;
		private int _cumulatedTotalScore;

		public int BlueBoovsMatched { get { return _blueBoovsMatched; } }
		public int PurpleBoovsMatched { get { return _purpleBoovsMatched; } }
		public int OrangeBoovsMatched { get { return _orangeBoovsMatched; } }
		public int GreenBoovsMatched { get { return _greenBoovsMatched; } }
		public int YellowBoovsMatched { get { return _yellowBoovsMatched; } }
		public int PinkBoovsMatched { get { return _pinkBoovsMatched; } }
		public int RedBoovsMatched { get { return _redBoovsMatched; } }
		public int UseACharacterAbilityCounter { get { return _useACharacterAbilityCounter; } }
		public int TapCharacterBelly { get { return _tapCharacterBelly; } }
		public int BabiesRescued { get { return _babiesRescued; } }
		public int CumulatedTotalScore { get { return _cumulatedTotalScore; } }

		/// <summary>
		/// Each short key must match the one used in PutData. A renamed key would no longer find
		/// the value saved under the old one.
		/// </summary>
		protected override void GrabData()
		{
			_blueBoovsMatched = Data.GrabInt("bm");
			_purpleBoovsMatched = Data.GrabInt("pum");
			_orangeBoovsMatched = Data.GrabInt("om");
			_greenBoovsMatched = Data.GrabInt("gm");
			_yellowBoovsMatched = Data.GrabInt("ym");
			_pinkBoovsMatched = Data.GrabInt("pim");
			_redBoovsMatched = Data.GrabInt("rm");
			_useACharacterAbilityCounter = Data.GrabInt("ca");
			_tapCharacterBelly = Data.GrabInt("tb");
			_babiesRescued = Data.GrabInt("br");
			_cumulatedTotalScore = Data.GrabInt("cs");
		}

		/// <summary>
		/// Uses the same keys as GrabData, so each counter is saved and read back under one key.
		/// </summary>
		protected override void PutData()
		{
			Data.Put("bm", _blueBoovsMatched);
			Data.Put("pum", _purpleBoovsMatched);
			Data.Put("om", _orangeBoovsMatched);
			Data.Put("gm", _greenBoovsMatched);
			Data.Put("ym", _yellowBoovsMatched);
			Data.Put("pim", _pinkBoovsMatched);
			Data.Put("rm", _redBoovsMatched);
			Data.Put("ca", _useACharacterAbilityCounter);
			Data.Put("tb", _tapCharacterBelly);
			Data.Put("br", _babiesRescued);
			Data.Put("cs", _cumulatedTotalScore);
		}

		/// <summary>
		/// Colours without an achievement (rainbow, dark blue, none) are not counted.
		/// </summary>
		public void IncrementMatchForColor(Boov.Colors color)
		{
			// Example: Blue adds one to the blue counter and goes on to Unsync. A colour with no
			// case returns here, so the page is not marked as changed.
			switch (color)
			{
			case Boov.Colors.Blue:
				_blueBoovsMatched++;
				break;
			case Boov.Colors.Purple:
				_purpleBoovsMatched++;
				break;
			case Boov.Colors.Orange:
				_orangeBoovsMatched++;
				break;
			case Boov.Colors.Green:
				_greenBoovsMatched++;
				break;
			case Boov.Colors.Yellow:
				_yellowBoovsMatched++;
				break;
			case Boov.Colors.Pink:
				_pinkBoovsMatched++;
				break;
			case Boov.Colors.Red:
				_redBoovsMatched++;
				break;
			default:
				return;
			}

			// Raises the page's in-memory version, so it is seen as outdated until it is next
			// saved.
			Unsync();
		}

		public void IncrementUseACharacterAbilityCounter()
		{
			// Each call counts one use and marks the page as changed.
			_useACharacterAbilityCounter++;
			Unsync();
		}

		public void IncrementTapOnCharacterBelly()
		{
			_tapCharacterBelly++;
			Unsync();
		}

		/// <summary>
		/// Adds a level's score to the lifetime total.
		/// </summary>
		public void UpdateCumulatedScore(int score)
		{
			// Zero or negative scores are skipped, so the total never drops. Example: a total of
			// 2000 plus a score of 1500 gives 3500.
			if (score > 0)
			{
				_cumulatedTotalScore += score;
				Unsync();
			}
		}
	}
}

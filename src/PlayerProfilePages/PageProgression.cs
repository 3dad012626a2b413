/*
 * Holds the player's progression state on a profile page: the highest regular and mini level
 * reached, best scores per level, two-bit star ratings, leaderboard dirty flags, the last failed
 * level, progression gate triggers and answers, and challenge unlock state. GrabData loads every
 * field from Data under short keys with defaults, and PutData writes them back under the same
 * keys, so the two must stay in step. Mutators change a field only when the value differs, then
 * call Unsync. Methods taking isMiniLevel work through shared temp fields: LevelTypeSelector
 * copies the chosen set in, the method edits the temps, and tempLevelRevisior copies them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayerProfilePages
{
    public class PageProgression : HomePlayerProfilePage
    {
        /// <summary>
        /// Size of the star and dirty bitfields in levels; star ratings take two bits each, so
        /// GrabData asks for 500 bits for ratings and 250 for dirty flags.
        /// </summary>
        private const int kTotalLevelCount = 250;

        private bool _progressionGate;
        private bool _firstTimeEver;
        private bool _firstTimeSinceWWR;
        private bool _firstTimeLoggingToFacebook;
        private string _characterToForce;
        private string _progressionGateId;
        private DateTime _progressionGateAutoUnlockTime;
        private List<String> _progressionGatesTriggered = new List<String>();
        private bool _progressionGateUnlockedWithSlushious;
        private bool _waitingNextWorld;
        /// <summary>
        /// The frontier level: every level below it counts as completed, so the default of 1 means
        /// none are; _levelReachedStatus (a LevelReachedStatus value) describes only this frontier
        /// level.
        /// </summary>
        private int _levelReached;
        private int _levelReachedStatus;

        /// <summary>
        /// Best score per level, level n at index n-1; it can be shorter than the level count until
        /// SetLevelBestScore pads it with zeros.
        /// </summary>
        private List<Int32> _levelScores = new List<Int32>();
        /// <summary>
        /// Two bits per level, low bit at (n-1)*2 and high bit right after it, read back as a 0-3
        /// rating.
        /// </summary>
        private PersistentDataBitfield _levelStarRatings = new PersistentDataBitfield();
        /// <summary>
        /// One bit per level, set when a best score rises and cleared once the score has been
        /// reported.
        /// </summary>
        private PersistentDataBitfield _levelScoresDirty = new PersistentDataBitfield();

        private int _lastlevelFailed;
        private int _lastlevelFailedCount;
        private List<String> _progressionGateAnswers = new List<String>();
        /// <summary>
        /// Cached sum for CollectedStars; -1 means not computed yet.
        /// </summary>
        private int _calculatedCollectedStars = -1;
        /// <summary>
        /// Index of the highest challenge reached, -1 when none; the completed, ad-viewed and
        /// unlock-date fields below describe only this index.
        /// </summary>
        private int _challengeReached = -1;
        private bool _challengeReachedCompleted;
        private bool _challengeReachedAdViewed;
        private long _nextChallengeUnlockDate;
        /// <summary>
        /// Mini-level frontier with the same meaning as _levelReached, but defaulting to 0 and
        /// reset to 0 by MiniLevelActivation.
        /// </summary>
        private int _minilevelReached;
        private int _minilevelReachedStatus;
        private List<Int32> _minilevelScores = new List<Int32>();

        /// <summary>
        /// Values are ordered so checks can use &gt;=: a Played level also counts as Entered.
        /// </summary>
        private enum LevelReachedStatus
        {
            NeverEntered = 0,
            Entered,
            Played
        }

        /// <summary>
        /// Each setter calls Unsync only when the new value differs, so assigning an equal value
        /// leaves the page untouched.
        /// </summary>
        public bool ProgressionGate { get { return _progressionGate; } set { if (_progressionGate != value) { Unsync(); _progressionGate = value; } } }

        public bool FirstTimeEver { get { return _firstTimeEver; } set { if (_firstTimeEver != value) { Unsync(); _firstTimeEver = value; } } }
        public bool FirstTimeSinceWWR { get { return _firstTimeSinceWWR; } set { if (_firstTimeSinceWWR != value) { Unsync(); _firstTimeSinceWWR = value; } } }
        public bool FirstTimeLoggingToFacebook { get { return _firstTimeLoggingToFacebook; } set { if (_firstTimeLoggingToFacebook != value) { Unsync(); _firstTimeLoggingToFacebook = value; } } }
        public string CharacterToForce { get { return _characterToForce; } set { if (_characterToForce != value) { Unsync(); _characterToForce = value; } } }
        public string ProgressionGateId { get { return _progressionGateId; } set { if (_progressionGateId != value) { Unsync(); _progressionGateId = value; } } }
        public DateTime ProgressionGateAutoUnlockTime { get { return _progressionGateAutoUnlockTime; } set { if (_progressionGateAutoUnlockTime != value) { Unsync(); _progressionGateAutoUnlockTime = value; } } }
        public bool ProgressionGateUnlockedWithSlushious { get { return _progressionGateUnlockedWithSlushious; } set { if (_progressionGateUnlockedWithSlushious != value) { Unsync(); _progressionGateUnlockedWithSlushious = value; } } }
        public bool WaitingNextWorld { get { return _waitingNextWorld; } set { if (_waitingNextWorld != value) { Unsync(); _waitingNextWorld = value; } } }
        /// <summary>
        /// Read-only here; changed only through SetLastLevelFailed and ClearLastLevelFailed.
        /// </summary>
        public int LastLevelFailed { get { return _lastlevelFailed; } }
        public int LastLevelFailedCount { get { return _lastlevelFailedCount; } }

        /// <summary>
        /// When true, GetLevelIsCompleted and GetMiniLevelIsCompleted report every positive level
        /// as completed unless the caller passes ignoreDebugFlag; PutData does not save it.
        /// </summary>
        public bool DebugAllLevelsUnlocked{ get; set; }

        /// <summary>
        /// Reads every field, falling back to the default given for a new profile, and resets the
        /// star cache to -1 so CollectedStars recomputes from the freshly loaded ratings.
        /// </summary>
        protected override void GrabData()
        {
            _progressionGate = (Data.GrabBool("p", false));
            _progressionGateId = (Data.GrabString("pi", string.Empty));
            _progressionGateAutoUnlockTime = (Data.GrabDateTime("pt", DateTime.MinValue));
            _firstTimeEver = (Data.GrabBool("fte", true));
            _firstTimeSinceWWR = (Data.GrabBool("ftw", true));
            _progressionGatesTriggered = (Data.GrabList<String>("ptr"));
            _progressionGateUnlockedWithSlushious = (Data.GrabBool("pu", false));
            _characterToForce = (Data.GrabString("ctf", string.Empty));
            _firstTimeLoggingToFacebook = (Data.GrabBool("ffb", true));
            _calculatedCollectedStars = -1;
            _waitingNextWorld = (Data.GrabBool("wnw", false));
            _levelReached = (Data.GrabInt("lr", 1));
            _levelReachedStatus = (Data.GrabInt("lrs", (int)LevelReachedStatus.NeverEntered));
            _levelScores = (Data.GrabList<Int32>("ls"));
            _levelStarRatings = (Data.GrabBitfield("lsr", kTotalLevelCount * 2));
            _levelScoresDirty = (Data.GrabBitfield("lsd", kTotalLevelCount));
            _lastlevelFailed = (Data.GrabInt("lf", 0));
            _lastlevelFailedCount = (Data.GrabInt("lfc", 0));
            _challengeReached = (Data.GrabInt("scr", -1));
            _challengeReachedCompleted = (Data.GrabBool("scc", false));
            _challengeReachedAdViewed = (Data.GrabBool("sca", false));
            _nextChallengeUnlockDate = (Data.GrabLong("scd", 0L));
            _progressionGateAnswers = (Data.GrabList<String>("pga"));
            _minilevelReached = (Data.GrabInt("mlr", 0));
            _minilevelReachedStatus = (Data.GrabInt("mlrs", (int)LevelReachedStatus.NeverEntered));
            _minilevelScores = (Data.GrabList<Int32>("mls"));

        }

        /// <summary>
        /// Writes the same keys GrabData reads; renaming a key on only one side would lose that
        /// value on the next load. The star cache and the temp fields are not written.
        /// </summary>
        protected override void PutData()
        {
            Data.Put("p", _progressionGate);
            Data.Put("pi", _progressionGateId);
            Data.Put("pt", _progressionGateAutoUnlockTime);
            Data.Put("fte", _firstTimeEver);
            Data.Put("ftw", _firstTimeSinceWWR);
            Data.Put("ptr", _progressionGatesTriggered);
            Data.Put("pu", _progressionGateUnlockedWithSlushious);
            Data.Put("ctf", _characterToForce);
            Data.Put("ffb", _firstTimeLoggingToFacebook);
            Data.Put("wnw", _waitingNextWorld);

            #region unit of progression

            Data.Put("lr", _levelReached);
            Data.Put("lrs", _levelReachedStatus);
            Data.Put("ls", _levelScores);
            Data.Put("lsr", _levelStarRatings);
            Data.Put("lsd", _levelScoresDirty);
            Data.Put("lf", _lastlevelFailed);
            Data.Put("lfc", _lastlevelFailedCount);
            Data.Put("scr", _challengeReached);
            Data.Put("scc", _challengeReachedCompleted);
            Data.Put("sca", _challengeReachedAdViewed);
            Data.Put("scd", _nextChallengeUnlockDate);
            Data.Put("pga", _progressionGateAnswers);

            #endregion

            #region Mini Game

            Data.Put("mlr", _minilevelReached);
            Data.Put("mlrs", _minilevelReachedStatus);
            Data.Put("mls", _minilevelScores);

            #endregion

        }

        // Returns total amount of stars collected (this is cached to improve performance, as it has be calculated over all levels).
        public int CollectedStars
        {
            get
            {
                // Sums the ratings only when the cache is empty; SetLevelStarRating keeps the
                // cache in step after that. Example: with _levelReached at 4, it adds levels 1, 2
                // and 3.
                if (_calculatedCollectedStars == -1)
                {
                    _calculatedCollectedStars = 0;
                    // levelReached - 1: the highest we have checked so far - don't need to check 500 levels to find no stars
                    for (int i = 1; i < _levelReached; i++)
                        _calculatedCollectedStars += GetLevelStarRating(i);
                }
                return _calculatedCollectedStars;
            }
        }

        // The highest level we have ever reached.
        public int LevelReached { get { return _levelReached; } }

        // Is the level completed?
        public bool GetLevelIsCompleted(int levelNumber, bool ignoreDebugFlag = false)
        {
            if (levelNumber <= 0)
                return false;

            if (DebugAllLevelsUnlocked && !ignoreDebugFlag)
                return true;

            // Completed means strictly below the frontier: with _levelReached at 5, levels 1-4
            // return true and level 5 returns false.
            return _levelReached > levelNumber;
        }

        public bool GetMiniLevelIsCompleted(int levelNumber, bool ignoreDebugFlag = false)
        {
            if (levelNumber <= 0)
                return false;

            if (DebugAllLevelsUnlocked && !ignoreDebugFlag)
                return true;

            // Same rule against the mini frontier, which starts at 0, so no mini level counts as
            // completed until SetMiniLevelIsCompleted runs.
            return _minilevelReached > levelNumber;
        }

        /// <summary>
        /// Scratch copies shared by the isMiniLevel methods. Because List is a reference type,
        /// templevelScores refers to the same list object as the field it was copied from, so
        /// in-place edits reach that field even before tempLevelRevisior runs.
        /// </summary>
        private int templevelReached = 0;
        private int templevelReachedStatus = 0;
        private List<Int32> templevelScores = new List<Int32>();
        private PersistentDataBitfield templevelStarRatings = new PersistentDataBitfield();
        private PersistentDataBitfield templevelScoresDirty = new PersistentDataBitfield();

        public bool GetLevelAlreadyEntered(bool isMiniLevel, int levelNumber)
        {
            // Must run before the temps are read; otherwise they hold whatever the previous call
            // left.
            LevelTypeSelector(isMiniLevel);

            if (levelNumber <= 0)
                return false;
            // A level below the frontier must have been entered; at the frontier the stored status
            // decides.
            if (templevelReached > levelNumber)
                return true;
            if (templevelReached == levelNumber && (templevelReachedStatus >= (int)LevelReachedStatus.Entered))
                return true;
            return false;
        }

        // Has the level been played through?
        public bool GetLevelAlreadyPlayed(bool isMiniLevel, int levelNumber)
        {
            LevelTypeSelector(isMiniLevel);

            if (levelNumber <= 0)
                return false;
            // Same shape as GetLevelAlreadyEntered, but at the frontier it needs the Played
            // status.
            if (templevelReached > levelNumber)
                return true;
            if (templevelReached == levelNumber && (templevelReachedStatus >= (int)LevelReachedStatus.Played))
                return true;
            return false;
        }

        // Get the best score for a level - returns 0 if the level hasn't been completed or doesn't exist.
        public int GetLevelBestScore(int levelNumber)
        {
            // Levels past the end of the list have never had a score recorded, so they read as 0.
            if (levelNumber <= 0 || levelNumber > _levelScores.Count)
                return 0;

            return _levelScores[levelNumber - 1];
        }

        public void ClearMiniMapScores()
        {
            // Empties the mini score list in place; unlike most mutators here, it does not call
            // Unsync.
            _minilevelScores.Clear();
        }

        public int GetMiniMapScores(int levelNumber)
        {
            if (levelNumber <= 0 || levelNumber > _minilevelScores.Count)
                return 0;

            return _minilevelScores[levelNumber - 1];
        }

        // Has the score for the level been updated and not yet sent to the facebook leaderboard?
        public bool IsLevelScoreDirty(int levelNumber)
        {
            // Level n maps to bit n-1; non-positive levels are never reported as dirty.
            return levelNumber > 0 && _levelScoresDirty.Get(levelNumber - 1);
        }

        // Get the best star rating for a level - 0 to 3 stars.
        public int GetLevelStarRating(int levelNumber)
        {
            if (levelNumber <= 0)
                return 0;

            // Get the idx - each level takes up two bits.
            int idx = (levelNumber - 1) * 2;
            // Amalgamate them into an int between 0-3
            int lsb = _levelStarRatings.Get(idx) ? 1 : 0;
            // Example: level 3 uses bits 4 and 5; with bit 4 clear and bit 5 set, the result is (1
            // << 1) | 0 = 2.
            int msb = _levelStarRatings.Get(idx + 1) ? 1 : 0;
            return (msb << 1) | lsb;
        }

        // Set the level as completed.
        public void SetLevelIsCompleted(int levelNumber)
        {
            // Only moves the frontier forward: with _levelReached at 5, completing level 5 sets it
            // to 6 with status NeverEntered, while completing level 3 changes nothing.
            if (levelNumber > 0 && _levelReached <= levelNumber)
            {
                _levelReached = levelNumber + 1;
                _levelReachedStatus = (int)LevelReachedStatus.NeverEntered;
                Unsync();
            }
        }

        public void SetMiniLevelIsCompleted(int levelnumber)
        {
            // Same forward-only rule for the mini frontier.
            if (levelnumber > 0 && _minilevelReached <= levelnumber)
            {
                _minilevelReached = levelnumber + 1;
                _minilevelReachedStatus = (int)LevelReachedStatus.NeverEntered;
                Unsync();
            }
        }

        // Set the level as being played through
        public void SetLevelAsAlreadyEntered(bool isMiniLevel, int levelNumber)
        {
            if (levelNumber <= 0)
                return;

            LevelTypeSelector(isMiniLevel);

            // Entering a level beyond the frontier moves the frontier there. At the frontier the
            // status is only raised, never lowered, and levels below it are ignored.
            if (templevelReached < levelNumber)
            {
                templevelReached = levelNumber;
                templevelReachedStatus = (int)LevelReachedStatus.Entered;
                // Copies the edited temps back into the selected set before Unsync.
                tempLevelRevisior(isMiniLevel);
                Unsync();
            }
            else if (templevelReached == levelNumber && templevelReachedStatus < (int)LevelReachedStatus.Entered)
            {
                templevelReachedStatus = (int)LevelReachedStatus.Entered;
                tempLevelRevisior(isMiniLevel);
                Unsync();
            }
        }

        public void SetLevelAsAlreadyPlayed(bool isMiniLevel, int levelNumber)
        {
            if (levelNumber <= 0)
                return;

            LevelTypeSelector(isMiniLevel);

            // Same as SetLevelAsAlreadyEntered, except it can also raise an Entered frontier to
            // Played.
            if (templevelReached < levelNumber)
            {
                templevelReached = levelNumber;
                templevelReachedStatus = (int)LevelReachedStatus.Played;
                tempLevelRevisior(isMiniLevel);
                Unsync();
            }
            else if (templevelReached == levelNumber && templevelReachedStatus < (int)LevelReachedStatus.Played)
            {
                templevelReachedStatus = (int)LevelReachedStatus.Played;
                tempLevelRevisior(isMiniLevel);
                Unsync();
            }
        }

        // Set the best score for a level (upped if the score passed in is higher).
        public void SetLevelBestScore(bool isMiniLevel, int levelNumber, int value)
        {
            if (levelNumber <= 0)
                return;

            LevelTypeSelector(isMiniLevel);

            int idx = levelNumber - 1;
            // Pads with zeros so that index levelNumber-1 exists: with 2 stored scores, level 5
            // adds three zeros and then writes index 4.
            while (templevelScores.Count < levelNumber)
                templevelScores.Add(0);

            // Only a strictly higher score is stored; an equal or lower value leaves both the
            // score and its dirty bit alone.
            if (templevelScores[idx] < value)
            {
                // Set the score and mark as dirty (for update to facebook).
                templevelScores[idx] = value;
                templevelScoresDirty.Set(idx, true);
                tempLevelRevisior(isMiniLevel);
                Unsync();
            }
        }

        // Clears the dirty score flag for a level score
        public void SetLevelClearDirtyScore (bool isMiniLevel, int levelNumber)
        {
            LevelTypeSelector(isMiniLevel);

            // Clears the bit only when it is set, then calls ForceLocalSave rather than Unsync.
            if (levelNumber > 0 && templevelScoresDirty.Get(levelNumber - 1) == true)
            {
                templevelScoresDirty.Set(levelNumber - 1, false);
                tempLevelRevisior(isMiniLevel);
                ForceLocalSave();
            }
        }

        // Get the list of dirty scores
        public int GetDirtyScoreList(out string[] levelArray, out int[] scoreArray)
        {
            List<string> levels = new List<string>();
            List<int> highScores = new List<int>();
            int nbDirtyScores = 0;

            // Scans every bit of the regular-level dirty field. Names are 1-based, so set bits 0
            // and 4 give "level1" and "level5", each paired with its best score.
            for (int levelScore = 0; levelScore < _levelScoresDirty.Size; ++levelScore)
            {
                if (_levelScoresDirty.Get(levelScore) == true)
                {
                    levels.Add("level" + (levelScore + 1));
                    highScores.Add(GetLevelBestScore(levelScore + 1));
                    ++nbDirtyScores;
                }
            }

            levelArray = levels.ToArray();
            scoreArray = highScores.ToArray();
            // The returned count always equals the length of both arrays.
            return nbDirtyScores;
        }

        // Clear all dirty score flags
        public void ClearAllDirtyScore ()
        {
            bool needSave = false;

            for (int levelScore = 0; levelScore < _levelScoresDirty.Size; ++levelScore)
            {
                if (_levelScoresDirty.Get(levelScore) == true)
                {
                    _levelScoresDirty.Set(levelScore, false);
                    needSave = true;
                }
            }

            // Calls Unsync only when at least one bit was actually cleared.
            if (needSave == true)
            {
                Unsync();
            }
        }

        // Set the star rating of a level.
        public void SetLevelStarRating(int levelNumber, int value)
        {
            if (levelNumber <= 0)
                return;

            // Collected stars is a cache of GetLevelStarRating (for performance) so update it
            int prev = GetLevelStarRating(levelNumber);
            // only apply at all if new value != prev value
            if (prev != value)
            {
                // The cache is adjusted by the difference only when it has already been computed;
                // while it is -1, the next CollectedStars recomputes from the bits.
                int idx = (levelNumber - 1) * 2;
                if (_calculatedCollectedStars != -1)
                    _calculatedCollectedStars += value - prev;
                // Bit idx is the low bit and idx+1 the high bit: 1 sets only the low bit, 2 only
                // the high bit, 3 or more sets both (reading back as 3), and 0 or less clears
                // both.
                _levelStarRatings.Set(idx, value == 1 || value >= 3);
                _levelStarRatings.Set(idx + 1, value == 2 || value >= 3);
                Unsync();
            }
        }

        public void SetLastLevelFailed(int levelNumber)
        {
            // Consecutive failures of the same level accumulate: failing level 7 twice gives a
            // count of 2, then failing level 8 resets it to 1.
            _lastlevelFailedCount = (levelNumber != _lastlevelFailed) ? 1 : (_lastlevelFailedCount + 1);
            _lastlevelFailed = levelNumber;
            Unsync();
        }

        public void ClearLastLevelFailed()
        {
            // 0 stands for no failed level, so clearing an already clear state skips Unsync.
            if (_lastlevelFailed != 0)
            {
                _lastlevelFailed = 0;
                _lastlevelFailedCount = 0;
                Unsync();
            }
        }

        public void ClearProgressionGateAnswers()
        {
            if (_progressionGateAnswers.Count > 0)
            {
                _progressionGateAnswers.Clear();
                Unsync();
            }
        }

        public void ClearSlushiousChallengesData()
        {
            // -1 is the no-challenge state, matching GrabData's default.
            if (_challengeReached >= 0)
            {
                _challengeReached = -1;
                _challengeReachedCompleted = false;
                _challengeReachedAdViewed = false;
                _nextChallengeUnlockDate = 0;
                
                Unsync();
            }
        }

        public void AddProgressionGateAnswer(string senderId)
        {
            // Each sender is kept once, in the order first received, so answer indices stay
            // stable.
            if (!_progressionGateAnswers.Contains(senderId))
            {
                _progressionGateAnswers.Add(senderId);
                
                Unsync();
            }
        }

        public bool IsAnswerReceived(int answerIndex)
        {
            // Answers occupy indices 0 to Count-1 in arrival order.
            return (answerIndex < _progressionGateAnswers.Count);
        }

        public string GetFromWhoIsAnswer(int answerIndex)
        {
            if (IsAnswerReceived(answerIndex))
            {
                return _progressionGateAnswers[answerIndex];
            }
            
            return string.Empty;
        }

        public void SetSlushiousChallengeReached(int index)
        {
            // Moves forward only; a newly reached challenge starts not completed, with no ad
            // viewed and no unlock date.
            if (index > _challengeReached)
            {
                _challengeReached = index;
                _challengeReachedCompleted = false;
                _challengeReachedAdViewed = false;
                _nextChallengeUnlockDate = 0;

                Unsync();
            }
        }

        public void SetSlushiousChallengeCompleted()
        {
            if (!_challengeReachedCompleted)
            {
                _challengeReachedCompleted = true;
                
                Unsync();
            }
        }

        public void SetSlushiousChallengeAdViewed()
        {
            if (!_challengeReachedAdViewed)
            {
                _challengeReachedAdViewed = true;

                Unsync();
            }
        }

        public void SetNextSlushiousChallengeUnlockDate(long ticks)
        {
            if (_nextChallengeUnlockDate != ticks)
            {
                _nextChallengeUnlockDate = ticks;
                
                Unsync();
            }
        }

        public long GetSlushiousChallengeUnlockDateTick(int index)
        {
            // Example with _challengeReached at 2: indices 0-2 return 0 (already unlocked), index
            // 3 returns the stored date, and 4 or more return long.MaxValue.
            if (index <= _challengeReached)
                return 0;

            if (index > (_challengeReached + 1))
                return long.MaxValue;

            return _nextChallengeUnlockDate;
        }

        public bool IsSlushiousChallengeUnlocked(int index)
        {
            return (index <= _challengeReached);
        }

        public bool IsSlushiousChallengeCompleted(int index)
        {
            // Challenges before the current one count as completed; the current one depends on its
            // flag.
            return (index < _challengeReached) || ((index == _challengeReached) && _challengeReachedCompleted);
        }

        public bool IsSlushiousChallengeAdViewd(int index)
        {
            // Same rule as IsSlushiousChallengeCompleted, using the ad-viewed flag.
            return (index < _challengeReached) || ((index == _challengeReached) && _challengeReachedAdViewed);
        }

        public void AddTriggeredProgressionGate(string progressionGateId)
        {
            // Kept as a set: an id already present is not added again and triggers no Unsync.
            if (!_progressionGatesTriggered.Contains(progressionGateId))
            {
                _progressionGatesTriggered.Add(progressionGateId);
                Unsync();
            }
        }

        public bool ProgressionGateWasAlreadyTriggered(string progressionGateId)
        {
            return _progressionGatesTriggered.Contains(progressionGateId);
        }

        public void AddCollectedStars(int num)
        {
            // Replaces the cached total with num rather than adding to it; CollectedStars then
            // returns num without recomputing, until GrabData resets the cache or
            // SetLevelStarRating adjusts it.
            _calculatedCollectedStars = num;
        }

        /// <summary>
        /// Copies the regular or mini set into the temps. For mini levels only reached, status and
        /// scores are copied; the two bitfield temps keep whatever they last held.
        /// </summary>
        private void LevelTypeSelector(bool isMiniLevel)
        {
            if (isMiniLevel == true)
            {
                templevelReached = _minilevelReached;
                templevelReachedStatus = _minilevelReachedStatus;
                templevelScores = _minilevelScores;
            }
            else
            {
                templevelReached = _levelReached;
                templevelReachedStatus = _levelReachedStatus;
                templevelScores = _levelScores;
                templevelStarRatings = _levelStarRatings;
                templevelScoresDirty = _levelScoresDirty;
            }
        }

        /// <summary>
        /// Reverse of LevelTypeSelector, writing the same fields back for the chosen set.
        /// </summary>
        private void tempLevelRevisior(bool isMiniLevel)
        {
            if (isMiniLevel == true)
            {
                _minilevelReached = templevelReached;
                _minilevelReachedStatus = templevelReachedStatus;
                _minilevelScores = templevelScores;
            }
            else
            {
                _levelReached = templevelReached;
                _levelReachedStatus = templevelReachedStatus;
                _levelScores = templevelScores;
                _levelStarRatings = templevelStarRatings;
                _levelScoresDirty = templevelScoresDirty;
            }
        }

        public void MiniLevelActivation()
        {
            // Resets only the mini frontier; mini status and scores are left as they are.
            _minilevelReached = 0;
            Unsync();
        }
    }
}

/*
 * Tracks the player's video-ad views and five first-time flags for the theater and level videos.
 * GrabData loads every field from Data, with the flags defaulting to true and the first-view time
 * to DateTime.MinValue, and PutData writes them back under the same short keys. Each change made
 * through a setter or method calls Unsync, and setters do so only when the value actually changes.
 * IncrementVideoCount stamps the first-view time, ResetVideoCount restarts the count from now, and
 * FixTimersIfNeeded pulls a future timestamp back to the current time.
 */
using System;

namespace PlayerProfilePages {
    public class PageVideoAd : HomePlayerProfilePage {
        /// <summary>
        /// Count since the last reset; zero also signals that the next increment must record a
        /// fresh first-view time.
        /// </summary>
        private int _todayVideoAdsViewCount;

        private bool _firstTimeTheaterEntered;
        private bool _firstTimeTheaterVideoStarted;
        private bool _firstTimeTheaterVideoRewardClaimed;
        private bool _firstTimeLevelVideoStarted;
        private bool _firstTimeLevelVideoRewardClaimed;

        private DateTime _firstVideoViewTime = DateTime.MinValue;

        public DateTime FirstVideoViewTime {
            get { return _firstVideoViewTime; }
        }

        public int VideoAdsViewCount {
            get { return _todayVideoAdsViewCount; }
        }

        public bool FirstTimeTheaterEntered {
            get { return _firstTimeTheaterEntered; }
            set {
                // Unsync runs only on a real change, so assigning the current value leaves the
                // page untouched; every flag setter below uses the same guard.
                if (_firstTimeTheaterEntered != value) {
                    Unsync();
                    _firstTimeTheaterEntered = value;
                }
            }
        }

        public bool FirstTimeTheaterVideoStarted {
            get { return _firstTimeTheaterVideoStarted; }
            set {
                if (_firstTimeTheaterVideoStarted != value) {
                    Unsync();
                    _firstTimeTheaterVideoStarted = value;
                }
            }
        }

        public bool FirstTimeTheaterVideoRewardClaimed {
            get { return _firstTimeTheaterVideoRewardClaimed; }
            set {
                if (_firstTimeTheaterVideoRewardClaimed != value) {
                    Unsync();
                    _firstTimeTheaterVideoRewardClaimed = value;
                }
            }
        }

        public bool FirstTimeLevelVideoStarted {
            get { return _firstTimeLevelVideoStarted; }
            set {
                if (_firstTimeLevelVideoStarted != value) {
                    Unsync();
                    _firstTimeLevelVideoStarted = value;
                }
            }
        }

        public bool FirstTimeLevelVideoRewardClaimed {
            get { return _firstTimeLevelVideoRewardClaimed; }
            set {
                if (_firstTimeLevelVideoRewardClaimed != value) {
                    Unsync();
                    _firstTimeLevelVideoRewardClaimed = value;
                }
            }
        }

        protected override void GrabData() {
            _firstVideoViewTime = Data.GrabDateTime("v", DateTime.MinValue);
            _todayVideoAdsViewCount = Data.GrabInt("vc");
            // A missing key reads as true, so a new profile starts with every first-time flag set.
            _firstTimeTheaterEntered = Data.GrabBool("fte", true);
            _firstTimeTheaterVideoStarted = Data.GrabBool("fts", true);
            _firstTimeTheaterVideoRewardClaimed = Data.GrabBool("ftc", true);
            _firstTimeLevelVideoStarted = Data.GrabBool("fls", true);
            _firstTimeLevelVideoRewardClaimed = Data.GrabBool("flc", true);
        }

        protected override void PutData() {
            Data.Put("v", _firstVideoViewTime);
            Data.Put("vc", _todayVideoAdsViewCount);
            Data.Put("fte", _firstTimeTheaterEntered);
            Data.Put("fts", _firstTimeTheaterVideoStarted);
            Data.Put("ftc", _firstTimeTheaterVideoRewardClaimed);
            Data.Put("fls", _firstTimeLevelVideoStarted);
            Data.Put("flc", _firstTimeLevelVideoRewardClaimed);
        }

        public void FixTimersIfNeeded() {
            // If timer saved value is on the future, reset the timer. This can happen if system clock is manipulated
            if (_firstVideoViewTime > DateTime.UtcNow) {
                // A stored MinValue is never in the future, so an unset time is left alone; only
                // times ahead of the clock are clamped to now.
                _firstVideoViewTime = DateTime.UtcNow;
                Unsync();
            }
        }

        public void IncrementVideoCount() {
            // Store the first view time
            if (_todayVideoAdsViewCount == 0)
            {
                // Example: at count 0 the time is set to now and the count becomes 1; at count 1
                // the time is kept and the count becomes 2.
                _firstVideoViewTime = DateTime.UtcNow;
            }

            _todayVideoAdsViewCount++;
            Unsync();
        }

        public void ResetVideoCount() {
            // The branch is taken when the stored time differs from the clock reading taken here
            // or the count is nonzero; the time then written comes from a second UtcNow read.
            if (_firstVideoViewTime != DateTime.UtcNow ||
               _todayVideoAdsViewCount != 0 ) {

                _firstVideoViewTime = DateTime.UtcNow;
                _todayVideoAdsViewCount = 0;
                Unsync();
            }
        }
    }
}

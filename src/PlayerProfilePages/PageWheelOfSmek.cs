/*
 * Keeps the state of the Wheel of Smek feature: whether it is unlocked, the availability timer, a
 * pending respin, the current reward seed and target slot, and two first-time flags. GrabData and
 * PutData move these to and from Data under short keys, with seed and slot defaulting to -1 and
 * the first-time flags to true. A timer of DateTime.MinValue means the wheel is available;
 * SetAsUnavailable starts the timer at the current time and SetAsAvailable clears it. Unlock and
 * first-respin completion only move from false to true through the methods shown, and every change
 * calls Unsync.
 */
using System;

namespace PlayerProfilePages {
    public class PageWheelOfSmek : HomePlayerProfilePage {
        private bool _wheelOfSmekUnlocked;
        private bool _hasPendingRespin;
        private bool _firstRespinCompleted;
        private DateTime _availabilityTimerStart;
        private int _currentTargetSlot;
        /// <summary>
        /// -1 means no reward selection is held; InvalidateRewardSelection returns both this and
        /// the target slot to -1.
        /// </summary>
        private int _currentRewardSelectionSeed;

        private bool _firstTimeEntered;
        private bool _firstTimeStarted;

        public bool IsWheelUnlocked {
            get { return _wheelOfSmekUnlocked; }
        }

        public bool HasPendingRespin {
            get { return _hasPendingRespin; }
        }

        public bool FirstRespinCompleted {
            get { return _firstRespinCompleted; }
        }

        public DateTime AvailabilityTimerStart {
            get { return _availabilityTimerStart; }
        }

        public int TargetSlot {
            get { return _currentTargetSlot; }
            set {
                if (_currentTargetSlot != value) {
                    Unsync();
                    _currentTargetSlot = value;
                }
            }
        }

        public int RewardSelectionSeed {
            get { return _currentRewardSelectionSeed; }
            set {
                if (_currentRewardSelectionSeed != value) {
                    Unsync();
                    _currentRewardSelectionSeed = value;
                }
            }
        }

        public bool FirstTimeEntered {
            get { return _firstTimeEntered; }
            set {
                if (_firstTimeEntered != value) {
                    Unsync();
                    _firstTimeEntered = value;
                }
            }
        }

        public bool FirstTimeStarted {
            get { return _firstTimeStarted; }
            set {
                if (_firstTimeStarted != value) {
                    Unsync();
                    _firstTimeStarted = value;
                }
            }
        }

        protected override void GrabData() {
            _currentRewardSelectionSeed = Data.GrabInt("ss", -1);
            _currentTargetSlot = Data.GrabInt("ts", -1);
            _wheelOfSmekUnlocked = Data.GrabBool("u");
            _hasPendingRespin = Data.GrabBool("r");
            _firstRespinCompleted = Data.GrabBool("frc");
            // A missing or cleared timer reads as MinValue, which IsAvailable treats as available.
            _availabilityTimerStart = Data.GrabDateTime("t", DateTime.MinValue);

            _firstTimeEntered = Data.GrabBool("fe", true);
            _firstTimeStarted = Data.GrabBool("fs", true);
        }

        protected override void PutData() {
            Data.Put("ss", _currentRewardSelectionSeed);
            Data.Put("ts", _currentTargetSlot);
            Data.Put("u", _wheelOfSmekUnlocked);
            Data.Put("r", _hasPendingRespin);
            Data.Put("frc", _firstRespinCompleted);
            Data.Put("t", _availabilityTimerStart.Ticks);

            Data.Put("fe", _firstTimeEntered);
            Data.Put("fs", _firstTimeStarted);
        }

        public void FixTimersIfNeeded() {
            // If timer saved value is on the future, reset today. This can happen if system clock is manipulated
            if (_availabilityTimerStart > DateTime.UtcNow) {
                // MinValue is never later than now, so an available wheel stays available; only a
                // future start is pulled back to the present.
                _availabilityTimerStart = DateTime.UtcNow;
                Unsync();
            }
        }

        public void SetFirstRespinCompleted() {
            if (!_firstRespinCompleted) {
                _firstRespinCompleted = true;
                Unsync();
            }
        }

        public void SetAsUnlocked() {
            if (!_wheelOfSmekUnlocked) {
                _wheelOfSmekUnlocked = true;
                Unsync();
            }
        }

        public void InvalidateRewardSelection() {
            // Only the seed is checked: seed 5 with slot 3 clears both to -1, but seed -1 with
            // slot 3 leaves the slot at 3.
            if (_currentRewardSelectionSeed != -1) {
                _currentRewardSelectionSeed = -1;
                _currentTargetSlot = -1;
                Unsync();
            }
        }

        /// <summary>
        /// Reads the timer through HomePlayerProfile.WheelOfSmek rather than this object's own
        /// field, so the answer follows whichever page that property returns.
        /// </summary>
        public bool IsAvailable() {
            // If AvailableTimer is min value, it is available!
            return HomePlayerProfile.WheelOfSmek.AvailabilityTimerStart == DateTime.MinValue;
        }

        public void SetAsAvailable(bool forRespin = false) {
            // Clear timer so it becomes available
            if (_availabilityTimerStart != DateTime.MinValue) {
                _availabilityTimerStart = DateTime.MinValue;
                Unsync();
            }

            // If this is for respin, set it as available only once, even if called multiple times
            if (forRespin && !_hasPendingRespin) {
                // The !_hasPendingRespin guard means repeated calls with forRespin set leave a
                // single pending respin and skip a second Unsync.
                _hasPendingRespin = true;
                Unsync();
            }
        }

        public void SetAsUnavailable() {
            // Unlike the other mutators this always calls Unsync, even when it restarts a timer
            // that is already running; it also discards any pending respin.
            _availabilityTimerStart = DateTime.UtcNow;
            _hasPendingRespin = false;
            Unsync();
        }
    }
}

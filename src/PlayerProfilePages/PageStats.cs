/*
 * Keeps lifetime counters and timestamps on a profile page: session, game and purchase counts,
 * money spent, session and week start ticks, prompt counters and first-time flags. Increment
 * methods change a field and always call Unsync, while setters call it only when the value
 * changes. Time fields missing from stored data default to DateTime.UtcNow at load, so they start
 * counting from that load.
 */
using System;
using UnityEngine;

namespace PlayerProfilePages
{
public class PageStats : HomePlayerProfilePage
{
    private int _sessionCount;
    public int SessionCount { get { return _sessionCount; } }
    public void IncrementSessionCount() { ++_sessionCount; Unsync(); }


    private int _gamesStarted;
    public int GamesStarted { get { return _gamesStarted; } }
    public void IncrementGamesStarted() { ++_gamesStarted; Unsync(); }

    private int _gamesCompleted;
    public int GamesCompleted { get { return _gamesCompleted; } }
    public void IncrementGamesCompleted() { ++_gamesCompleted; Unsync(); }
    /// <summary>
    /// Counts down by one with no lower bound checked here.
    /// </summary>
    public void DecrementGamesCompleted() { --_gamesCompleted; Unsync(); }

    private int _purchaseCount;
    public int PurchaseCount { get { return _purchaseCount; } }

    private int _powerUpPurchaseCount;
    public int PowerUpPurchaseCount { get { return _powerUpPurchaseCount; } }

    private int _day0PurchaseCount;

    private DateTime _day0StartTime;
    /// <summary>
    /// True for the 24 hours after _day0StartTime; for example, 23.5 hours later TotalDays is about
    /// 0.98, so it is still day 0.
    /// </summary>
    public bool IsDay0 { get { return (DateTime.UtcNow - _day0StartTime).TotalDays < 1; } }
    public int Day0PurchaseCount { get { return _day0PurchaseCount; } }

    private int _totalMoneySpent;
    public int TotalMoneySpent { get { return _totalMoneySpent; } }

    private long _lastSessionStartedTicks;
    /// <summary>
    /// The session and week fields hold DateTime tick counts; each setter assigns first and calls
    /// Unsync only when the value changed.
    /// </summary>
    public long LastSessionStartedTicks { get { return _lastSessionStartedTicks; } set { if (value != _lastSessionStartedTicks) { _lastSessionStartedTicks = value; Unsync(); } } }

    private long _thisSessionStartedTicks;
    public long ThisSessionStartedTicks { get { return _thisSessionStartedTicks; } set { if (value != _thisSessionStartedTicks) { _thisSessionStartedTicks = value; Unsync(); } } }

    private long _thisWeekStartedTicks;
    public long ThisWeekStartedTicks { get { return _thisWeekStartedTicks; } set { if (value != _thisWeekStartedTicks) { _thisWeekStartedTicks = value; Unsync(); } } }

    private int _incentiveFBConnectShownCount;
    public int IncentiveFBConnectWasShownCount { get { return _incentiveFBConnectShownCount; } }
    public void IncrementIncentiveFBConnectWasShownCount() { ++_incentiveFBConnectShownCount; Unsync(); }

    private int _ranOutOfLivesCount;
    public int RanOutOfLivesCount { get { return _ranOutOfLivesCount; } }
    public void IncrementRanOutOfLivesCount() { ++_ranOutOfLivesCount; Unsync(); }
    private DateTime _fbIncentiveInviteFriendsLastShownDate;
    public DateTime FBIncentiveInviteFriendsLastShownDate { get { return _fbIncentiveInviteFriendsLastShownDate; } set { if (value != _fbIncentiveInviteFriendsLastShownDate) { _fbIncentiveInviteFriendsLastShownDate = value; Unsync(); } } }

    public void IncrementPurchaseCount()
    {
        // A purchase within the first day raises both counters; later purchases raise only the
        // total.
        if (IsDay0)
            ++_day0PurchaseCount;
        ++_purchaseCount;
        Unsync();
    }

    public void IncrementMoneySpent(int amount)
    {
        // Adds the amount as given by the caller, with no sign or range check.
        _totalMoneySpent += amount;

        Unsync();
    }

    public void IncrementPowerUpPurchaseCount()
    {
        ++_powerUpPurchaseCount;
        Unsync();
    }

    bool _firstTimeFBInvite;

    public bool FirstTimeFBInvite { get { return _firstTimeFBInvite; } set { if (_firstTimeFBInvite != value) { _firstTimeFBInvite = value; Unsync(); } } }

    bool _firstTimeFBShareHighScore;

    public bool FirstTimeFBShareHighScore { get { return _firstTimeFBShareHighScore; } set { if (_firstTimeFBShareHighScore != value) { _firstTimeFBShareHighScore = value; Unsync(); } } }

    bool _firstTimeFBSendLife;

    public bool FirstTimeFBSendLife { get { return _firstTimeFBSendLife; } set { if (_firstTimeFBSendLife != value) { _firstTimeFBSendLife = value; Unsync(); } } }

    bool _firstTimeFBAskLife;

    public bool FirstTimeFBAskLife { get { return _firstTimeFBAskLife; } set { if (_firstTimeFBAskLife != value) { _firstTimeFBAskLife = value; Unsync(); } } }

    bool _firstTimeFBConnectRewardReceived;

    public bool FirstTimeFBConnectRewardReceived { get { return _firstTimeFBConnectRewardReceived; } set { if (_firstTimeFBConnectRewardReceived != value) { _firstTimeFBConnectRewardReceived = value; Unsync(); } } }

    /// <summary>
    /// Reads each stat with a default; counters start at 0 for a profile without stored data.
    /// </summary>
    protected override void GrabData()
    {
        _sessionCount = (Data.GrabInt("sc", 0));
        _gamesStarted = (Data.GrabInt("gs", 0));
        _gamesCompleted = (Data.GrabInt("gc", 0));
        // A profile without this key gets the load time, so its first day begins at that load.
        _day0StartTime = (Data.GrabDateTime("d0t", DateTime.UtcNow));
        _day0PurchaseCount = (Data.GrabInt("d0c", 0));
        _purchaseCount = (Data.GrabInt("pc", 0));
        _powerUpPurchaseCount = (Data.GrabInt("puc", 0));
        _totalMoneySpent = (Data.GrabInt("tms", 0));
        _lastSessionStartedTicks = (Data.GrabLong("lsst", DateTime.UtcNow.Ticks));
        _thisSessionStartedTicks = (Data.GrabLong("tsst", DateTime.UtcNow.Ticks));
        _thisWeekStartedTicks = (Data.GrabLong("twst", DateTime.UtcNow.Ticks));
        _incentiveFBConnectShownCount = (Data.GrabInt("ic", 0));
        _ranOutOfLivesCount = (Data.GrabInt("rol", 0));
        // The FB first-time flags default to true, except the connect-reward flag, which defaults
        // to false.
        _firstTimeFBInvite = (Data.GrabBool("ftfbi", true));
        _firstTimeFBShareHighScore = (Data.GrabBool("ftfbhs", true));
        _firstTimeFBSendLife = (Data.GrabBool("ftfbsl", true));
        _firstTimeFBAskLife = (Data.GrabBool("ftfbal", true));
        _firstTimeFBConnectRewardReceived = (Data.GrabBool("ftcfbrr", false));
        _fbIncentiveInviteFriendsLastShownDate = (Data.GrabDateTime("fbiiflsd", DateTime.MinValue));
    }

    /// <summary>
    /// Writes the keys GrabData reads; a key changed on only one side would reset that stat to its
    /// default on the next load.
    /// </summary>
    protected override void PutData()
    {
        Data.Put("sc", _sessionCount);
        Data.Put("gs", _gamesStarted);
        Data.Put("gc", _gamesCompleted);
        Data.Put("d0t", _day0StartTime.Ticks);
        Data.Put("d0c", _day0PurchaseCount);
        Data.Put("pc", _purchaseCount);
        Data.Put("puc", _powerUpPurchaseCount);
        Data.Put("tms", _totalMoneySpent);
        Data.Put("lsst", _lastSessionStartedTicks);
        Data.Put("tsst", _thisSessionStartedTicks);
        Data.Put("twst", _thisWeekStartedTicks);
        Data.Put("ic", _incentiveFBConnectShownCount);
        Data.Put("rol", _ranOutOfLivesCount);
        Data.Put("ftfbi", _firstTimeFBInvite);
        Data.Put("ftfbhs", _firstTimeFBShareHighScore);
        Data.Put("ftfbsl", _firstTimeFBSendLife);
        Data.Put("ftfbal", _firstTimeFBAskLife);
        Data.Put("ftcfbrr", _firstTimeFBConnectRewardReceived);
        Data.Put("fbiiflsd", _fbIncentiveInviteFriendsLastShownDate);
    }
}
}

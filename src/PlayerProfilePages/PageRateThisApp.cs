/*
 * Stores whether the rate-this-app prompt is done, plus an integer LastRateThisApp, on a profile
 * page, loading and saving both under short keys. Each setter calls Unsync only when the value
 * actually changes.
 */
namespace PlayerProfilePages
{
public class PageRateThisApp : HomePlayerProfilePage
{
    private bool _rateThisAppDone = false;
    private int _lastRateThisApp = 0;

    protected override void GrabData()
    {
        _rateThisAppDone = (Data.GrabBool("d", false));
        _lastRateThisApp = (Data.GrabInt("l", 0));
    }

    protected override void PutData()
    {
        Data.Put("d", _rateThisAppDone);
        Data.Put("l", _lastRateThisApp);
    }

    public int LastRateThisApp { get { return _lastRateThisApp; } set { if (_lastRateThisApp != value) { Unsync(); _lastRateThisApp = value; } } }
    public bool RateThisAppDone { get { return _rateThisAppDone; } set { if (_rateThisAppDone != value) { Unsync(); _rateThisAppDone = value; } } }

}
}

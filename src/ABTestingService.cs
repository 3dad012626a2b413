/*
 * Keeps one scene-wide registry of A/B-test data handlers tied to a Swrve SDK instance. Init
 * subscribes to the SDK's resource-update callback, which marks every registered handler
 * invalidated. Callers then run ProcessAllData or ProcessDataUsingHandler so that invalidated
 * handlers re-read resources. Init should come before RegisterDataHandler, because each handler
 * gets whatever SDK reference is stored when it registers.
 */
using UnityEngine;
using System.Collections.Generic;

public class ABTestingService : MonoBehaviour
{
    //---------------Singleton-------------------------------
    private static ABTestingService sInstance;

    public static ABTestingService Instance
    {
        get { return sInstance; }
    }

    //---------------Attributes------------------------------
    private SwrveSDK _swrveSDK;

    private List<BaseABTestingDataHandler> _dataHandlers = new List<BaseABTestingDataHandler>();

    //---------------LifeCycle-------------------------------
    public void Awake()
    {
        // The last Awake to run wins, and Instance stays null until some object's Awake has run.
        sInstance = this;
    }

    public void Init(SwrveSDK sdk)
    {
        _swrveSDK = sdk;
        // Each Init call adds another subscription to the SDK callback.
        _swrveSDK.ResourcesUpdatedCallback += OnABTestingDataRefreshed;
    }

    public void RegisterDataHandler(BaseABTestingDataHandler handler)
    {
        _dataHandlers.Add(handler);
        handler.Init(_swrveSDK);
    }

    /// <summary>
    /// Returns the first registered handler assignable to T, which includes subclasses of T, or
    /// null if there is none.
    /// </summary>
    public T GetDataHandler<T>() where T : BaseABTestingDataHandler
    {
        for(int i = 0; i < _dataHandlers.Count; ++i)
        {
            if(_dataHandlers[i] is T)
            {
                return _dataHandlers[i] as T;
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike GetDataHandler, this processes every matching handler, not only the first.
    /// </summary>
    public void ProcessDataUsingHandler<T>() where T : BaseABTestingDataHandler
    {
        for(int i = 0; i < _dataHandlers.Count; ++i)
        {
            if(_dataHandlers[i] is T)
            {
                _dataHandlers[i].ProcessData();
            }
        }
    }

    public void ProcessAllData()
    {
        for(int i = 0; i < _dataHandlers.Count; ++i)
        {
            _dataHandlers[i].ProcessData();
        }
    }

    public void RefreshData()
    {
        if(_swrveSDK != null)
        {
            _swrveSDK.RefreshUserResourcesAndCampaigns();
        }    
    }

    //---------------Callbacks-------------------------------
    void OnApplicationPause(bool pause)
    {
        // Unity passes false when the app resumes, so resources and campaigns are refreshed on
        // return from the background.
        if(!pause) //going out of pause
        {
            RefreshData();
        }
    }

    void OnABTestingDataRefreshed()
    {
        for(int i = 0; i < _dataHandlers.Count; ++i)
        {
            _dataHandlers[i].OnDataInvalidated();
        }
    }

    //---------------Auxiliar-------------------------------
    [System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
    protected void LogABTesting(string message)
    {
    }

    [System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
    protected void LogABTestingWarning(string message)
    {
    }
}

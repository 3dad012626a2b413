/*
 * Base for handlers that read Swrve user resources and pass each one to an action registered for
 * its resource class. Subclasses call MapResourceClass and may override the pre- and
 * post-processing hooks. ProcessData runs the dispatch only while the data is flagged invalidated
 * and the resource manager has user resources. It then clears the flag until OnDataInvalidated
 * sets it again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Swrve.ResourceManager;

public abstract class BaseABTestingDataHandler
{
    //---------------------------CONSTANTS-------------------------
    public const string kDefaultValue = "#DEFAULT#";

    //---------------------------Attributes-------------------------
    protected SwrveSDK _swrveSDK;

    /// <summary>
    /// Starts true so the first successful ProcessData runs even if no invalidation has ever
    /// arrived.
    /// </summary>
    private bool _dataInvalidated = true; //Should NOT be public.

    private Dictionary<string, Action<SwrveResource>> _resourceClassToDelegateMap = new Dictionary<string, Action<SwrveResource>>();

    //---------------------------Properties-------------------------
    public bool IsDataInvalidated
    {
        get
        {
            return _dataInvalidated;
        }
    }

    //---------------------------Methods-------------------------
    public virtual void Init(SwrveSDK swrveSDK)
    {
        _swrveSDK = swrveSDK;
    }

    public virtual void OnPreDataProcess()
    {}

    public virtual void OnPostDataProcess()
    {}

    public void ProcessData()
    {
        // If the resource manager or its user resources are missing, the flag stays set, so a
        // later call tries again.
        if (_dataInvalidated && _swrveSDK.ResourceManager != null && _swrveSDK.ResourceManager.UserResources != null)
        {
            OnPreDataProcess();
            OnDataProcess();
            // The flag is cleared before OnPostDataProcess, so the post hook sees
            // IsDataInvalidated as false.
            _dataInvalidated = false;
            OnPostDataProcess();
        }
    }

    /// <summary>
    /// Overrides should call the base method, because without the flag set ProcessData will not run
    /// the dispatch again.
    /// </summary>
    public virtual void OnDataInvalidated()
    {
        _dataInvalidated = true;
    }

    protected void MapResourceClass(string resourceClass, Action<SwrveResource> action)
    {
        // Keys are trimmed and lower-cased to match the lookup in OnDataProcess, so " Weapons" and
        // "weapons" share one entry. Mapping the same class again replaces the earlier action.
        _resourceClassToDelegateMap[resourceClass.Trim().ToLower()] = action;
    }

    private void OnDataProcess()
    {
        var resourceManager = _swrveSDK.ResourceManager;
        foreach(var kvp in resourceManager.UserResources)
        {
            var resource = kvp.Value;
            string resourceClass = resource.GetResourceClass();
            // Resources without a class are skipped, and resources whose class has no mapping are
            // ignored as well.
            if(resourceClass == null)
            {
                continue;
            }

            Action<SwrveResource> action;
            if(_resourceClassToDelegateMap.TryGetValue(resourceClass.Trim().ToLower(), out action))
            {
                action(resource);
            }
        }
    }

    protected List<string> ExtractParts(char separator, string attribute)
    {
        // Splitting " a, b,,c " on ',' yields ["a", "b", "c"], because each piece is trimmed and
        // empty ones are dropped.
        string[] attributes = attribute.Split(separator);
        List<string> list = new List<string>();
        for(int i = 0; i < attributes.Length; ++i)
        {
            attributes[i] = attributes[i].Trim();
            if(!string.IsNullOrEmpty(attributes[i]))
            {
                list.Add(attributes[i]);
            }
        }
        return list;
    }

    //---------------------------Auxiliar-------------------------
    [System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
    protected void LogABTesting(string message)
    {
    }

    [System.Diagnostics.Conditional("SELLARIA_DEBUG_ON")]
    protected void LogABTestingWarning(string message)
    {
    }
}

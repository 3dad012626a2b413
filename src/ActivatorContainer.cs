/*
 * Subscribes in Awake to the destroy callback of each listed activator, removes each activator
 * from the list as it is destroyed, and runs OnEmptyCallBack when the last one goes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActivatorContainer : LevelObject
{
    public List<UnfoompableBoov> Activators;

    public System.Action OnEmptyCallBack;

    protected override void Awake()
    {
        for (int i = 0; i < Activators.Count; i++)
            Activators[i].OnDestroyCallBack += RemoveFromActivators;
    }

    void RemoveFromActivators(UnfoompableBoov activator)
    {
        // Unsubscribes first so the same activator cannot trigger removal twice.
        activator.OnDestroyCallBack -= RemoveFromActivators;
        Activators.Remove(activator);
        if (Activators.Count == 0 && OnEmptyCallBack != null)
            OnEmptyCallBack();
    }
}

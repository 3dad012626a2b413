/*
 * A click runs ClickCallBack first, then OnChangedCallback with the bound field.
 */
using System;
using System.Reflection;
using UnityEngine;

public class DebugFieldButton : DebugField
{
    public Action ClickCallBack;

    public void OnClick()
    {
        if (ClickCallBack != null)
        {
            ClickCallBack();
        }
        if (OnChangedCallback != null)
        {
            OnChangedCallback(FieldInfo);
        }
    }
}

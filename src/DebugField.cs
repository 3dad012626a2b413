/*
 * Base row of a debug menu, bound by reflection to one field of one object. Setting FieldInfo or
 * FieldInstance calls UpdateVisual, which subclasses extend to show the value.
 */
using System;
using System.Reflection;
using UnityEngine;

public class DebugField : MonoBehaviour
{
    public tk2dTextMesh LabelName;
    /// <summary>
    /// Row height; headers use it to space themselves.
    /// </summary>
    public float Height;

    protected FieldInfo _fieldInfo;
    protected object _fieldInstance;

    public FieldInfo FieldInfo { get { return _fieldInfo; } set { _fieldInfo = value; UpdateVisual(); } }
    public object FieldInstance { get { return _fieldInstance; } set { _fieldInstance = value; UpdateVisual(); } }
    public Action<FieldInfo> OnChangedCallback { get; set; }

    public virtual void UpdateVisual()
    {
        // Reads _fieldInfo.Name, so FieldInfo must be assigned before FieldInstance whenever a
        // label is present.
        if (LabelName != null)
        {
            LabelName.text = _fieldInfo.Name;
        }
    }
}

/*
 * Component, active in edit mode too, storing a target object plus a hidden init flag and
 * dependency list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class PrefabModel : MonoBehaviour
{
    [HideInInspector]
    public bool TargetInited;

    public UnityEngine.Object PrefabTarget;
    
    [HideInInspector]
    public List<UnityEngine.Object> PrefabDependencies = new List<UnityEngine.Object>();
}

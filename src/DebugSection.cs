/*
 * Base for menu sections; OnValueChanged ignores changed fields here.
 */
using UnityEngine;
using System.Reflection;

public class DebugSection : MonoBehaviour 
{
    public string SectionName;

    public virtual void OnValueChanged( FieldInfo fieldInfo )
    {

    }
}

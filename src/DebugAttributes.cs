/*
 * Declares three empty marker attributes and a debug label that, every frame, writes the current
 * value of a reflected field into its text.
 */
using UnityEngine;
using System;

public class DebugBoolAttribute : System.Attribute
{
  public DebugBoolAttribute()
  {
  }
}

public class DebugStringAttribute : System.Attribute
{
  public DebugStringAttribute()
  {
  }
}

public class DebugActionAttribute : System.Attribute
{
  public DebugActionAttribute()
  {
  }
}

//----------------------------------------------------------------------------------------------

public class DebugFieldLabel : DebugField
{
  public DebugFieldLabel()
  {
    
  }

	private void Update()
	{
    UpdateVisual();
	}

  public override void UpdateVisual()
  {
    if(LabelName != null 
      && _fieldInfo != null
      && _fieldInstance != null)
    {
      // The value is read by reflection on each call, so changes to the field show up without any
      // notification.
      LabelName.text = _fieldInfo.GetValue(_fieldInstance).ToString();
    }
  }
}

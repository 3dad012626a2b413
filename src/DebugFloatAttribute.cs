/*
 * Attaches a float Min and Max range to a field.
 */
using System;

public class DebugFloatAttribute : Attribute
{
    public float Min;
    public float Max;

    public DebugFloatAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}

/*
 * Attaches an int Min and Max range to a field.
 */
using System;

public class DebugIntAttribute : Attribute
{
    public int Min;
    public int Max;

    public DebugIntAttribute(int min, int max)
    {
        Min = min;
        Max = max;
    }
}

/*
 * Turns a number into a text label that names the half-open interval it falls in, using a sorted
 * array of limits built by one of two factory methods. GetClassification finds the value's insert
 * position by binary search. It then formats "]-inf, a[", "[a, b[" or "[b, +inf[" from the
 * neighbouring limits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsRangeClassificator
{
    private int[] _rangeLimits;

    //---------------Constructors----------------------------
    protected AnalyticsRangeClassificator(int[] rangeLimits)
    {
        _rangeLimits = rangeLimits;
    }

    //---------------Static----------------------------
    public static AnalyticsRangeClassificator FromSpecificLimits(int limit0, int limit1, params int[] otherRangeLimits)
    {
        int[] rangeLimits = new int[otherRangeLimits.Length + 2];
        rangeLimits[0] = limit0;
        rangeLimits[1] = limit1;
        otherRangeLimits.CopyTo(rangeLimits, 2);

        // Sorting keeps the binary search valid in whatever order the limits were passed, so (20,
        // 0, 10) becomes [0, 10, 20].
        Array.Sort(rangeLimits);

        return new AnalyticsRangeClassificator(rangeLimits);
    }

    public static AnalyticsRangeClassificator FromStep(int minLimit, int step, int maxLimit)
    {
        // With minLimit 0, step 10 and maxLimit 25 this gives CeilToInt(2.5)+1 = 4 slots, and the
        // loop fills 0, 10 and 20, then stops with i = 3.
        int[] rangeLimits = new int[Mathf.CeilToInt((float)(maxLimit - minLimit)/step) + 1];
        int currValue = minLimit;

        int i = 0;
        for(; i < rangeLimits.Length && currValue <= maxLimit; currValue += step, ++i)
        {
            rangeLimits[i] = currValue;
        }
        // In that example the last slot is still empty, so maxLimit 25 fills it. When maxLimit is
        // an exact multiple, such as 30, the loop fills every slot and i ends past the array.
        if(i == rangeLimits.Length - 1)
        {
            rangeLimits[i] = maxLimit;
        }

        return new AnalyticsRangeClassificator(rangeLimits);
    }

    //---------------Methods----------------------------
    public string GetClassification(double value)
    {
        int index = GetValueInsertIndex(value);
        if(index == 0)
        {
            return string.Format("]-inf, {0}[", _rangeLimits[0]);
        }
        else if(index >= _rangeLimits.Length)
        {
            return string.Format("[{0}, +inf[", _rangeLimits[_rangeLimits.Length - 1]);
        }
        else
        {
            return string.Format("[{0}, {1}[", _rangeLimits[index - 1], _rangeLimits[index]);
        }
    }

    public string GetClassification(float value)
    {
        return GetClassification((double)value);
    }

    public string GetClassification(int value)
    {
        return GetClassification((double)value);
    }

    /// <summary>
    /// For distinct limits this returns how many limits are less than or equal to value. With [0,
    /// 10, 20], 15 gives 2, -5 gives 0 and 20 gives 3, so a value equal to a limit falls in the
    /// interval that starts at it.
    /// </summary>
    private int GetValueInsertIndex(double value)
    {
        int left = 0, right = _rangeLimits.Length - 1;
        while(left <= right)
        {
            int middle = (left + right)/2;
            if(_rangeLimits[middle] == value)
            {
                return middle + 1;
            }
            else if(_rangeLimits[middle] > value)
            {
                right = middle - 1;
            }
            else
            {
                left = middle + 1;
            }
        }
        return left;
    }
}

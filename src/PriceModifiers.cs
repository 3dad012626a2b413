/*
 * Small price transforms share one contract: Apply takes an int price and returns a new int, so
 * the result of one can be passed to another. Static factories on the base class build each kind:
 * zero, unchanged, add a constant, multiply rounding up, and clamp to a range.
 */
using System;
using UnityEngine;

public abstract class PriceModifier
{
    public abstract int Apply(int price);

    public static PriceNullify Nullify()
    {
        return new PriceNullify();
    }

    public static PriceIdentity Identity()
    {
        return new PriceIdentity();
    }

    public static PriceAdd Add(int value)
    {
        return new PriceAdd(value);
    }

    public static PriceMultiply Multiply(float multiplier)
    {
        return new PriceMultiply(multiplier);
    }

    public static PriceClamp Clamp(int min, int max)
    {
        return new PriceClamp(min, max);
    }
}

public class PriceNullify : PriceModifier
{
    public override int Apply(int price)
    {
        return 0;
    }
}

public class PriceIdentity : PriceModifier
{
    public override int Apply(int price)
    {
        return price;
    }
}

public class PriceMultiply : PriceModifier
{
    private float _multiplier;
    public PriceMultiply(float multiplier = 1f)
    {
        _multiplier = multiplier;
    }

    public override int Apply(int price)
    {
        // Rounds up toward positive infinity, e.g. 10 × 1.25 = 12.5 gives 13, while -12.5 gives
        // -12.
        return Mathf.CeilToInt(price * _multiplier);
    }
}

public class PriceAdd : PriceModifier
{
    private int _value;
    public PriceAdd(int value = 0)
    {
        _value = value;
    }

    public override int Apply(int price)
    {
        return price + _value;
    }
}

public class PriceClamp : PriceModifier
{
    private int _min;
    private int _max;
    /// <summary>
    /// With both defaults the range is all of int, so Apply returns the price unchanged.
    /// </summary>
    public PriceClamp(int min = Int32.MinValue, int max = Int32.MaxValue)
    {
        _min = min;
        _max = max;
    }

    public override int Apply(int price)
    {
        // Clamp(0, 100), for example, turns 150 into 100 and -5 into 0.
        return Mathf.Clamp(price, _min, _max);
    }
}

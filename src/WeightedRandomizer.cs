/*
 * Picks one of the added values at random, with probability proportional to its weight, using a
 * running total of weights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeightedRandomizer<T>
{
    int                 _cumulatedWeight;
    List<int>           _valuesCumulatedWeights = new List<int>();
    List<T>             _values = new List<T>();

    public WeightedRandomizer()
    {

    }

    /// <summary>
    /// Weights of zero or less are ignored, so such values can never be returned.
    /// </summary>
    public void AddValue(T reward, int weight)
    {
        if (weight > 0)
        {
            _values.Add(reward);
            _cumulatedWeight += weight;
            _valuesCumulatedWeights.Add(_cumulatedWeight);
        }
    }

    public T GetRandomValue()
    {
        // Integer Range excludes the max, so the sample runs from 1 to the total. Weights 3 and 1
        // store 3 and 4: samples 1 to 3 give the first value and 4 gives the second. With nothing
        // added, the sample is 1 and the exception below is thrown.
        int sampledValue = UnityEngine.Random.Range(0, _cumulatedWeight) + 1;

        for (int i = 0; i < _valuesCumulatedWeights.Count; ++i)
        {
            if (sampledValue <= _valuesCumulatedWeights[i])
            {
                return _values[i];
            }
        }

        throw new Exception("No values were added to the randomizer.");
    }

    public void Clear()
    {
        _cumulatedWeight = 0;
        _valuesCumulatedWeights = new List<int>();
        _values = new List<T>();
    }
}

/*
 * Time restriction for a level: it triggers once the elapsed level time strictly exceeds the limit
 * plus any added time, and it counts as critical with 15 or fewer seconds left.
 */
using System;
using UnityEngine;

[Serializable]
public class TimeLimit : RestrictionBase
{
	public float Limit;

	public TimeLimit()
	{
        Reset();
	}

	public float AdditionalTime {get; protected set;}

	public float LimitWithAdditionalTime
	{
		get { return Limit + AdditionalTime; }
	}

	public override bool IsEnabled()
	{
		return (LevelManager.Instance.TimeSinceLevelStarted > LimitWithAdditionalTime);
	}

	public override string FailMessage()
	{
		float limitInMinutes = LimitWithAdditionalTime / 60.0f;
		// A total of 90 seconds prints as 1.5 minutes, and 60 prints as 1 minute.
		return "The " + limitInMinutes.ToString() + (limitInMinutes > 1.0f ? " minutes" : " minute") + " time limit was reached";
	}

	/// <summary>
	/// Rounded up: a limit of 60, 10 added and 55.2 elapsed gives 15, which is already critical.
	/// </summary>
	public int TimeLeft {get{ return Mathf.CeilToInt(Mathf.Max(0.0f, LimitWithAdditionalTime - LevelManager.Instance.TimeSinceLevelStarted)); }}

	public void AddExtraTime(float extraTime)
	{
		AdditionalTime += extraTime;
	}

    public override void Reset()
    {
        AdditionalTime = 0f;
    }
	    
	public override bool IsCritical() {return TimeLeft <= 15;}
}

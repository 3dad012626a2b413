/*
 * Abstract base for a level goal: subclasses supply the completed value and the target for a given
 * level, and IsAchieved compares them using the current level from LevelManager. Reset zeroes the
 * starting and inactive completed values.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class GoalBase {

	protected int _startingValue;

	protected int _inactiveCompletedValue;

	public bool Active = true;

	public int CompletionScore = 2000;

	public int InactiveCompletedValue {
		get { return _inactiveCompletedValue; }
		set { _inactiveCompletedValue = value; }
	}

	public virtual bool IsAchieved() {
		// Reaching the target exactly counts as achieved.
		return GetCompletedValue() >= GetCompletionValueForLevel(LevelManager.Instance.Level);
	}

	public abstract int GetCompletionValueForLevel(BaseLevel level);

	public void SetStartingValue(int value) {
		_startingValue = value;
	}

	public void Reset() {
		SetStartingValue(0);
		InactiveCompletedValue = 0;
	}

	public abstract int GetCompletedValue();

	public abstract string GetLocalizationKey();

	public abstract string GetSpecificObjectiveKey();

	public abstract string GetIconName();

}

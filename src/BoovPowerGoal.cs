/*
 * Goal that counts exploded power boovs of one color and power against a fixed target of
 * MatchNumber. _startingValue is subtracted, so only explosions after the goal began count. Its
 * text and icon come from fixed keys.
 */
using System;

[Serializable]
public class BoovPowerGoal : GoalBase {

    public Boov.Colors Color;
    public Boov.Powers BoovPower;
    public int MatchNumber;

    public override int GetCompletedValue() {
        return LevelManager.Instance.GetNumberOfExplodedBoovPower(Color, BoovPower) - _startingValue;
    }

    public override int GetCompletionValueForLevel(BaseLevel level) {
        return MatchNumber;
    }

    public override string GetLocalizationKey() {
        return "Goal_MatchGoalBoovPower";
    }

    public override string GetSpecificObjectiveKey() {
        return GetLocalizationKey();
    }

    public override string GetIconName() {
        return "icon_boov";
    }
}

/*
 * Claims Gorg-clearing goals only when not placed in the top HUD, and otherwise keeps all of
 * GorgGoalUI's behavior.
 */
using UnityEngine;

public class GorgGoalUINoLifeBar : GorgGoalUI
{
    public override bool IsForGoal(GoalBase goalBase, bool IsForTopHUDUI = true)
    {
        var cleanObstaclesGoal = goalBase as ClearObstacles;
        if (cleanObstaclesGoal == null)
        {
            return false;
        }
        return cleanObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.Gorg && !IsForTopHUDUI;
    }
}

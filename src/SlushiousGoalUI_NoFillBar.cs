/*
 * Variant of the slush goal widget that inherits all display behaviour, progress bar included, and
 * changes only IsForGoal, which accepts the same object-delivery slush goals but also requires
 * isForTopHUDUI to be false.
 */
using UnityEngine;

public class SlushiousGoalUI_NoFillBar : SlushiousGoalUI
{
    public override bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true)
    {
        ClearObstacles clearObstacle = goalBase as ClearObstacles;

        if (clearObstacle == null)
        {
            return false;
        }

        // Same goal test as the base class, with the HUD flag as an extra condition, so this class
        // never matches when asked for the top HUD.
        return clearObstacle.Obstacle == ClearObstacles.ObstacleType.ObjectDelivery &&
               (clearObstacle.ObjectDeliveryIcon == ClearObstacles.ObjectDeliveryIcons.GreenSlush ||
                clearObstacle.ObjectDeliveryIcon == ClearObstacles.ObjectDeliveryIcons.OrangeSlush ||
                clearObstacle.ObjectDeliveryIcon == ClearObstacles.ObjectDeliveryIcons.PurpleSlush
               ) &&
               (isForTopHUDUI==false);
    }
}

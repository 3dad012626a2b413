/*
 * Displays a match goal with a tile icon tinted from the goal's color and its target count. It
 * dims the icon and text to half alpha while the goal is Inactive, and restores full alpha in
 * every other state.
 */
using UnityEngine;

public class MatchGoalUI : GoalUI
{
    public tk2dSprite Icon;

    public override bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true)
    {
        return goalBase is MatchGoal;
    }

    public override void InitUI()
    {
        if (Icon != null)
        {
            Icon.color = Boov.GetColorFromBoovColors((_goal as MatchGoal).Color);
            Icon.SetSprite("icon_BoovTile");
        }
        if (CompletionTextMesh != null)
        {
            // This overwrites the remaining count that Init just wrote with the full target, until
            // the next progress change.
            CompletionTextMesh.text = SellariaLocalization.Instance.GetFormattedInt(_goal.GetCompletionValueForLevel(_level));
        }
    }

    protected override void Update()
    {
        base.Update();
        if (_goal == null)
        {
            return;
        }
        if (_currentState == GoalState.Inactive)
        {
            // Alpha is rewritten only when it differs from the target, so the colors are not
            // reassigned every frame.
            if (CompletionTextMesh.color.a != 0.5f || Icon.color.a != 0.5f)
            {
                CompletionTextMesh.color = new Color(CompletionTextMesh.color.r,
                    CompletionTextMesh.color.g, CompletionTextMesh.color.b, 0.5f);
                Icon.color = new Color(Icon.color.r, Icon.color.g, Icon.color.b,
                    0.5f);
            }
        }
        else if (_currentState != GoalState.Inactive)
        {
            if (CompletionTextMesh.color.a != 1.0f || Icon.color.a != 1.0f)
            {
                CompletionTextMesh.color = new Color(CompletionTextMesh.color.r,
                    CompletionTextMesh.color.g, CompletionTextMesh.color.b, 1.0f);
                Icon.color = new Color(Icon.color.r, Icon.color.g, Icon.color.b,
                    1f);
            }
        }
    }
    public override Vector3 GetIconPosition()
    {
        return Icon.transform.position;
    }
}

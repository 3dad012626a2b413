using UnityEngine;

/// <summary>
/// EarnMinimumScoreUI will show the CurrentValue/ScoreToReach, this UI only shows the ScoreToReach. Preferably to be used as objective UI within popups.
/// </summary>
public class EarnMinimumScoreUI_ScoreToReachOnly : EarnMinimumScoreUI {

    public override bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true) {
        // Only used outside the top HUD; listing it before EarnMinimumScoreUI lets the HUD still
        // fall through to the full widget.
        return goalBase is EarnMinimumScore && !isForTopHUDUI;
    }

    protected override string GetCompletionText()
    {
        return SellariaLocalization.Instance.GetFormattedInt((_goal as EarnMinimumScore).MinimumScore);        
    }

    public override float GetWidth()
    {
        // Width is measured from the actual text since it never changes during play.
        return CompletionTextMesh.GetEstimatedMeshBoundsForString(GetCompletionText()).extents.x * 2;
    } 

}

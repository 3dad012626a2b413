/*
 * Shows a score goal's progress as "completed/minimum", with both numbers formatted through the
 * localization singleton. HasProgressChanged compares the completed value against the stored
 * _oldCount. GetWidth measures a fixed-length string, so the layout does not shift while the score
 * rises. Update dims the text to half alpha while the state is Inactive.
 */
using UnityEngine;

public class EarnMinimumScoreUI : GoalUI {

    public override bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true) {
        return goalBase is EarnMinimumScore;
    }

    protected override string GetCompletionText()
    {
        // For example, 1200 earned toward 5000 shows the two formatted numbers as "1200/5000".
        return SellariaLocalization.Instance.GetFormattedInt((_goal as EarnMinimumScore).GetCompletedValue()) + "/" + SellariaLocalization.Instance.GetFormattedInt((_goal as EarnMinimumScore).MinimumScore);        
    }

    protected override bool HasProgressChanged()
    {
        // Returns true only on the first call after the value moves, because _oldCount is updated
        // at the same time.
        int newCount = (_goal as EarnMinimumScore).GetCompletedValue();
        if (_oldCount != newCount)
        {
            _oldCount = newCount;
            return true;
        }
        return false;
    }

    public override float GetWidth()
    {
        // MinimumScore fills both halves, so the width ignores the current score. For a minimum of
        // 5000 it measures "5000/5000".
        string formattedString = SellariaLocalization.Instance.GetFormattedInt((_goal as EarnMinimumScore).MinimumScore) + "/" + SellariaLocalization.Instance.GetFormattedInt((_goal as EarnMinimumScore).MinimumScore);
        return CompletionTextMesh.GetEstimatedMeshBoundsForString(formattedString).extents.x * 2;
    }

    protected override void Update()
    {
        base.Update();
        if (_goal == null) { return; }

        if (_currentState == GoalState.Inactive)
        {
            // Only the text is faded here; this widget has no icon.
            if (CompletionTextMesh.color.a != 0.5f)
            {
                CompletionTextMesh.color = new Color(CompletionTextMesh.color.r, CompletionTextMesh.color.g, CompletionTextMesh.color.b, 0.5f);
            }
        }
        else if (_currentState != GoalState.Inactive )
        {
            if (CompletionTextMesh.color.a != 1.0f)
            {
                CompletionTextMesh.color = new Color(CompletionTextMesh.color.r, CompletionTextMesh.color.g, CompletionTextMesh.color.b, 1f);
            }
        }
    }

    protected override string GetProgressChangedSound()
    {
        // This sound key is what the score widget supplies as its progress-changed sound.
        return "sfx_ui_score_add";
    }
}

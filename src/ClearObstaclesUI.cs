/*
 * Shows a clear-obstacles goal as an icon sprite next to its completion text. InitUI picks the
 * icon sprite from the goal, using the current level number. GetWidth and GetHeight measure the
 * icon and text renderers so the container can lay the goals out. Update dims both the icon and
 * the text to half alpha while the state is Inactive, and restores full alpha otherwise.
 */
using UnityEngine;

public class ClearObstaclesUI : GoalUI {

    public tk2dSprite Icon;

    private ClearObstacles _clearObstaclesGoal;

    private Renderer _cachedIconRenderer;

    /// <summary>
    /// Looks up the icon's Renderer on first access and reuses it after that, so Icon must be
    /// assigned before this is first read.
    /// </summary>
    public Renderer CachedIconRenderer
    {
        get
        {
            if (_cachedIconRenderer == null)
            {
                _cachedIconRenderer = Icon.GetComponent<Renderer>();
            }
            return _cachedIconRenderer;
        }
    }

    public override bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true) {
        // Matches every ClearObstacles goal and ignores isForTopHUDUI, so this widget serves both
        // the full and the short format.
        return goalBase is ClearObstacles;
    }

    public override float GetWidth()
    {
        Vector3 boundingBoxExtents = CachedIconRenderer.bounds.extents;
        // The width is twice the larger half-width of the two renderers' world bounds. For
        // example, extents of 30 and 45 give 90.
        return Mathf.Max(boundingBoxExtents.x, CachedCompletionTextMeshRenderer.bounds.extents.x) * 2;
    }

    public override Vector3 GetIconPosition() {
        return Icon.transform.position;
    }

    public override float GetHeight()
    {
        // Bounds start from the icon's bounds, so the height covers only the renderers.
        Bounds bounds = CachedIconRenderer.bounds;
        bounds.Encapsulate(CachedCompletionTextMeshRenderer.bounds);
        return bounds.extents.y * 2;
    }

    public override void InitUI()
    {
        // The level is cast to Level to read LevelNumber. The icon name chosen can therefore
        // depend on the level as well as on the goal.
        _clearObstaclesGoal = _goal as ClearObstacles;
        if (Icon != null) {
            string iconName = null;
            iconName = _clearObstaclesGoal.GetIconName((_level as Level).LevelNumber);
            // A null name leaves the sprite that the prefab already shows.
            if (iconName != null)
            {
                Icon.SetSprite(iconName);
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (_goal == null) { return; }

        if (_currentState == GoalUI.GoalState.Inactive)
        {
            // Colors are reassigned only when an alpha differs from the target, so the mesh is not
            // rebuilt every frame.
            if (CompletionTextMesh.color.a != 0.5f || Icon.color.a != 0.5f) {
                CompletionTextMesh.color = new Color(CompletionTextMesh.color.r, CompletionTextMesh.color.g, CompletionTextMesh.color.b, 0.5f);
                Icon.color = new Color(Icon.color.r, Icon.color.g, Icon.color.b, 0.5f);
            }
        }
        else if (_currentState != GoalState.Inactive)
        {
            if (CompletionTextMesh.color.a != 1.0f || Icon.color.a != 1.0f) {
                CompletionTextMesh.color = new Color(CompletionTextMesh.color.r, CompletionTextMesh.color.g, CompletionTextMesh.color.b, 1f);
                Icon.color = new Color(Icon.color.r, Icon.color.g, Icon.color.b, 1);
            }
        }
    }
}

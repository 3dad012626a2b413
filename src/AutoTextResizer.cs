/*
 * Shrinks a tk2dTextMesh so that its estimated text bounds fit inside a Width by Height box. Awake
 * records the mesh's starting scale as the reference. While playing, Update reruns the fit only
 * when the text string changes, and negative sizes are clamped to zero first. Each fit restarts
 * from the reference scale and steps down from there, so shorter text can grow back.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AutoTextResizer : MonoBehaviour
{
    public float Width;
    public float Height;
    
    private const float kRescaleSteps = 0.05f;
    /// <summary>
    /// Slack subtracted from the measured size, so text may overshoot the box by up to 5 units
    /// before any shrinking happens.
    /// </summary>
    private const float kSensibility = 5f;

    private Transform _cachedTransform;
    private tk2dTextMesh _resizableText;
    private Vector3 _defaultLocalScale;
    private float _previousWidth;
    private string _previousText;

    void Awake()
    {
        _cachedTransform = transform;
        _resizableText = gameObject.GetComponent<tk2dTextMesh>();
        _defaultLocalScale = _resizableText.scale;
        _previousWidth = Width;
    }

    /// <summary>
    /// Unity calls Reset in the editor; it sizes the box to the current text, doubling extents
    /// because they are half-sizes.
    /// </summary>
    void Reset()
    {
        var estimatedMeshBounds = _resizableText.GetEstimatedMeshBoundsForString(_resizableText.text);
        Width = estimatedMeshBounds.extents.x*2;
        Height = estimatedMeshBounds.extents.y*2;
    }

    void Update()
    {
        if (Application.isPlaying && _resizableText.text != _previousText)
        {
            UpdateText();

            _previousText = _resizableText.text;
        }
    }

    void UpdateText()
    {
        if (Height < 0)
        {
            Height = 0;
        }

        if (Width < 0)
        {
            Width = 0;
        }

        AutoResizeText();
    }

    public void AutoResizeText()
    {
        var previousScale = _resizableText.scale;
        _resizableText.scale = _defaultLocalScale;
        var estimatedMeshBounds = _resizableText.GetEstimatedMeshBoundsForString(_resizableText.text);

        // Example: a measured width of 110 against a Width of 100 gives 110 - 5 = 105 > 100, so x
        // and y shrink by 0.05 and the text is measured again.
        while ((estimatedMeshBounds.extents.x * 2 - kSensibility) > Width || (estimatedMeshBounds.extents.y * 2 - kSensibility) > Height)
        {
            _resizableText.scale = new Vector3(_resizableText.scale.x - kRescaleSteps, _resizableText.scale.y - kRescaleSteps, _resizableText.scale.z);
            estimatedMeshBounds = _resizableText.GetEstimatedMeshBoundsForString(_resizableText.text);
        }

        // The mesh is rebuilt only when the fitted scale differs from the scale before this call.
        if(_resizableText.scale != previousScale)
        {
            _resizableText.Commit();
        }
    }
}

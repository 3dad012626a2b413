using System;
using UnityEngine;

/// <summary>
/// Represent a Popup (generic type GenericPopup)
/// </summary>
public class GenericPopup : View
{
    /// <summary>
    /// Cached title Label
    /// </summary>
    public tk2dTextMesh LabelTitle;

    /// <summary>
    /// Cached text Label
    /// </summary>
    public tk2dTextMesh LabelText;

    /// <summary>
    /// Cached Layout
    /// </summary>
    public tk2dUILayout Layout;

    /// <summary>
    /// Cached Transform
    /// </summary>
    private Transform _cachedTransform;

    /// <summary>
    /// Cached autotext resizer
    /// </summary>
    private AutoTextResizer _cachedAutoTextResizer;

    /// <summary>
    /// Cached original min bounds
    /// </summary>
    private Vector3 _originalMinLayout;

    /// <summary>
    /// Cached original max bounds
    /// </summary>
    private Vector3 _originalMaxLayout;

    /// <summary>
    /// If the view was accepted
    /// </summary>
    protected bool _wasAccepted;

    /// <summary>
    /// Callback on acceptance
    /// </summary>
    public Action OnAccept = () => { };

    /// <summary>
    /// Callback on cancelling
    /// </summary>
    public Action OnCancel = () => { };

    /// <summary>
    /// PopUp Title
    /// </summary>
    public string Title
    {
        get 
        { 
            return LabelTitle.text; 
        }
        set 
        { 
            LabelTitle.text = value; 
        }
    }

    /// <summary>
    /// PopUp Text
    /// </summary>
    public string Text
    {
        get 
        { 
            return LabelText.text;
        }
        set 
        { 
            if (LabelText.text != value) 
            { 
                LabelText.text = value; 
            } 
        }
    }

    public override void Init(ViewManager menuManager)
    {
        base.Init(menuManager);

        // Popups are destroyed on close instead of deactivated, so each instance handles a single
        // Show/Close cycle.
        Cached = false;       
        // The original bounds are recorded once so FitText always shrinks from the designed size
        // rather than from a previous fit.
        _originalMinLayout = Layout.GetMinBounds();
        _originalMaxLayout = Layout.GetMaxBounds();
        // FitText depends on this resizer, so LabelText must carry an AutoTextResizer.
        _cachedAutoTextResizer = LabelText.GetComponent<AutoTextResizer>();
    }

    /// <summary>
    /// Fit the text and resize background according to its height
    /// </summary>
    public void FitText()
    {
        float fitHeight = _cachedAutoTextResizer.Height;
        float meshHeight = LabelText.GetEstimatedMeshBoundsForString(LabelText.text).size.y;
        // Half of the unused height is taken from each side. For example, with fitHeight 200 and
        // meshHeight 120, space is 40, and the layout shrinks by 40 at the bottom and 40 at the
        // top.
        float space = (fitHeight - meshHeight) / 2;

        // When the text fills or overflows the fit height, the bounds are left as they currently
        // are.
        if (space > 0)
        {
            Vector3 layoutMin = _originalMinLayout;
            Vector3 layoutMax = _originalMaxLayout;

            layoutMin.y += space;
            layoutMax.y -= space;

            Layout.SetBounds(layoutMin, layoutMax);
        }
    }

    /// <summary>
    /// The cached view transform
    /// </summary>
    public Transform CachedTransform
    {
        get 
        { 
            if (_cachedTransform == null) 
            { 
                _cachedTransform = transform; 
            } 
            return _cachedTransform; 
        }       
    }

    /// <summary>
    /// Called when the OK button is clicked
    /// </summary>
    public void OnOkClicked()
    {       
        // The flag must be set before Close, because Close reads it to choose between OnAccept and
        // OnCancel.
        _wasAccepted = true;
        Close();
    }

    /// <summary>
    /// Called when the Cancel button is clicked
    /// </summary>
    public void OnCancelClicked()
    {        
        Close();
    }

    /// <summary>
    /// Launch callbacks on close
    /// </summary>
    public override void Close()
    {
        // The callbacks run right after the close transition starts, not when it finishes.
        base.Close();

        // Exactly one of OnAccept or OnCancel runs per Close, and a null delegate is skipped.
        if (_wasAccepted && OnAccept != null) 
        {
            OnAccept.Invoke();
        }
        else if (!_wasAccepted && OnCancel != null) 
        {
            OnCancel.Invoke();
        }
    }
}

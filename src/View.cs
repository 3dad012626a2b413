using System;
using UnityEngine;

/// <summary>
/// Represent a View (Generic), e.g: Screen, Popup, HUD...
/// </summary>
public class View : MonoBehaviour
{
    /// <summary>
    /// Screen types enumeration
    /// </summary>
    public enum ViewTypes 
    {
        Screen,
        Popup,
    }

    /// <summary>
    /// View name
    /// </summary>
    public string Name;

    /// <summary>
    /// Type
    /// </summary>
    public ViewTypes Type;

    /// <summary>
    /// Delegate called when the view is about to close (not the end)
    /// </summary>
    public Action<View> OnClosing = (View _) => { };

    /// <summary>
    /// Delegate called when the view has been closed, finish animations...
    /// </summary>
    public Action<View> OnClosed = (View _) => { };

    /// <summary>
    /// Delegate called when the view has been showed, finish animations...
    /// </summary>
    public Action<View> OnShown = (View _) => { };

    /// <summary>
    /// Cached view manager
    /// </summary>
    protected ViewManager _viewManager;

    /// <summary>
    /// Cached GameObject
    /// </summary>
    private GameObject _viewGameObject;

    /// <summary>
    /// Cached Transform
    /// </summary>
    private Transform _viewTransform;

    /// <summary>
    /// Cached collider
    /// </summary>
    private Collider _collider;

    /// <summary>
    /// Reference to the transition for the show
    /// </summary>
    protected TransitionEffect _showTransition;

    /// <summary>
    /// Reference to the transition for hide
    /// </summary>
    protected TransitionEffect _closeTransition;

    /// <summary>
    /// Reference to the transition for recovery focus
    /// </summary>
    protected TransitionEffect _recoverFocusTransition;

    /// <summary>
    /// Reference to the transition for lost focus
    /// </summary>
    protected TransitionEffect _lostFocusTransition;

    /// <summary>
    /// Whether the view is deactivated (kept) instead of destroyed when closed
    /// </summary>
    public bool Cached = true;

    /// <summary>
    /// GameObject of the view
    /// </summary>
    public GameObject ViewGameObject
    {
        get
        {
            if (_viewGameObject == null) { _viewGameObject = gameObject; }
            return _viewGameObject;
        }
    }

    /// <summary>
    /// Transform of the view
    /// </summary>
    public Transform ViewTransform
    {
        get
        {
            if (_viewTransform == null) { _viewTransform = ViewGameObject.transform; }
            return _viewTransform;
        }
    }

    /// <summary>
    /// Initialize the view, set the reference to the manager, add the transitions...
    /// </summary>
    /// <param name="viewManager">The Manager</param>
    public virtual void Init(ViewManager viewManager)
    {
        // Close calls into the manager, so Init must run before any Close.
        _viewManager = viewManager;

        // To avoid to set the camera on each view of the inspector
        // we assume that the camera will be the same for all the UI managed by the UI manager
        var anchors = gameObject.GetComponentsInChildren<tk2dCameraAnchor>(true);
        for (int i = 0; i < anchors.Length; i++)
        {
            // Anchors that already have a camera keep it. Inactive children are included, so
            // hidden anchors get the camera too.
            if (anchors[i].AnchorCamera == null)
            {
                anchors[i].AnchorCamera = _viewManager.Camera;
            }
        }

        // create the collider if it doesn't exist
        CreateColliderIfNecessary();

        // If several transitions share a type, the last component found is the one used.
        var allTransitions = GetComponents<TransitionEffect>();
        foreach (var trans in allTransitions)
        {
            switch (trans.TransitionEffectType)
            {
                case TransitionEffect.TransitionType.Show:        _showTransition = trans;        break;
                case TransitionEffect.TransitionType.Close:       _closeTransition = trans;       break;
                case TransitionEffect.TransitionType.RecoverFocus:_recoverFocusTransition = trans;break;
                case TransitionEffect.TransitionType.LostFocus:   _lostFocusTransition = trans;   break;
            }
        }

        // The defaults are added after the scan, so all four transitions are non-null after Init,
        // which IsAnimating relies on.
        if (_showTransition == null)        
        { 
            _showTransition = gameObject.AddComponent<TransitionShow>();
            _showTransition.TransitionEffectType = TransitionEffect.TransitionType.Show;
        }
        if (_closeTransition == null)       
        { 
            _closeTransition = gameObject.AddComponent<TransitionHide>();
            _closeTransition.TransitionEffectType = TransitionEffect.TransitionType.Close;
        }
        if (_recoverFocusTransition == null) 
        { 
            // Screens don't need this
            if (Type == ViewTypes.Screen) 
            { 
                // Screens get a no-op transition for focus changes, while popups hide on lost
                // focus and replay a show on recovery.
                _recoverFocusTransition = this.gameObject.AddComponent<TransitionNone>();
            }
            else
            {
                _recoverFocusTransition = this.gameObject.AddComponent<TransitionShow>();
                _recoverFocusTransition.TransitionEffectType = TransitionEffect.TransitionType.RecoverFocus;
            }
        }
        if (_lostFocusTransition == null)   
        {
            // Screens don't need this
            if (Type == ViewTypes.Screen) 
            { 
                _lostFocusTransition = this.gameObject.AddComponent<TransitionNone>(); 
            }
            else
            {
                _lostFocusTransition = this.gameObject.AddComponent<TransitionHide>();
                _lostFocusTransition.TransitionEffectType = TransitionEffect.TransitionType.LostFocus;
            }
        }
    }

    /// <summary>
    /// Lost focus of the view
    /// </summary>
    public void LoseFocus()
    {
        // The hook runs before the transition starts, and no completion callback is passed.
        OnLostFocus();

        if (_lostFocusTransition != null) 
        { 
            _lostFocusTransition.StartEffect(null); 
        }
    }

    /// <summary>
    /// Recover focus of the view
    /// </summary>
    public void RecoverFocus()
    {
        OnRecoverFocus();

        if (_recoverFocusTransition != null) 
        { 
            _recoverFocusTransition.StartEffect(null); 
        }
    }

    /// <summary>
    /// Whether at least one of the animations is still running
    /// </summary>
    public bool IsAnimating 
    { 
        // This has no null checks, so it is only valid after Init.
        get { return _showTransition.IsAnimating || _closeTransition.IsAnimating || _recoverFocusTransition.IsAnimating  || _lostFocusTransition.IsAnimating; }
    }

    /// <summary>
    /// Callback for the view show
    /// </summary>
    protected virtual void OnShow()
    {       
    }

    /// <summary>
    /// Callback for the view lost focus
    /// </summary>
    protected virtual void OnLostFocus()
    {
    }

    /// <summary>
    /// Callback for the view recovers focus
    /// </summary>
    protected virtual void OnRecoverFocus()
    {       
    }   

    /// <summary>
    /// Callback on back
    /// </summary>
    public virtual void OnBack()
    {
        // Overrides can change or suppress the default back behaviour of closing.
        Close();
    }

    /// <summary>
    /// Show the view, using the show transition
    /// </summary>
    public void Show()
    {        
        if (_showTransition != null)
        {        
            _showTransition.StartEffect(ShowEnd);
        }
        else 
        {
            ShowEnd();
        }

        // OnShow normally runs before OnShown, which waits for the transition to end. Without a
        // show transition, OnShown fires first.
        OnShow();
    }

    private void ShowEnd()
    {
        if (OnShown != null) 
        {
            OnShown(this);
        }
    }

    /// <summary>
    /// Close the view, using the close transition
    /// </summary>
    public virtual void Close()
    {
        // The manager may refuse the close, in which case neither OnClosing nor the transition
        // runs.
        if (_viewManager.RequestClose(this))
        {
            // OnClosing fires before the animation, and OnClosed fires only once it ends.
            OnClosing(this);

            if (_closeTransition != null)
            {
                _closeTransition.StartEffect(CloseEnd);
            }
            else 
            {
                CloseEnd();
            }
        }      
    }

    private void CloseEnd()
    {
        // OnClosed runs while the object is still active, so handlers can still read its state.
        if (OnClosed != null) 
        {
            OnClosed(this);
        }

        // Cached views are deactivated for reuse, while uncached ones are destroyed along with
        // their whole GameObject.
        if (Cached) 
        {
            gameObject.SetActive(false);
        }
        else 
        {
            Destroy(ViewGameObject);
        }
    }

    /// <summary>
    /// Create a collider if there is none already
    /// </summary>
    protected void CreateColliderIfNecessary()
    {
        if (_collider == null) 
        {           
            _collider = GetComponent<Collider>();
            if (_collider == null) 
            {
                // The bounds start as a zero-size box at the view position, so that point is
                // always inside the collider.
                var bounds = new Bounds(transform.position, Vector3.zero);
                var sprites = GetComponentsInChildren<tk2dBaseSprite>();
                // compute a combined bounds 
                foreach (var sprite in sprites) 
                {                    
                    // Only active child sprites are included, and each one must have a Renderer.
                    bounds.Encapsulate(sprite.GetComponent<Renderer>().bounds);
                }

                // The box has zero depth. Its center is made relative to the view position and
                // shifted forward by half the depth of the combined bounds. For example, with
                // bounds center z 0, extents z 1 and view z 0, the center z becomes 1.
                _collider = ViewGameObject.AddComponent<BoxCollider>();
                ((BoxCollider)_collider).size = new Vector3(bounds.size.x, bounds.size.y, 0);
                ((BoxCollider)_collider).center = new Vector3(bounds.center.x - ViewTransform.position.x,
                                                              bounds.center.y - ViewTransform.position.y,
                                                              bounds.center.z - ViewTransform.position.z + bounds.extents.z); // move forward half width
            }
        }
    }
}

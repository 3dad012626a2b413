using UnityEngine;

internal class HudMover : MonoBehaviour
{
    private Vector3 _originalLocalPosition;

    private Transform _cachedTransform;

    private Bounds _boundsToCheck;

    private float _threshold = 10f;

    /// <summary>
    /// Initializes starting position.
    /// </summary>
    private void Start() {
        _cachedTransform = transform;
        _originalLocalPosition = _cachedTransform.localPosition;
        // Computed once, so later sprite changes are not covered.
        _boundsToCheck = GetBound();
    }

    /// <summary>
    /// Manages the position of the TopBar each frame.
    /// </summary>
    private void Update() {
        // The bar stays wherever it is while paused or after the level ends.
        if (LevelManager.Instance.Paused || LevelManager.Instance.CurrentState == LevelManager.GameLogicStates.Ended) {
            return;
        }

        if (MustMove()) {
            var pos = Input.mousePosition;
            var newPos = _cachedTransform.InverseTransformPoint(LevelManager.Instance.UICamera.ScreenToWorldPoint(pos));
            // The transform may already be displaced, so add that back to express the point
            // relative to the original position.
            newPos += (_cachedTransform.localPosition - _originalLocalPosition);
            // Puts the bar _threshold (10) units above the touch.
            float newY = _originalLocalPosition.y + newPos.y + _threshold;
            _cachedTransform.localPosition = new Vector3(_originalLocalPosition.x, newY, _originalLocalPosition.z);
        } else if (_cachedTransform.localPosition != _originalLocalPosition &&
                   GameFlowManager.Instance.CurrentState != GameFlowManager.GameFlowStates.LoadingMenus) {
            // The bar is not snapped back while menus are loading.
            _cachedTransform.localPosition = _originalLocalPosition;
        }
    }

    /// <summary>
    /// Checks if the TopBar has to move.
    /// </summary>
    /// <returns>True if the TopBar must move, false otherwise</returns>
    private bool MustMove() {
        if (Input.GetMouseButton(0) && LevelManager.Instance.CurrentState == LevelManager.GameLogicStates.Playing) {
            var pos = Input.mousePosition;
            var newPos = _cachedTransform.InverseTransformPoint(LevelManager.Instance.UICamera.ScreenToWorldPoint(pos));
            newPos.z = 0f; // Z is not relevant
            newPos += (_cachedTransform.localPosition - _originalLocalPosition);
            return _boundsToCheck.Contains(newPos);
        }
        return false;
    }

    /// <summary>
    /// Returns the bounding rectangle of all the Sprites in the TopBar plus a threshold area
    /// that stretches from the TopBar up (for mouse detection).
    /// </summary>
    /// <returns>The bounding rectangle of the TopBar</returns>
    public Bounds GetBound() {
        // Starts at the bar's own position with zero size, so that point is included even with no
        // sprites.
        var bounds = new Bounds(_cachedTransform.localPosition, Vector3.zero);

        var components = GetComponentsInChildren<tk2dBaseSprite>();
        foreach (tk2dBaseSprite component in components) {
            bounds.Encapsulate(component.GetBounds());
        }

        var center = bounds.center;
        // Reaches 100 above the centre and _threshold below. Sprites spanning y −5..5 around
        // centre 0 give −10..100.
        bounds.Encapsulate(new Vector3(center.x, center.y + 100f, center.z));
        bounds.Encapsulate(new Vector3(center.x, center.y - _threshold, center.z));

        // Centre z and depth are 0, so Contains matches only points with z set to 0, as MustMove
        // does.
        return new Bounds(
            new Vector3(bounds.center.x, bounds.center.y),
            new Vector3(bounds.size.x, bounds.size.y)
        );
    }
}

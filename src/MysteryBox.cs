/*
 * A Boov that, when foomped, sets MysteryBoxGrabbed and recycles itself. It then spawns a
 * FreeMysteryBox that travels from the box's on-screen spot to the HUD's mystery-gift position. On
 * arrival the free box gets a looping effect and is reparented there. It reports itself as an
 * obstacle and skips sprite updates.
 */
using UnityEngine;

public class MysteryBox : Boov 
{
    public GameObject BoxSpriteObject;
    public float OverHudDistance = 150;

    protected override void Start()
    {
        base.Start();
        // The grab flag is cleared when the box starts, and Foomp sets it.
        LevelManager.Instance.MysteryBoxGrabbed = false;
    }

    public override void Foomp()
    {
        LevelManager.Instance.MysteryBoxGrabbed = true;
        LevelManager.Instance.RecycleObject(this);
        FXHelper.Instance.PlayInstantEffect("BabyBoovRelease", CachedTransform.position, CachedTransform.rotation);
        FreeObject box = LevelManager.Instance.GetOrCreateLevelObject("FreeMysteryBox") as FreeObject;
        box.CachedTransform.parent = LevelManager.Instance.LevelObjectsParent;
        box.CachedTransform.localScale = Vector3.one;
        box.CachedTransform.localPosition = Vector3.zero;

        // The world position goes through screen coordinates from the game camera to the UI
        // camera, so the free box appears where the box was seen.
        Vector3 screenPos = LevelManager.Instance.GameCamera.WorldToScreenPoint(_cachedTransform.position);
        Vector3 worldPos = LevelManager.Instance.UICamera.ScreenToWorldPoint(screenPos);

        Vector3 goalsZ = LevelManager.Instance.GoalContainer.GoalsParent.transform.position;

        _goalPosition = GameHUD.Instance.MysteryGiftPosition.position;
        // Dividing by the world x scale gives a local scale with a world size of about 1 under the
        // same parent. For example, a local 2 under a parent of 0.5 has a lossy scale of 1 and a
        // start scale of 2.
        _goalStartScale = _cachedTransform.localScale / _cachedTransform.lossyScale.x;
        _goalFinalScale = new Vector3(40, 40, 1);
        _cachedTransform.localScale = _goalStartScale;
        box.CachedTransform.localScale = _goalStartScale;
        // The z is set 100 less than the goals' z.
        _cachedTransform.position = new Vector3(worldPos.x, worldPos.y, goalsZ.z - 100);

        box.ShouldGoToGoal = true;
        box.StayAtGoalPosition = true;
        box.GoalPosition = _goalPosition;
        box.GoalStartScale = _goalStartScale;
        box.GoalFinalScale = _goalFinalScale;

        // The free box sits 2 units lower in z than this object.
        box.CachedTransform.position = _cachedTransform.position + new Vector3(0, 0, -2);

        Transform currentBox = BoxSpriteObject.transform;

        box.TransformFreeLevelObject.localPosition = currentBox.localPosition;
        box.TransformFreeLevelObject.rotation = currentBox.rotation;

        // This runs when the box arrives: the loop effect is attached, then the box is parented
        // under the HUD gift position at zero offset.
        box.OnArrivedToGoal = delegate 
        {
            FXHelper.Effect mysteryLoop = FXHelper.Instance.GetOrCreateEffect("MysteryBoxLoop");
            mysteryLoop.CachedTransform.parent = box.CachedTransform;
            mysteryLoop.CachedTransform.localPosition = Vector3.zero;
            mysteryLoop.Fx.Play();

            box.CachedTransform.parent = GameHUD.Instance.MysteryGiftPosition;
            box.CachedTransform.localPosition = Vector3.zero;
        };
    }

    public override void UpdateSprite()
    {
       
    }
    
    /// <summary>
    /// The object is always reported as an obstacle.
    /// </summary>
    public override bool IsObstacle()
    {
        return true;
    }
}

/*
 * Scales a tk2dSprite to fit within MaxSize each time its sprite changes. Awake hooks ResizeSprite
 * to SpriteChanged, and ResizeSprite detaches itself while it writes the scale and reattaches
 * afterwards.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSprite))]
public class AutoResizeSprite : MonoBehaviour
{
    private tk2dSprite _cachedSprite;
    public Vector2 MaxSize;
    public bool KeepRatio = true;

    private void Awake()
    {
        _cachedSprite = gameObject.GetComponent<tk2dSprite>();
        _cachedSprite.SpriteChanged += ResizeSprite;
    }

    private void ResizeSprite(tk2dBaseSprite newSprite)
    {
        _cachedSprite.SpriteChanged -= ResizeSprite;

        // Applying the scale to both sprites to get the new object's untrimmed bounds.
        var defaultScale = Vector3.one;
        _cachedSprite.scale = defaultScale;
        newSprite.scale = defaultScale;

        var objectBounds = newSprite.GetUntrimmedBounds();
        var objectSize = objectBounds.size;

        // This is the factor on each axis that would stretch the unscaled size to MaxSize. For
        // example, MaxSize (100,50) over a size of (200,200) gives (0.5,0.25,1).
        var boundsToAdjust = new Vector3(MaxSize.x / objectSize.x, MaxSize.y / objectSize.y, 1);

        if (KeepRatio)
        {
            // Both axes take the smaller factor, so (0.5,0.25) becomes (0.25,0.25) and the sprite
            // fits inside both limits.
            if (boundsToAdjust.x < boundsToAdjust.y) { boundsToAdjust.y = boundsToAdjust.x; }
            else { boundsToAdjust.x = boundsToAdjust.y; }
        }

        // Applying the final sprite scale.
        newSprite.scale = boundsToAdjust;

        _cachedSprite.SpriteChanged += ResizeSprite;
    }
}

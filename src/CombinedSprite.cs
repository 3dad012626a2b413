/*
 * Applies one Color to every tk2d sprite under this object, inactive ones included, using the list
 * collected once in Awake. The component also runs in edit mode. Update pushes the color only when
 * it differs from the last value pushed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CombinedSprite : MonoBehaviour {
    public Color Color = Color.white;
    private Color _cachedColor;
    private tk2dBaseSprite[] _cachedSprites;
    private Transform _cachedTransform;

    public Transform CachedTransform {
        get {
            return this._cachedTransform;
        }
    }

    void Awake() {
        this._cachedColor = this.Color;
        this._cachedTransform = this.gameObject.transform;
        // Sprites added under this object after Awake are not in the list and keep their own
        // color.
        this._cachedSprites = this.gameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
    }

    void Update() {
        if (this._cachedColor != this.Color) {
            this.UpdateColor();
            this._cachedColor = this.Color;
        }
    }

    public void UpdateColor() {
        for (int i = 0; i < this._cachedSprites.Length; ++i) {
            this._cachedSprites[i].color = this.Color;
        }
    }
}

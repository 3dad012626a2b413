/*
 * Displays one carousel entry made of an icon, a name label and an optional lock marker, and
 * lazily caches its name object and its own transform. Subclasses override IsUnlocked and
 * GetDescriptionText. UpdateLockIcon reads IsUnlocked to tint the icon and to toggle the lock
 * marker. It runs once in Awake, so callers must call it again whenever the unlock state changes.
 */
using UnityEngine;

public class CarouselItem : MonoBehaviour {
    public tk2dBaseSprite Icon;
    public tk2dTextMesh Name;
    public tk2dBaseSprite LockIcon;
    public bool ShowLockIcon = false;

    public GameObject CachedNameGameObject {
        get {
            if (this._cachedNameGameObject == null) {
                this._cachedNameGameObject = this.Name.gameObject;
            }
            return this._cachedNameGameObject;
        }
    }

    public Transform CachedTransform {
        get {
            if (this._cachedTransform == null) {
                this._cachedTransform = this.transform;
            }
            return this._cachedTransform;
        }
    }

    public virtual bool IsUnlocked() {
        return true;
    }

    public virtual string GetDescriptionText() {
        return string.Empty;
    }

    void Awake() {
        this.UpdateLockIcon();
    }

    public void UpdateLockIcon() {
        // The marker is shown only when the item is locked and ShowLockIcon is also set. A locked
        // item with ShowLockIcon off gets the tint but no marker.
        if (!this.IsUnlocked() && this.ShowLockIcon == true) {
            this.LockIcon.gameObject.SetActive(true);
        } else {
            this.LockIcon.gameObject.SetActive(false);
        }

        if (this.IsUnlocked() == false) {
            this.Icon.color = new Color(0.478431374f, 0.64705884f, 0.7372549f);
        } else {
            this.Icon.color = Color.white;
        }
    }

    private GameObject _cachedNameGameObject;

    private Transform _cachedTransform;
}

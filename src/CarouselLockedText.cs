/*
 * Shows the locked text in two stages. The pole animation runs first, and its callbacks start the
 * text easing in once the pole is fully shown and start it easing out as soon as the pole begins
 * leaving. EaseIn reactivates the object before animating, and Hide is passed straight to both
 * animators.
 */
using UnityEngine;

public class CarouselLockedText : MonoBehaviour {
    public tk2dClippedSprite PoleFill;
    public tk2dClippedSprite PoleStroke;
    public tk2dClippedSprite CircleFill;
    public tk2dClippedSprite CircleStroke;
    public tk2dTextMesh LockedTextMesh;
    public EaseInEaseOutAnimator PoleAnimator;
    public EaseInEaseOutAnimator TextAnimator;

    public GameObject CachedGameObject {
        get;
        private set;
    }

    void Awake() {
        this.CachedGameObject = this.gameObject;
        this.PoleAnimator.OnShown = EaseInText;
        this.PoleAnimator.OnEasingOut = EaseOutText;
    }

    private void EaseInText() {
        this.TextAnimator.EaseIn();
    }

    private void EaseOutText() {
        this.TextAnimator.EaseOut();
    }

    /// <summary>
    /// Detaches the callbacks set in Awake so the pole animator no longer refers to this component.
    /// </summary>
    void OnDestroy() {
        this.PoleAnimator.OnShown = null;
        this.PoleAnimator.OnEasingOut = null;
    }

    public void EaseIn() {
        this.CachedGameObject.SetActive(true);
        this.PoleAnimator.EaseIn();
    }

    public void EaseOut() {
        this.PoleAnimator.EaseOut();
    }

    public void Hide() {
        PoleAnimator.Hide();
        TextAnimator.Hide();
    }
}

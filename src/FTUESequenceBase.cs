/*
 * Places and animates a tutorial hand sprite over the UI and manages a reusable text banner for
 * the sequences built on this class. The hand is loaded on first use and then reused. Each hand
 * method sets the sprite and rotation, then passes a looping coroutine to StartHandCoroutine,
 * which stops the previous one so that a single animation moves the hand. DestroyHand removes the
 * hand and stops that animation. Hand animations advance on unscaled, clamped frame time, so they
 * keep playing while the time scale is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class FTUESequenceBase : MonoBehaviour
{
    private GameObject _hand;
    private Transform _handCachedTransform;
    private tk2dBaseSprite _handCachedSprite;
    protected GenericFTUEBanner _genericBanner;
    /// <summary>
    /// The running hand animation, kept so that a new animation or DestroyHand can stop it.
    /// </summary>
    private IEnumerator _handCoroutine;

    private const float _kHandPointDuration = 0.4f;
    private const float _kHandClickDuration = 0.2f;
    private const float _kHandStayAfterClickDuration = 0.2f;

    private const float _kHandSlideDuration = 1f;
    private const float _kHandSlideReturningDuration = 0.4f;
    private const float _kHandSlideListSpeed = 300f;

    /// <summary>
    /// The banner is requested from BannerManager only while no reference is held; later calls just
    /// change its text. The offset is added to the current local position, so repeated calls stack
    /// until the banner's OnEnable restores its recorded position.
    /// </summary>
    protected virtual GenericFTUEBanner ShowGenericBanner(string title, string description, float offset = 0)
    {
        if (_genericBanner == null)
        {
            _genericBanner = BannerManager.Instance.ShowBanner("GenericFTUEBanner").GetComponent<GenericFTUEBanner>();
        }

        _genericBanner.Title = title;
        _genericBanner.Description = description;
        _genericBanner.transform.localPosition += new Vector3(0, offset, 0);

        return _genericBanner;
    }

    protected virtual void HideGenericBanner()
    {
        BannerManager.Instance.HideBanner("GenericFTUEBanner");
    }

    private void CreateHand()
    {
        if (_hand == null)
        {
            // Loaded only when no hand exists, so every hand method can call this unconditionally.
            _hand = Instantiate(Resources.Load("HandUI", typeof(GameObject))) as GameObject;
            _handCachedTransform = _hand.transform;
            _handCachedSprite = _hand.GetComponent<tk2dBaseSprite>();
        }
    }

    protected Vector3 GetPositionInUICoordinates(LevelObject levelObject)
    {
        // World point to screen through the game camera, then screen to world through the UI
        // camera. The screen point's z, its depth from the game camera, is used as the UI camera
        // distance.
        Vector3 screenPosition = LevelManager.Instance.GameCamera.WorldToScreenPoint(levelObject.CachedTransform.position);
        return LevelManager.Instance.UICamera.ScreenToWorldPoint(screenPosition);
    }

    protected void DestroyHand()
    {
        if (_hand == null)
        {
            return;
        }

        Destroy(_hand);

        _hand = null;
        _handCachedSprite = null;
        _handCachedTransform = null;

        // Left running, the coroutine would keep writing through the now-null cached transform on
        // the next frame.
        StopHandCoroutine();
    }

    private void StopHandCoroutine()
    {
        if (_handCoroutine != null)
        {
            StopCoroutine(_handCoroutine);
            _handCoroutine = null;
        }
    }

    private void StartHandCoroutine(IEnumerator enumerator)
    {
        // Stopping first keeps two animations from both setting the hand's position every frame.
        StopHandCoroutine();

        _handCoroutine = enumerator;

        StartCoroutine(enumerator);
    }

    protected void SlideHand(Vector3 start, Vector3 end, float handRotation)
    {
        CreateHand();

        _handCachedSprite.SetSprite("TutorialHand2");
        _handCachedTransform.rotation = Quaternion.Euler(0, 0, handRotation);
        StartHandCoroutine(CoroutineSlideHand(start, end));
    }

    private IEnumerator CoroutineSlideHand(Vector3 start, Vector3 end)
    {
        // The dominant axis picks the return arc: a mostly horizontal slide comes back along the
        // lower half of an ellipse, and a mostly vertical one along its right half.
        bool slidingOnXAxis = Mathf.Abs(start.x - end.x) > Mathf.Abs(start.y - end.y);

        // Example, a slide from (0,0) to (300,0): halfWidth 150, halfHeight 300 / 3 = 100, center
        // (150, 0). The hand dips to y = −100 halfway back and meets y = 0 at both ends.
        float halfWidth = Mathf.Abs(end.x - start.x) / 2f;
        float halfHeight = Mathf.Abs(end.x - start.x) / 3f;
        float xCenter = Mathf.Min(start.x, end.x) + halfWidth;
        float yCenter = Mathf.Min(start.y, end.y);

        if (!slidingOnXAxis)
        {
            // Vertical slides swap the roles: the ellipse spans the y distance and bulges right by
            // a third of it.
            halfHeight = Mathf.Abs(end.y - start.y) / 2f;
            halfWidth = Mathf.Abs(end.y - start.y) / 3f;
            xCenter = Mathf.Min(start.x, end.x);
            yCenter = Mathf.Min(start.y, end.y) + halfHeight;
        }

        while (true)
        {
            float elapsedTime = 0;
            while (elapsedTime < _kHandSlideDuration)
            {
                // Capping at maximumDeltaTime stops one long frame from skipping most of the
                // slide; Lerp clamps t, so the last frame lands exactly on end.
                elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

                _handCachedTransform.position = Vector3.Lerp(start, end, elapsedTime / _kHandSlideDuration);

                yield return null;
            }

            // WaitForSecondsRealtime uses unscaled time, like the loops here, so this pause also
            // runs while paused; 0.2 × 2.5 = 0.5 s.
            yield return new WaitForSecondsRealtime(_kHandStayAfterClickDuration * 2.5f);

            float xPosition = 0.0f;
            float yPosition = 0.0f;

            elapsedTime = 0;
            while (elapsedTime < _kHandSlideReturningDuration)
            {
                elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

                // One coordinate runs linearly from end back to start and the other is read off
                // the ellipse; z is fixed at −0.1 instead of taken from the points.
                if (slidingOnXAxis)
                {
                    xPosition = Mathf.Lerp(end.x, start.x, elapsedTime / _kHandSlideReturningDuration);
                    yPosition = SolveElipseEquationForY(xPosition, xCenter, yCenter, halfWidth, halfHeight);
                }
                else
                {
                    yPosition = Mathf.Lerp(end.y, start.y, elapsedTime / _kHandSlideReturningDuration);
                    xPosition = SolveElipseEquationForX(yPosition, xCenter, yCenter, halfWidth, halfHeight);
                }

                _handCachedTransform.position = new Vector3(xPosition, yPosition, -0.1f);

                yield return null;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Solves (x−xc)²/a² + (y−yc)²/b² = 1 for x, keeping the positive root, which is the ellipse's
    /// right half. When y lies on or beyond its vertical extent the root term is not positive and
    /// xCenter is returned.
    /// </summary>
    protected static float SolveElipseEquationForX(float y, float xCenter, float yCenter, float halfWidth, float halfHeight)
    {
        float squareRootMember = halfWidth * halfWidth * (-(y - yCenter) * (y - yCenter) / (halfHeight * halfHeight) + 1);

        float x = xCenter;
        if (squareRootMember > 0)
        {
            x += Mathf.Sqrt(squareRootMember);
        }

        return x;
    }

    /// <summary>
    /// Same ellipse solved for y with the negative root, so the arc runs below the center line.
    /// Example: a 150, b 100, center (150, 0), x 225 gives 100²·(1 − 0.25) = 7500, so y ≈ −86.6.
    /// </summary>
    protected static float SolveElipseEquationForY(float x, float xCenter, float yCenter, float halfWidth, float halfHeight)
    {
        float squareRootMember = halfHeight * halfHeight * (-(x - xCenter) * (x - xCenter) / (halfWidth * halfWidth) + 1);

        float y = yCenter;
        if (squareRootMember > 0)
        {
            y += -Mathf.Sqrt(squareRootMember);
        }

        return y;
    }

    protected void SlideHandList(List<Vector3> Points, float handRotation)
    {
        CreateHand();

        _handCachedSprite.SetSprite("TutorialHand2");
        _handCachedTransform.rotation = Quaternion.Euler(0, 0, handRotation);
        StartHandCoroutine(CoroutineSlideHandList(Points));
    }

    /// <summary>
    /// Walks the hand through the points in order at constant speed, pauses one slide duration,
    /// snaps back to the first point and repeats. With a single point no segment is walked and the
    /// hand just sits on it.
    /// </summary>
    private IEnumerator CoroutineSlideHandList(List<Vector3> Points)
    {
        Vector3 start = Vector3.zero;
        Vector3 end = Vector3.zero;
        float dist = 0;

        while (true)
        {
            for (int i = 0; i < Points.Count - 1; i++)
            {
                start = Points[i];
                end = Points[i + 1];
                dist = Vector3.Distance(start, end);

                float ratio = 0;
                while (ratio < 1)
                {
                    _handCachedTransform.position = Vector3.Lerp(start, end, ratio);
                    yield return null;

                    // Progress per frame is distance covered over segment length: at 300 units per
                    // second a 150-unit segment takes 0.5 s.
                    ratio += _kHandSlideListSpeed * Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime) / dist;
                }
            }

            if (Points.Count > 1)
            {
                yield return new WaitForSecondsRealtime(_kHandSlideDuration);
            }
            else
            {
                yield return null;
            }

            if (_handCachedTransform != null)
            {
                _handCachedTransform.position = Points[0];
            }
        }
    }

    protected void ShowPointAndClickHand(Vector3 positionToPoint, float rotationAngle)
    {
        CreateHand();
        _handCachedSprite.SetSprite("TutorialHand2");
        _handCachedTransform.rotation = Quaternion.Euler(0, 0, rotationAngle);

        StartHandCoroutine(CoroutinePointAndClick(positionToPoint, rotationAngle));
    }

    protected void ShowPointHand(Vector3 positionToPoint, float rotationAngle)
    {
        CreateHand();
        _handCachedSprite.SetSprite("TutorialHand2");
        _handCachedTransform.rotation = Quaternion.Euler(0, 0, rotationAngle);

        StartHandCoroutine(CoroutinePoint(positionToPoint, rotationAngle));
    }

    /// <summary>
    /// Loops a pointing move: the hand starts 70 units from the target in the direction of
    /// rotationAngle and slides onto it in 0.4 s, then rests 0.5 s. At the 315° used by the stepped
    /// sequences the start offset is about (49.5, −49.5). The z of −2 × 70 equals the end's −140,
    /// so depth stays constant in front of the target.
    /// </summary>
    private IEnumerator CoroutinePoint(Vector3 positionToPoint, float rotationAngle)
    {
        while (true)
        {
            Vector3 pointStartPosition = positionToPoint
                                 + new Vector3(Mathf.Cos(rotationAngle * Mathf.Deg2Rad), Mathf.Sin(rotationAngle * Mathf.Deg2Rad), -2) * 70;
            Vector3 pointEndPosition = positionToPoint + new Vector3(0, 0, -140);

            float elapsedTime = 0;
            while (elapsedTime < _kHandPointDuration)
            {
                elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

                _handCachedTransform.position = Vector3.Lerp(pointStartPosition, pointEndPosition, elapsedTime / _kHandPointDuration);
               
                yield return null;
            }
            
            elapsedTime = 0;
            while (elapsedTime < 0.5f)
            {
                elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

                yield return null;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same approach as CoroutinePoint, followed by a press: scale shrinks to 0.8 in 0.2 s, returns
    /// to 1 in 0.2 s and holds for 0.2 s. Ending at scale 1 makes each cycle start at full size.
    /// </summary>
    private IEnumerator CoroutinePointAndClick(Vector3 positionToPoint, float rotationAngle)
    {
        while (true)
        {
            Vector3 pointStartPosition = positionToPoint
                                 + new Vector3(Mathf.Cos(rotationAngle * Mathf.Deg2Rad), Mathf.Sin(rotationAngle * Mathf.Deg2Rad), -2) * 70;
            Vector3 pointEndPosition = positionToPoint + new Vector3(0, 0, -140);

            float elapsedTime = 0;
            while (elapsedTime < _kHandPointDuration)
            {
                elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

                _handCachedTransform.position = Vector3.Lerp(pointStartPosition, pointEndPosition, elapsedTime / _kHandPointDuration);

                yield return null;
            }

            elapsedTime = 0;
            Vector3 clickStartScale = Vector3.one;
            Vector3 clickEndScale = clickStartScale * 0.8f;
            while (elapsedTime < _kHandClickDuration)
            {
                elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

                _handCachedTransform.localScale = Vector3.Lerp(clickStartScale, clickEndScale, elapsedTime / _kHandClickDuration);

                yield return null;
            }

            elapsedTime = 0;
            while (elapsedTime < _kHandStayAfterClickDuration)
            {
                elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

                _handCachedTransform.localScale = Vector3.Lerp(clickEndScale, clickStartScale, elapsedTime / _kHandStayAfterClickDuration);

                yield return null;
            }

            elapsedTime = 0;
            while (elapsedTime < _kHandStayAfterClickDuration)
            {
                elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);

                yield return null;
            }
            yield return null;
        }
    }
}

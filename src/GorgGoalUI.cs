/*
 * Shows a goal for clearing Gorg obstacles as a bar of the Gorgs' remaining health, plus the
 * goal's target count. The Gorg list is built by scanning the level objects, and only during a
 * Gorg battle. HasProgressChanged sums their HP, so any damage triggers the base class refresh.
 * UpdateProgress averages their remaining-HP ratios into _ratio and starts a coroutine that
 * animates the bar clip, the percent text and the pulses toward it. The coroutine then tints the
 * bar and icon background from EmptyColor through HalfColor to FullColor. ResetGoalUI drops the
 * cached list so the next access scans again.
 */
using System.Collections.Generic;
using UnityEngine;

public class GorgGoalUI : GoalUI
{
    public tk2dSprite Icon;
    public tk2dClippedSprite ProgressBarFill;
    public tk2dSprite IconBackground;
    public tk2dTextMesh PercentText;
    public Color FullColor = Color.green;
    public Color HalfColor = Color.yellow;
    public Color EmptyColor = Color.red;

    private List<Gorg> _gorgs;
    private Bounds _bounds;
    private Renderer _cachedIconRenderer;
    private float _ratio;
    private bool _updatingProgressBar;
    public Bounds CachedBounds
    {
        get
        {
            // A zero x extent means not measured yet, so bounds that really are zero wide get
            // recomputed on every access.
            if (_bounds.extents.x == 0)
            {
                _bounds = BoundsHelper.GetRendererBoundsInChildren(CachedTransform, CachedTransform);
            }
            return _bounds;
        }
    }

    public Renderer CachedIconRenderer
    {
        get
        {
            if (_cachedIconRenderer == null)
            {
                _cachedIconRenderer = Icon.GetComponent<Renderer>();
            }
            return _cachedIconRenderer;
        }
    }

    public override void Init(GoalBase goal, BaseLevel level)
    {
        // The bar starts full before base.Init, because the first UpdateProgress animates from
        // this clip value.
        ProgressBarFill.clipTopRight = new Vector2(1.0f, 1.0f);
        base.Init(goal, level);
    }

    public override bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true)
    {
        var cleanObstaclesGoal = goalBase as ClearObstacles;
        if (cleanObstaclesGoal == null)
        {
            return false;
        }
        return cleanObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.Gorg;
    }

    public override float GetWidth()
    {
        return CachedBounds.extents.x * 2.0f;
    }

    public override Vector3 GetIconPosition()
    {
        return Icon.transform.position;
    }

    public override float GetHeight()
    {
        // Bounds start from the icon's bounds, so the height covers only the two renderers.
        Bounds bounds = CachedIconRenderer.bounds;
        bounds.Encapsulate(CachedCompletionTextMeshRenderer.bounds);
        return bounds.extents.y * 2.0f;
    }

    public override void InitUI()
    {
        if (Icon != null)
        {
            string spriteName = null;

            spriteName = (_goal as ClearObstacles).GetIconName(-1);

            if (spriteName != null)
            {
                Icon.SetSprite(spriteName);
            }
        }
    }

    private List<Gorg> Gorgs
    {
        get
        {
            // Outside a Gorg battle this returns null without caching. If the scan finds no Gorg,
            // _gorgs stays null and the scan repeats on every access.
            if (!LevelManager.Instance.IsGorgBattle)
            {
                return null;
            }
            if (_gorgs == null)
            {
                for (int i = 0; i < LevelManager.Instance.Objects.Count; i++)
                {
                    if (LevelManager.Instance.Objects[i] is Gorg)
                    {
                        if (_gorgs == null)
                        {
                            _gorgs = new List<Gorg>();
                        }
                        _gorgs.Add((Gorg)LevelManager.Instance.Objects[i]);
                    }
                }
            }
            return _gorgs;
        }
    }

    protected override bool HasProgressChanged()
    {
        // -1 stands for no Gorgs, so it differs from a real total of 0 HP once every Gorg is
        // defeated.
        int count = -1;
        if (Gorgs != null)
        {
            count = 0;
            for (int i = 0; i < Gorgs.Count; i++)
            {
                count += Gorgs[i].CachedDamageable.HP;
            }
        }
        if (_oldCount != count)
        {
            _oldCount = count;
            return true;
        }
        return false;
    }

    protected override void UpdateProgress()
    {
        // With no Gorgs the bar reads full, and the list is never empty when non-null, so the
        // division is safe from zero. For example, two Gorgs at 1.0 and 0.4 give _ratio 0.7.
        if (Gorgs == null)
        {
            _ratio = 1.0f;
        }
        else
        {
            _ratio = 0.0f;
            for (int i = 0; i < Gorgs.Count; i++)
            {
                _ratio += Gorgs[i].CachedDamageable.RemainingHPRatio;
            }
            _ratio /= Gorgs.Count;
        }

        int goalValue = _goal.GetCompletionValueForLevel(_level);
        if (CompletionTextMesh != null)
        {
            CompletionTextMesh.text = goalValue.ToString();
            // A target of 1 hides the number.
            CachedCompletionTextMeshRenderer.enabled = goalValue > 1;
        }
        // If an animation is already running, the new coroutine exits at once. The running one
        // reads _ratio every frame and at the end, so it still lands on the newest value.
        StartCoroutine(UpdateProgressBar());
    }

    public System.Collections.IEnumerator UpdateProgressBar()
    {
        if (_updatingProgressBar)
        {
            yield break;
        }
        _updatingProgressBar = true;

        // The animation starts from the bar's current clip, so it continues from wherever the last
        // one stopped.
        float oldRatio = ProgressBarFill.clipTopRight.x;
        float elapsedTime = 0.0f;
        int lastPercent = -1;

        while (elapsedTime <= 1.0f)
        {
            float ratio = Mathf.Lerp(oldRatio, _ratio, elapsedTime);
            ProgressBarFill.clipTopRight = new Vector2(ratio, 1.0f);
            int newPercent = (int)(ratio * 100.0f);
            if (lastPercent != newPercent)
            {
                if (PercentText != null)
                {
                    PercentText.text = string.Format("{0}%", newPercent);
                }
                for (int i = 0; i < _pulsers.Length; i++)
                {
                    _pulsers[i].Pulse();
                }
                lastPercent = newPercent;
            }
            yield return null;
            // Elapsed time grows by three times the unscaled frame time, so the sweep takes about
            // a third of a second, whatever the time scale.
            elapsedTime += 3.0f * Time.unscaledDeltaTime;
        }
        ProgressBarFill.clipTopRight = new Vector2(_ratio, 1.0f);
        int percentage = (int)(_ratio * 100.0f);
        // A small nonzero ratio is rounded up, so 0.004 gives 0 and then 1%, and a bar with health
        // left never reads 0%.
        if (percentage == 0 && _ratio > 0.0f)
        {
            percentage = 1;
        }
        if (PercentText != null)
        {
            PercentText.text = string.Format("{0}%", percentage);
        }
        Color color;
        // For example, 0.25 blends halfway from EmptyColor to HalfColor, and 0.75 blends halfway
        // from HalfColor to FullColor.
        if (_ratio < 0.5f)
        {
            color = Color.Lerp(EmptyColor, HalfColor, _ratio * 2.0f);
            ProgressBarFill.color = color;
            IconBackground.color = color;
        }
        else
        {
            color = Color.Lerp(HalfColor, FullColor, (_ratio - 0.5f) * 2.0f);
            ProgressBarFill.color = color;
            IconBackground.color = color;
        }

        _updatingProgressBar = false;
    }

    public override void ResetGoalUI()
    {
        _gorgs = null;
        base.ResetGoalUI();
    }
}

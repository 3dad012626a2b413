/*
 * Shows a floating score that grows to a size set by the score, eases to a smaller resting size
 * while drifting up, fades out, then recycles itself to the pool. Init needs the text mesh cached
 * in Awake, and Reset puts a pooled pop back to unit scale and its first color.
 */
using UnityEngine;

public class ScorePop : LevelObject
{
    public int MinScaleScore;
    public int MinScale = 350;
    public int MaxScale = 600;
    public int MaxScaleScore = 100000;
    public float TimeShown = 0.5f;
    public float LowestScore = 50f;
    public float HighestScore = 1000f;
    public Color LowerScoreColor = Color.blue;
    public Color HighestScoreColor = Color.red;

    private Color _cachedOriginalColor;
    tk2dTextMesh _cachedTextMesh;
    private Vector3 _peekLocalScale;
    private Vector3 _relaxLocalScale;
    private Vector3 _relaxPosition;
    private float _shownForTime = 0;
    private int _score;

    protected override void Awake()
    {
        base.Awake();
        _cachedTextMesh = (tk2dTextMesh)gameObject.GetComponent<tk2dTextMesh>();
    }

    public void Init(int score, Vector3 position)
    {
        _score = score;

        _cachedTextMesh.text = SellariaLocalization.Instance.GetFormattedInt(score);

        // The fraction divides by HighestScore alone: with the defaults, a score of 550 gives (550
        // - 50) / 1000 = 0.5, a color halfway between the two.
        _cachedTextMesh.color = Color.Lerp(LowerScoreColor, HighestScoreColor, Mathf.Clamp01((score - LowestScore) / HighestScore));
        // Cached after tinting so Reset can restore full alpha once the fade has run.
        _cachedOriginalColor = _cachedTextMesh.color;

        transform.position = position;
        transform.Translate(0, 0, -20, Space.Self);

        // Mathf.Lerp clamps its fraction to 0..1; with MinScaleScore 0, a score of 50000 gives
        // 0.5, so a peak scale of 475 and a resting scale of 356.25.
        _peekLocalScale = Vector3.one * Mathf.Lerp(MinScale, MaxScale, (float)(_score - MinScaleScore) / (MaxScaleScore - MinScaleScore));
        _relaxLocalScale = _peekLocalScale * 0.75f;

        _relaxPosition = transform.position;
        _relaxPosition.y += 0.25f;
    }

    public override void Reset()
    {
        base.Reset();

        _cachedTextMesh.color = _cachedOriginalColor;

        transform.localScale = Vector3.one;
        _peekLocalScale = Vector3.one;
        _relaxLocalScale = Vector3.one;

        _shownForTime = 0;
        _score = 0;
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = Vector3.Lerp(transform.position, _relaxPosition, 4 * Time.deltaTime);
        // Grows only before the hold timer starts; once within one unit of the peak it moves on,
        // and with the timer above zero it never grows again.
        if (_shownForTime == 0 && _peekLocalScale.x - transform.localScale.x >= 1f)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, _peekLocalScale, 1f - Mathf.Exp(-20 * Time.deltaTime));
        }
        else if (_shownForTime < TimeShown)
        {
            _shownForTime += Time.deltaTime;
            transform.localScale = Vector3.Lerp(transform.localScale, _relaxLocalScale, 4 * Time.deltaTime);
        }
        else if (_cachedTextMesh.color.a > 0)
        {
            // Alpha drops by 3 per second, so a fully opaque pop fades in about a third of a
            // second before the recycle branch runs.
            _cachedTextMesh.color = new Color(_cachedTextMesh.color.r, _cachedTextMesh.color.g, _cachedTextMesh.color.b, _cachedTextMesh.color.a - Time.deltaTime * 3);
        }
        else
        {
            LevelManager.Instance.RecycleObject(this);
        }
    }
}

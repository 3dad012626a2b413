/*
 * Sizes a sliced bar sprite and places a cursor at its end according to Ratio, in the editor as
 * well as in play. Update redraws only when Ratio differs from the clamped value last drawn.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class ProgressBar : MonoBehaviour {

    [Range(0.0f, 1.0f)]
    public float Ratio = 0.5f;

    public float MaxSize = 100f;
    public float MinSize = 0f;

    public GameObject Bar;
    public GameObject Cursor;

    private float _ratio = 0f;
    /// <summary>
    /// Null when the Bar's sprite is not a sliced sprite; in that case only the cursor moves.
    /// </summary>
    private tk2dSlicedSprite _barSlicedSprite;
    private Transform _barTransform;
    private Transform _cursorTransform;

    void Awake()
    {
        if (Bar != null)
        {
            _barTransform = Bar.transform;
            tk2dBaseSprite sprite = Bar.GetComponent<tk2dBaseSprite>();
            _barSlicedSprite = sprite as tk2dSlicedSprite;
        }

        if (Cursor != null)
        {
            _cursorTransform = Cursor.transform;
        }
    }
    
    // Use this for initialization
	void Start () 
    {
        UpdateVisual();
	}
	
	// Update is called once per frame
	void Update () 
    {
        bool bDoRefresh = false;

        if (_ratio != Ratio)
        {
            bDoRefresh = true;
        }


        if (bDoRefresh == true)
        {
            UpdateVisual();
        }
	}

    void UpdateVisual()
    {
        _ratio = Mathf.Clamp01(Ratio);

        if (_barSlicedSprite != null)
        {
            // Width grows linearly from MinSize to MaxSize. With 0, 100 and a ratio of 0.5, it is
            // 50.
            _barSlicedSprite.dimensions = new Vector2(MinSize + (_ratio * (MaxSize - MinSize)), _barSlicedSprite.dimensions.y);
        }

        if (_cursorTransform != null && _barTransform != null)
        {
            // The cursor sits one bar width to the right of the bar's position and keeps its own y
            // and z.
            _cursorTransform.position = new Vector3(_barTransform.position.x + (MinSize + (_ratio * (MaxSize - MinSize))), _cursorTransform.position.y, _cursorTransform.position.z);
        }
    }
}

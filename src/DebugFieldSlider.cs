/*
 * A horizontal slider that edits a float, int or bool field through reflection. While the mouse
 * button is held over its collider, the cursor's x position is mapped to a 0..1 ratio. A press
 * that starts near the handle grabs it, and the value then follows the cursor. A press elsewhere
 * moves the value one unit toward the cursor and then ignores the rest of that press. Each written
 * value goes through SetFieldValue, which converts it to the field's type and fires
 * OnChangedCallback. UpdateVisual runs every frame, so the bar and label also show changes made
 * elsewhere.
 */
using System.Reflection;
using UnityEngine;

public class DebugFieldSlider : DebugField
{
    public float MinValue { get; set; }
    public float MaxValue { get; set; }
    public bool RoundValueToInt { get; set; }

    public ProgressBar ProgressBar;
    public tk2dTextMesh LabelValue;
    public Camera UnityCamera;
    public Collider SliderCollider;

    private bool _sideTouched;
    private bool _grabbedCursor;

    void Awake()
    {
        MinValue = 0;
        MaxValue = 10;
        _sideTouched = false;
        // Starting as grabbed means that, until the first release, any press on the slider follows
        // the cursor.
        _grabbedCursor = true;
    }

    private void Update()
    {
        bool ignoreEvent = false;
        if (Input.GetMouseButton(0))
        {
            Vector3 screenCursor = Input.mousePosition;

            Vector3 worldCursor = UnityCamera.ScreenToWorldPoint(screenCursor);

            RaycastHit hit;
            if (Physics.Raycast(worldCursor, new Vector3(0f, 0f, 1f), out hit) && hit.collider == SliderCollider)
            {
                Vector3 cursorPositionTransformed = ProgressBar.Bar.transform.worldToLocalMatrix.MultiplyPoint(hit.point);
                // The hit point is converted into the bar's local space, then normalized between
                // MinSize and MaxSize and clamped to 0..1.
                float cursorRatio = Mathf.Clamp01((cursorPositionTransformed.x - ProgressBar.MinSize) / (ProgressBar.MaxSize - ProgressBar.MinSize));

                float wantedRatio;

                // After a side step, the rest of that press changes nothing.
                if (!_sideTouched)
                {
                    wantedRatio = ProgressBar.Ratio;
                    // Within 0.1 of the handle, the press grabs it; once grabbed, it keeps
                    // following even when the cursor moves far away.
                    if (_grabbedCursor || Mathf.Abs(cursorRatio - ProgressBar.Ratio) < 0.1f)
                    {
                        _grabbedCursor = true;
                        wantedRatio = cursorRatio;
                    }
                    else
                    {
                        ignoreEvent = true;
                        // Moves one unit: with Min 0, Max 10, ratio 0.3 and the cursor at 0.8, the
                        // ratio becomes 0.4, giving a value of 4.
                        wantedRatio = ProgressBar.Ratio + 1 / (MaxValue - MinValue) * Mathf.Sign(cursorRatio - ProgressBar.Ratio);
                    }

                    if (RoundValueToInt)
                    {
                        // Snaps to whole units: a ratio of 0.437 over a range of 10 becomes
                        // round(4.37)/10 = 0.4.
                        wantedRatio = Mathf.Round(wantedRatio * (MaxValue - MinValue)) / (MaxValue - MinValue);
                    }

                    wantedRatio = Mathf.Clamp01(wantedRatio);
                    // Values are written only when the row is bound to both a field and an
                    // instance.
                    if (_fieldInfo != null && _fieldInstance != null)
                    {
                        if (RoundValueToInt)
                        {
                            SetFieldValue(MinValue + Mathf.Round((wantedRatio * (MaxValue - MinValue))));
                        }
                        else
                        {
                            SetFieldValue(MinValue + wantedRatio * (MaxValue - MinValue));
                        }
                    }
                }
            }
        }
        else
        {
            _sideTouched = false;
            // Releasing the button clears both flags, so the next press is judged afresh.
            _grabbedCursor = false;
        }

        if (ignoreEvent)
        {
            // Set after the step, so the step happens once per press rather than every frame.
            _sideTouched = true;
        }


        UpdateVisual();
    }

    public override void UpdateVisual()
    {
        base.UpdateVisual();

        if (_fieldInfo != null && _fieldInstance != null && LabelValue != null)
        {
            LabelValue.text = _fieldInfo.GetValue(_fieldInstance).ToString();
            if (_fieldInfo.FieldType == typeof(float))
            {
                ProgressBar.Ratio = Mathf.Clamp01(((float)_fieldInfo.GetValue(_fieldInstance) - MinValue) / (MaxValue - MinValue));
            }
            else if (_fieldInfo.FieldType == typeof(int))
            {
                ProgressBar.Ratio = Mathf.Clamp01(((int)_fieldInfo.GetValue(_fieldInstance) - MinValue) / (MaxValue - MinValue));
            }
            else if (_fieldInfo.FieldType == typeof(bool))
            {
                // A bool shows as an empty or a full bar.
                ProgressBar.Ratio = Mathf.Clamp01((bool)_fieldInfo.GetValue(_fieldInstance) ? 1 : 0);
            }
        }
    }

    /// <summary>
    /// Float values are stored as given, int values rounded, and bool values true when they round
    /// to nonzero. Other field types are not written, but the callback still fires.
    /// </summary>
    private void SetFieldValue(float value)
    {
        if (_fieldInfo.FieldType == typeof(float))
        {
            _fieldInfo.SetValue(_fieldInstance, value);
        }
        else if (_fieldInfo.FieldType == typeof(int))
        {
            _fieldInfo.SetValue(_fieldInstance, Mathf.RoundToInt(value));
        }
        else if (_fieldInfo.FieldType == typeof(bool))
        {
            _fieldInfo.SetValue(_fieldInstance, (Mathf.RoundToInt(value) == 0 ? false : true));
        }

        if (OnChangedCallback != null)
        {
            OnChangedCallback(FieldInfo);
        }
    }
}

/*
 * Cycles the renderer's material through a list of texture offset and tiling frames. It advances
 * once more than TimePerFrame seconds have passed, and wraps from the last frame back to the
 * first.
 */
using UnityEngine;

public class UVSwitch : MonoBehaviour
{
    [System.Serializable]
    public class FrameInfo
    {
        public Vector2 Tilling;
        public Vector2 Offset;
    }
    public float TimePerFrame = 1.0f;

    private float _lastChange;
    private Material _material;
    private int _index;
    public FrameInfo[] Frames;

    private void Start()
    {
        _material = GetComponent<Renderer>().material;
        _index = 0;
        UpdateOffset();
    }

    private void UpdateOffset()
    {
        if (Frames == null || Frames.Length == 0)
        {
            return;
        }
        // The timer restarts when a frame is applied, so each frame lasts at least TimePerFrame.
        _lastChange = Time.time;
        _material.mainTextureOffset = Frames[_index].Offset;
        _material.mainTextureScale = Frames[_index].Tilling;
    }

    private void Update()
    {
        if (Frames == null || Frames.Length == 0)
        {
            return;
        }

        if ((Time.time - _lastChange) > TimePerFrame)
        {
            _index++;
            // With three frames, the index runs 0, 1, 2, 0.
            if (_index == Frames.Length)
            {
                _index = 0;
            }
            UpdateOffset();
        }
    }
}

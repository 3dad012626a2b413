using UnityEngine;

public class FPS : MonoBehaviour
{
    public bool StartActive = true;
    public float updateInterval = 0.5f;
    tk2dTextMesh FPSText;

    public float FPSCap;

    string fpsText = string.Empty;
    float accum = 0;   // FPS accumulated over the interval
    int frames = 0; // Frames drawn over the interval
    float timeleft; // Left time for current interval

    public static FPS Instance;


    void Awake()
    {
        // Instance is set even when the object starts inactive, so other code can switch it on
        // later.
        Instance = this;

        this.gameObject.SetActive(StartActive);
    }

    void Start()
    {
        timeleft = updateInterval;
        FPSText = GetComponent<tk2dTextMesh>();
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // This averages per-frame rates scaled by timeScale, so it reads 0 while paused. Over each
        // interval of 0.5 s by default, the colour is green above 25 fps, yellow above 10 fps, and
        // red otherwise.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fps = accum / frames;
            fpsText = string.Format("{0:F2} FPS", fps);
            Color fpsColor = Color.red;
            if (fps > 25)
            {
                fpsColor = Color.green;
            }
            else if (fps > 10)
            {
                fpsColor = Color.yellow;
            }

            if (FPSText != null)
            {
                FPSText.text = fpsText;
                FPSText.color = fpsColor;
            }
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}

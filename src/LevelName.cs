using UnityEngine;

/// <summary>
/// Simple class to show the title of the level
/// </summary>
public class LevelName : MonoBehaviour
{
    void Start()
    {
        tk2dTextMesh text = GetComponent<tk2dTextMesh>();

        // The title is set only for Level instances; other level types keep the label's existing
        // text.
        if (LevelManager.Instance.Level is Level)
        {
            text.text = string.Format(SellariaLocalization.Instance.GetValue("HUD_Level"), (LevelManager.Instance.Level as Level).LevelNumber);
        }
    }
}

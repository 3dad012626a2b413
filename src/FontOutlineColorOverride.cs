/*
 * Sets the outline colour on this renderer's material once at start.
 */
using UnityEngine;

public class FontOutlineColorOverride : MonoBehaviour
{
    public Color ColorOverride;

    void Start ()
    {
        Material mat = GetComponent<Renderer> ().material;
        mat.SetColor ("_OutlineColor", ColorOverride);
    }
}

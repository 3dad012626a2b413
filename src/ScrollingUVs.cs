/*
 * Scrolls a texture by adding rate times frame time to an offset each frame and applying it to one
 * shared material.
 */
using UnityEngine;

public class ScrollingUVs: MonoBehaviour {

	public int materialIndex = 0; 
	public Vector2 uvAnimationRate;
	public string textureName = "_MainTex";
    Vector2 uvOffset = Vector2.zero;

    public ScrollingUVs()
    {
        this.uvAnimationRate = new Vector2(1.0f, 0.0f);
        this.textureName = "_MainTex";
    }


    void LateUpdate()
    {
        // The offset grows even while the renderer is disabled, so scrolling resumes mid-scroll.
        uvOffset += (uvAnimationRate * Time.deltaTime);
        if (GetComponent<Renderer>().enabled)
        {
            GetComponent<Renderer>().sharedMaterials[materialIndex].SetTextureOffset(textureName, uvOffset);
        }
    }

}

/*
 * Registers this object's MeshRenderer with the BlurController channel at Start and hides it until
 * a capture enables it, then unregisters it on destroy. It also sizes itself to GetCameraScale for
 * that channel, so the quad matches the captured texture.
 */
using UnityEngine;

public class BlurRegister : MonoBehaviour {

    public BlurController.Channel ControllerChannel;
    MeshRenderer meshRender;

	void Start () {
        meshRender = GetComponent<MeshRenderer>();
        if (meshRender != null)
        {
            BlurController.AddMaterial(meshRender, ControllerChannel);
            meshRender.enabled = false;
        }

        transform.localScale = BlurController.GetCameraScale(ControllerChannel);
	}

    void OnDestroy()
    {
        if (meshRender != null)
        {
            BlurController.RemoveMaterial(meshRender, ControllerChannel);
        }
    }
}

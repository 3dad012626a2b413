using UnityEngine;


/// <summary>
/// This is the base class for the player's ground HUD.
/// </summary>
public class GroundHud : MonoBehaviour
{
    public GameObject GroundNormal;

    /// <summary>
    /// Looks up the component on every access; GroundNormal must be assigned.
    /// </summary>
    public MeshRenderer GroundMeshRenderer
    {
        get { return GroundNormal.GetComponent<MeshRenderer>(); }
    }
}

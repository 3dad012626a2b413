/*
 * Holds scene references to a parallax component, a transform and a game object.
 */
using UnityEngine;

public class MapPath : MonoBehaviour {

    public MapParallax MapParallax;
    public Transform Transform;
    public GameObject GameObject;
}

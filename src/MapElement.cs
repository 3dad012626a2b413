/*
 * Base map item that gives no player icon position by default and does nothing when clicked.
 */
using UnityEngine;

public class MapElement : MonoBehaviour {
    public virtual Transform GetPlayerIconTransform()
    {
        return null;
    }
    public virtual void PerformClick()
    {
        
    }
}

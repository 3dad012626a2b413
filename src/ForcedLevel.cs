/*
 * Holds one BaseLevel reference assigned in the inspector.
 */
using UnityEngine;

public class ForcedLevel : MonoBehaviour
{
    public BaseLevel Level;
}

// Stand-in for Unity Standard Assets' Blur image effect; nothing is drawn.
using UnityEngine;

public class Blur : MonoBehaviour
{
}

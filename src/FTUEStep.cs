/*
 * Inspector data giving a Boov its 1-based step, substep and match flag.
 */
using UnityEngine;

public class FTUEStep : MonoBehaviour
{
    public int Step = 1;
    public int SubStep = 1;

    public bool ToMatch;
    public string Tag;
}

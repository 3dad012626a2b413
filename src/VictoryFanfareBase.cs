using UnityEngine;

/// <summary>
/// Base of the components that play the win celebration on the LevelManager object; LevelManager
/// removes every one of them when a level is reset.
/// </summary>
public abstract class VictoryFanfareBase : MonoBehaviour
{
}

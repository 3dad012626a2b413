/*
 * Base class for ad providers. Subclasses report availability, implement Init, and raise these
 * Actions for new videos, credited rewards and window closing.
 */
using UnityEngine;

public abstract class VideoAdProvider : MonoBehaviour
{
    public System.Action OnVideosBecameAvailable { get; set; }
    public System.Action<int> OnPlayerWatchedTheVideo { get; set; }
    public System.Action OnWindowHasBeenClosed { get; set; }

    public abstract bool AreAdsAvailable { get; }

    public abstract void Init();
}

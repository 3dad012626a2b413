// Stand-in for the iOS YouTube player plugin component (iOSYouTube): does nothing on desktop.
using UnityEngine;

public class iOSYouTube : MonoBehaviour
{
}

/*
 * Turns on Android immersive mode at startup, and again whenever the app regains focus or resumes
 * from pause. Each attempt gets Unity's current activity, fetches a singleton from a Java helper
 * class through its static instance method, and calls EnableImmersiveMode on it. It returns
 * without doing anything if the activity or the helper object is null. Instance refers to the
 * component that most recently ran Awake.
 */
using UnityEngine;

public class SellariaImmersionModeForAndroid : MonoBehaviour
{
    private static SellariaImmersionModeForAndroid sInstance = null;
    
    public static SellariaImmersionModeForAndroid Instance
    {
        get { return sInstance; }
    }

    void Awake()
    {
        sInstance = this;

        EnableImmersionMode();
    }

    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            EnableImmersionMode();
        }
    }

    void OnApplicationPause(bool pause)
    {
        // A false value means the app is resuming.
        if (!pause)
        {
            EnableImmersionMode();
        }
    }

    void EnableImmersionMode()
    {
        AndroidJavaObject unityActivity;
        using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            unityActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        }

        if (unityActivity == null)
            return;

        using(AndroidJavaClass cls_SellariaImmersionMode = new AndroidJavaClass("com.sellaria.immersionmode.SellariaImmersionMode"))
        {
            if (cls_SellariaImmersionMode == null)
                return;

            AndroidJavaObject javaObj = cls_SellariaImmersionMode.CallStatic<AndroidJavaObject>("instance");
            if (javaObj == null)
                return;

            // Android allows window UI changes only on its UI thread, so the call is posted there.
            unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                javaObj.Call("EnableImmersiveMode", unityActivity);
            }));
        }
    }
}

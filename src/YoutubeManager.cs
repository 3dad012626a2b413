/*
 * Launches a video through an Android Java plugin, first checking network reachability and showing
 * a popup view when offline. A static Instance is set on Awake, and ShowVideo raises
 * GameFlowManager's video-playing flag before the plugin call, then lowers it when no intent is
 * created or the call throws.
 */
using UnityEngine;
using System;

public class YoutubeManager : MonoBehaviour {

	public iOSYouTube IOSYoutubePrefab;

	private static string GOOGLE_DEVELOPER_KEY = "YOUR_GOOGLE_DEVELOPER_KEY";

	private static YoutubeManager _sInstance;
	public static YoutubeManager Instance { get { return _sInstance; } }

	private void Awake()
	{
		// The most recently awakened instance becomes Instance.
		_sInstance = this;
	}

	public void ShowVideo(string videoId, int startTimeMillis = 0, bool autoPlay = true, bool lightBoxMode = false, bool quitOnVideoEnd = false)
	{
		// check connection first
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			ViewManager.Instance.ShowView("ServerDownPopup");
			return;
		}

		try
		{
	        // Fetches the running Unity activity, which the plugin call takes as its first
	        // argument.
	        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			
			AndroidJavaClass cls_YoutubeLauncher = new AndroidJavaClass("com.sellaria.YoutubePlugin.YoutubeServiceManager");
	        // The playing flag is raised before launching and lowered if the plugin reports it
	        // created no intent.
	        if(GameFlowManager.Instance != null)
	        	GameFlowManager.Instance.YouTubeVideoPlaying = true;
	        bool intentCreated = cls_YoutubeLauncher.CallStatic<bool>("createVideoIntent", currentActivity, GOOGLE_DEVELOPER_KEY, videoId, startTimeMillis, autoPlay, lightBoxMode, quitOnVideoEnd);
			if(!intentCreated)
				GameFlowManager.Instance.YouTubeVideoPlaying = false;
		}
		catch(Exception ex)
		{
			// Any failure in the Java bridge is logged as a warning rather than rethrown, and the
			// playing flag is cleared.
			Debug.LogWarning(ex.Message);
			if(GameFlowManager.Instance != null)
				GameFlowManager.Instance.YouTubeVideoPlaying = false;
		}
	}
}

/// <summary>
/// Game-wide service locator: the first access to Instance creates the service, and that one object serves the
/// whole run across scene loads. A service deriving from this class also hears when the app pauses or quits.
/// </summary>
public class UnityService<T> where T : class, new()
{
	private static T sInstance;

	public static T Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new T();

				UnityService<T> service = sInstance as UnityService<T>;
				if (service != null)
				{
					UnityServiceHost.Register(service.OnApplicationPauseOrQuit);
				}
			}
			return sInstance;
		}
	}

	/// <summary>
	/// Called when the app goes to the background and when it quits.
	/// </summary>
	public virtual void OnApplicationPauseOrQuit()
	{
	}
}

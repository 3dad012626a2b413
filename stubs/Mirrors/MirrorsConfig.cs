// Stands in for the studio's backend client (Mirrors): its settings. ConfigPattern<TConfig, TUnityConfig> reads
// TConfig from Resources/<TUnityConfig>.json (UnityMirrorsConfig stands for the settings asset of the Unity project);
// without that file the defaults hold and IsValid() is false.
using UnityEngine;

public class MirrorsConfig
{
	public float RequestTimeOut = 30f;

	public float SlowSucceedTreshold = 10f;
}

public class UnityMirrorsConfig
{
}

public class ConfigPattern<TConfig, TUnityConfig> where TConfig : class, new()
{
	private static ConfigPattern<TConfig, TUnityConfig> sInstance;

	private bool _valid;

	public TConfig Config { get; private set; }

	public static ConfigPattern<TConfig, TUnityConfig> Instance
	{
		get
		{
			if (sInstance == null)
			{
				TextAsset asset = Resources.Load<TextAsset>(typeof(TUnityConfig).Name);
				sInstance = new ConfigPattern<TConfig, TUnityConfig> { _valid = asset != null, Config = asset != null ? MirrorsJson.DeserializeObject<TConfig>(asset.text) : new TConfig() };
			}
			return sInstance;
		}
	}

	public bool IsValid()
	{
		return _valid;
	}
}

// Stands in for the studio's backend client (Mirrors): the session of the signed-in player (the cookie).
public class MirrorsCache
{
	private static MirrorsCache sInstance;

	public static MirrorsCache Instance
	{
		get
		{
			return sInstance ?? (sInstance = new MirrorsCache());
		}
	}

	public MirrorsPlayer.Player ActivePlayer { get; internal set; }

	public bool IsCookieValid
	{
		get
		{
			return ActivePlayer != null;
		}
	}

	public string ActivePlayerId
	{
		get
		{
			return ActivePlayer != null ? ActivePlayer.Id : string.Empty;
		}
	}

	public string ActivePlayerName
	{
		get
		{
			return ActivePlayer != null ? ActivePlayer.Name : string.Empty;
		}
	}

	public string LoginUserId
	{
		get
		{
			return ActivePlayerId;
		}
	}
}

// Stands in for the studio's backend client (Mirrors): the base of every request. MirrorsManager.Commit runs a
// request against the local store (MirrorsServer) and raises OnCompleted. Requests for the signed-in player are
// cancelled while the login kill switch is on and fail with Unauthorized when no player is signed in.
using System;
using System.Collections.Generic;

public abstract class MirrorsRequest
{
	public Dictionary<string, object> ResponseBody = new Dictionary<string, object>();

	public Dictionary<string, object> CustomData = new Dictionary<string, object>();

	public RequestErrorCode ErrorCode;

	protected virtual bool NeedsPlayer
	{
		get
		{
			return true;
		}
	}

	protected abstract RequestResult Run(MirrorsPlayer.Player player);

	protected abstract void Complete(RequestResult result);

	internal void Process(bool killSwitch)
	{
		MirrorsPlayer.Player player = MirrorsCache.Instance.ActivePlayer;
		if (NeedsPlayer && killSwitch)
		{
			Complete(RequestResult.Cancelled);
		}
		else
		{
			Complete(NeedsPlayer && player == null ? Fail(RequestErrorCode.Unauthorized) : Run(player));
		}
	}

	protected RequestResult Fail(RequestErrorCode code)
	{
		ErrorCode = code;
		ResponseBody["ErrorCode"] = code.ToString();
		return RequestResult.Failed;
	}
}

public abstract class MirrorsRequest<T> : MirrorsRequest where T : MirrorsRequest<T>
{
	public event Action<RequestResult, T> OnCompleted;

	protected override void Complete(RequestResult result)
	{
		OnCompleted?.Invoke(result, (T)this);
	}
}

// Stands in for the studio's backend client (Mirrors): commits requests, which complete on the next frame against the
// local store, and keeps the login kill switch (on until a login turns it off).
public class MirrorsManager
{
	public bool KillSwitch { get; private set; } = true;

	public void LoginKillSwitchDisable(bool disable)
	{
		KillSwitch = !disable;
	}

	public void Commit(MirrorsRequest request)
	{
		UnityEngine.Lifecycle.sLater.Add(() => request.Process(KillSwitch));
	}
}

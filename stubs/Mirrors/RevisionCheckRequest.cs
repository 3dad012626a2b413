// Stands in for the studio's backend client (Mirrors): the app version check. The answer comes from the server
// settings (MirrorsServer.Settings): below MinimumRevision is INVALID (forced update), below LatestRevision is
// DEPRECATED, else OK; with no setting every version is OK.
using System;
using System.Collections.Generic;

public class RevisionCheckRequest : MirrorsRequest<RevisionCheckRequest>
{
	private string _revision;

	public MirrorsPlayer.RevisionCheck ResponseRevisionStatus;

	protected override bool NeedsPlayer
	{
		get
		{
			return false;
		}
	}

	public void SetupRequest(string appId, string revision)
	{
		_revision = revision;
	}

	protected override RequestResult Run(MirrorsPlayer.Player player)
	{
		Dictionary<string, object> settings = MirrorsServer.Settings;
		ResponseRevisionStatus = new MirrorsPlayer.RevisionCheck { RevisionStatus = Older(settings, "MinimumRevision") ? MirrorsPlayer.RevisionCheck.Status.INVALID : Older(settings, "LatestRevision") ? MirrorsPlayer.RevisionCheck.Status.DEPRECATED : MirrorsPlayer.RevisionCheck.Status.OK };
		return RequestResult.Succeeded;
	}

	private bool Older(Dictionary<string, object> settings, string key)
	{
		object other;
		return settings.TryGetValue(key, out other) && new Version(_revision) < new Version((string)other);
	}
}

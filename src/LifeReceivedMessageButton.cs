using UnityEngine;

/// <summary>
/// A life a Facebook friend sent while the player's lives were full, shown with the friend's name
/// and picture; claimed like any kept life.
/// </summary>
public class LifeReceivedMessageButton : ExtraLifeMessageButton
{
	public tk2dTextMesh FriendName;
	public Renderer Picture;

	public void DownloadFBPicture(string url)
	{
		// Null or empty URLs are skipped and the current picture is kept.
		if (!string.IsNullOrEmpty(url))
		{
			ServerCommandManager.Instance.GetFacebookPictureIntoTexture(url, ref Picture);
		}
	}
}

/*
 * Shows exactly one of three text groups according to the chosen CloudMode, and Awake starts it in
 * ComingSoon.
 */
using UnityEngine;

public class MapEndCloud : MonoBehaviour {
	#region Public Enums
	public enum CloudMode {
		ComingSoon,
		DownloadLevel,
		Locked,
	};
	#endregion

	#region Public Members
	public GameObject TextGroupComingSoon;
	public GameObject TextGroupDownloadLevel;
	public GameObject TextGroupLocked;
	#endregion

	#region MonoMethods
	// Use this for initialization
	void Awake () {
		SetMode(CloudMode.ComingSoon);
	}

	#endregion
	#region PublicMethods
	/// <summary>
	/// Each mode activates its own group and deactivates the other two. Null groups are skipped, so
	/// any of them may be left unassigned, and a value outside the three cases changes nothing.
	/// </summary>
	public void SetMode(CloudMode mode)
	{
		switch(mode)
		{
		case CloudMode.ComingSoon:
			if (TextGroupComingSoon != null)
			{
				TextGroupComingSoon.SetActive(true);
			}
			if (TextGroupDownloadLevel != null)
			{
				TextGroupDownloadLevel.SetActive(false);
			}
			if (TextGroupLocked != null)
			{
				TextGroupLocked.SetActive(false);
			}
			break;
		case CloudMode.DownloadLevel:
			if (TextGroupComingSoon != null)
			{
				TextGroupComingSoon.SetActive(false);
			}
			if (TextGroupDownloadLevel != null)
			{
				TextGroupDownloadLevel.SetActive(true);
			}
			if (TextGroupLocked != null)
			{
				TextGroupLocked.SetActive(false);
			}
			break;
		case CloudMode.Locked:
			if (TextGroupComingSoon != null)
			{
				TextGroupComingSoon.SetActive(false);
			}
			if (TextGroupDownloadLevel != null)
			{
				TextGroupDownloadLevel.SetActive(false);
			}
			if (TextGroupLocked != null)
			{
				TextGroupLocked.SetActive(true);
			}
			break;
		}
	}
	#endregion
}

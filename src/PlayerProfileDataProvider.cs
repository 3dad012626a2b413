using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Storage of profile pages. This base provider is the local one: each page is kept in PlayerPrefs
/// under "PlayerProfile.{profile}.{page}" with its versions beside it (".Version.Local",
/// ".Version.Online", ".SchemaVersion.Local"), the keys PersistentDataMigrator reads and writes.
/// Online providers override LoadPages and SavePages.
/// </summary>
public class PlayerProfileDataProvider
{
	public enum LoadDataResult
	{
		Success,
		Failure,
		UnsupportedSchema
	}

	public enum SaveDataResult
	{
		Success,
		Failure,
		Conflict
	}

	public delegate void OnLoadedMultipleHandler(LoadDataResult result, List<PlayerProfilePage> pages);
	public delegate void OnSavedMultipleHandler(SaveDataResult result, List<PlayerProfilePage> pages);

	/// <summary>
	/// Fills each page's Blob and stored versions; a page never saved gets an empty Blob and
	/// version 0. Pages are not deserialized here.
	/// </summary>
	public virtual void LoadPages(PlayerProfile profile, List<PlayerProfilePage> pages, OnLoadedMultipleHandler onLoaded)
	{
		for (int i = 0; i < pages.Count; i++)
		{
			string key = GetKey(profile, pages[i]);
			pages[i].Blob = PlayerPrefs.GetString(key, string.Empty);
			pages[i].SetVersion(PlayerProfile.ProviderTypes.Local, PlayerPrefs.GetInt(key + ".Version.Local", 0));
			pages[i].SetVersion(PlayerProfile.ProviderTypes.Online, PlayerPrefs.GetInt(key + ".Version.Online", 0));
			pages[i].SetSchemaVersion(PlayerProfile.ProviderTypes.Local, PlayerPrefs.GetInt(key + ".SchemaVersion.Local", profile.SchemaVersion));
		}

		if (onLoaded != null)
		{
			onLoaded(LoadDataResult.Success, pages);
		}
	}

	/// <summary>
	/// Writes the serialized Blob of each page with its in-memory version as the local one.
	/// </summary>
	public virtual void SavePages(PlayerProfile profile, List<PlayerProfilePage> pages, OnSavedMultipleHandler onSaved)
	{
		for (int i = 0; i < pages.Count; i++)
		{
			string key = GetKey(profile, pages[i]);
			PlayerPrefs.SetString(key, pages[i].Blob ?? string.Empty);
			PlayerPrefs.SetInt(key + ".Version.Local", pages[i].GetVersion(PlayerProfile.ProviderTypes.Memory));
			PlayerPrefs.SetInt(key + ".SchemaVersion.Local", profile.SchemaVersion);
			SaveOnlineVersion(profile, pages[i]);
		}

		if (onSaved != null)
		{
			onSaved(SaveDataResult.Success, pages);
		}
	}

	/// <summary>
	/// Records which online version the local copy of a page corresponds to.
	/// </summary>
	public void SaveOnlineVersion(PlayerProfile profile, PlayerProfilePage page)
	{
		PlayerPrefs.SetInt(GetKey(profile, page) + ".Version.Online", page.GetVersion(PlayerProfile.ProviderTypes.Online));
	}

	private string GetKey(PlayerProfile profile, PlayerProfilePage page)
	{
		return string.Format("PlayerProfile.{0}.{1}", profile.Id, page.Name);
	}
}

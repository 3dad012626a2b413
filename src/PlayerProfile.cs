using System;
using System.Collections.Generic;

/// <summary>
/// A set of named pages saved through providers: the local one (PlayerPrefs) is always present,
/// an online one may be registered. Pages are loaded from the local provider when added.
/// </summary>
public class PlayerProfile
{
	public enum ProviderTypes
	{
		Local,
		Memory,
		Online
	}

	/// <summary>
	/// Second save source beside the local one.
	/// </summary>
	public enum SndSaveSourceType
	{
		None
	}

	private Dictionary<string, PlayerProfilePage> _pagesByName = new Dictionary<string, PlayerProfilePage>();
	private PlayerProfileDataProvider[] _providers = new PlayerProfileDataProvider[3];

	public PlayerProfile(string id, int schemaVersion)
	{
		Id = id;
		SchemaVersion = schemaVersion;
		Pages = new List<PlayerProfilePage>();
		_providers[(int)ProviderTypes.Local] = new PlayerProfileDataProvider();
	}

	/// <summary>
	/// A local-only profile without schema versioning.
	/// </summary>
	public PlayerProfile(string id, SndSaveSourceType sndSaveSource) : this(id, 0)
	{
	}

	public string Id { get; private set; }
	public int SchemaVersion { get; private set; }
	public List<PlayerProfilePage> Pages { get; private set; }

	public void RegisterProvider(PlayerProfileDataProvider provider, ProviderTypes providerType)
	{
		_providers[(int)providerType] = provider;
	}

	/// <summary>
	/// A page never saved locally starts with its defaults and is marked as changed, so the whole
	/// profile (with its schema version) is written on the next save.
	/// </summary>
	public void AddPage<T>(string name) where T : PlayerProfilePage, new()
	{
		T page = new T();
		page.Name = name;

		_providers[(int)ProviderTypes.Local].LoadPages(this, new List<PlayerProfilePage> { page }, null);
		page.SetVersion(ProviderTypes.Memory, page.GetVersion(ProviderTypes.Local));
		page.Deserialize();

		if (string.IsNullOrEmpty(page.Blob))
		{
			page.Unsync();
		}

		Pages.Add(page);
		_pagesByName[name] = page;
	}

	public T GetPage<T>(string name) where T : PlayerProfilePage
	{
		PlayerProfilePage page;
		_pagesByName.TryGetValue(name, out page);
		return page as T;
	}

	public void SavePage(PlayerProfilePage page, ProviderTypes providerType, PlayerProfileDataProvider.OnSavedMultipleHandler onSaved = null)
	{
		SavePages(new List<PlayerProfilePage> { page }, providerType, onSaved);
	}

	/// <summary>
	/// Serializes the pages and hands them to the provider. On success the provider's version of
	/// each page becomes the in-memory version it was saved with; an online success is also
	/// recorded locally.
	/// </summary>
	public void SavePages(List<PlayerProfilePage> pages, ProviderTypes providerType, PlayerProfileDataProvider.OnSavedMultipleHandler onSaved)
	{
		PlayerProfileDataProvider provider = _providers[(int)providerType];
		if (provider == null)
		{
			if (onSaved != null)
			{
				onSaved(PlayerProfileDataProvider.SaveDataResult.Failure, pages);
			}
			return;
		}

		int[] savedVersions = new int[pages.Count];
		for (int i = 0; i < pages.Count; i++)
		{
			pages[i].Serialize();
			savedVersions[i] = pages[i].GetVersion(ProviderTypes.Memory);
		}

		provider.SavePages(this, pages, delegate(PlayerProfileDataProvider.SaveDataResult result, List<PlayerProfilePage> savedPages)
		{
			if (result == PlayerProfileDataProvider.SaveDataResult.Success)
			{
				for (int i = 0; i < pages.Count; i++)
				{
					pages[i].SetVersion(providerType, savedVersions[i]);
					pages[i].SetSchemaVersion(providerType, SchemaVersion);

					if (providerType == ProviderTypes.Online)
					{
						_providers[(int)ProviderTypes.Local].SaveOnlineVersion(this, pages[i]);
					}
				}
			}

			if (onSaved != null)
			{
				onSaved(result, pages);
			}
		});
	}

	/// <summary>
	/// Loads a fresh copy of every page from the online provider, one counterpart per page (a page
	/// missing online comes back with its defaults and version 0).
	/// </summary>
	public void GetAllPagesOnlineCounterparts(PlayerProfileDataProvider.OnLoadedMultipleHandler onLoaded)
	{
		List<PlayerProfilePage> counterparts = new List<PlayerProfilePage>();
		for (int i = 0; i < Pages.Count; i++)
		{
			PlayerProfilePage counterpart = (PlayerProfilePage)Activator.CreateInstance(Pages[i].GetType());
			counterpart.Name = Pages[i].Name;
			counterparts.Add(counterpart);
		}

		PlayerProfileDataProvider provider = _providers[(int)ProviderTypes.Online];
		if (provider == null)
		{
			onLoaded(PlayerProfileDataProvider.LoadDataResult.Failure, counterparts);
			return;
		}

		provider.LoadPages(this, counterparts, delegate(PlayerProfileDataProvider.LoadDataResult result, List<PlayerProfilePage> loadedPages)
		{
			if (result == PlayerProfileDataProvider.LoadDataResult.Success)
			{
				for (int i = 0; i < counterparts.Count; i++)
				{
					counterparts[i].Deserialize();
				}
			}

			onLoaded(result, counterparts);
		});
	}

	/// <summary>
	/// The local page takes the online data and versions; it still has to be saved locally.
	/// </summary>
	public void OverwriteLocalWithOnline(PlayerProfilePage onlineCounterpart)
	{
		PlayerProfilePage page = GetPage<PlayerProfilePage>(onlineCounterpart.Name);
		if (page == null)
		{
			return;
		}

		int onlineVersion = onlineCounterpart.GetVersion(ProviderTypes.Online);
		page.Blob = onlineCounterpart.Blob;
		page.Deserialize();
		page.SetVersion(ProviderTypes.Online, onlineVersion);
		page.SetVersion(ProviderTypes.Memory, onlineVersion);
		page.SetSchemaVersion(ProviderTypes.Online, onlineCounterpart.GetSchemaVersion(ProviderTypes.Online));
	}

	public void OverwriteLocalWithOnline(List<PlayerProfilePage> onlineCounterparts)
	{
		for (int i = 0; i < onlineCounterparts.Count; i++)
		{
			OverwriteLocalWithOnline(onlineCounterparts[i]);
		}
	}

	/// <summary>
	/// Makes the local pages newer than their online counterparts so the next online save replaces
	/// them. Returns false when there is nothing to save online.
	/// </summary>
	public bool OverwriteOnlineWithLocal(List<PlayerProfilePage> onlineCounterparts)
	{
		if (_providers[(int)ProviderTypes.Online] == null)
		{
			return false;
		}

		for (int i = 0; i < onlineCounterparts.Count; i++)
		{
			PlayerProfilePage page = GetPage<PlayerProfilePage>(onlineCounterparts[i].Name);
			if (page == null)
			{
				continue;
			}

			int onlineVersion = onlineCounterparts[i].GetVersion(ProviderTypes.Online);
			page.SetVersion(ProviderTypes.Online, onlineVersion);
			if (page.GetVersion(ProviderTypes.Memory) <= onlineVersion)
			{
				page.SetVersion(ProviderTypes.Memory, onlineVersion + 1);
			}
		}

		return onlineCounterparts.Count > 0;
	}

	/// <summary>
	/// Copies the data of every page into the same-named page of another profile, marked as
	/// changed there.
	/// </summary>
	public void CopyTo(PlayerProfile profile)
	{
		for (int i = 0; i < Pages.Count; i++)
		{
			PlayerProfilePage target = profile.GetPage<PlayerProfilePage>(Pages[i].Name);
			if (target == null)
			{
				continue;
			}

			Pages[i].Serialize();
			target.Blob = Pages[i].Blob;
			target.Deserialize();
			target.Unsync();
		}
	}

	/// <summary>
	/// Resets every page to its defaults, marked as changed.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < Pages.Count; i++)
		{
			Pages[i].Blob = null;
			Pages[i].Deserialize();
			Pages[i].Unsync();
		}
	}
}

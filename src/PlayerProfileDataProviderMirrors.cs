using System.Collections.Generic;
using SellariaMiniJSON;

/// <summary>
/// Online storage of profile pages on the Mirrors backend: each page is a saved state of the
/// signed-in player, keyed by page name, with the page data, its version and the profile schema
/// version. Loaded states of an older schema are migrated first; a newer schema is reported as
/// UnsupportedSchema. The backend refuses a save (Conflict) when a state holds a newer version.
/// </summary>
public class PlayerProfileDataProviderMirrors : PlayerProfileDataProvider
{
	public override void LoadPages(PlayerProfile profile, List<PlayerProfilePage> pages, OnLoadedMultipleHandler onLoaded)
	{
		FetchStatesRequest request = new FetchStatesRequest();
		request.SetupRequest();
		request.OnCompleted += delegate(RequestResult result, FetchStatesRequest completedRequest)
		{
			if (result != RequestResult.Succeeded || completedRequest.ResponseStates == null)
			{
				onLoaded(LoadDataResult.Failure, pages);
				return;
			}

			Dictionary<string, MirrorsPlayer.State> states = completedRequest.ResponseStates;
			bool schemaSupported = PersistentDataMigrator.IsOnlineProfileSchemaSupported(states);
			int schemaVersion = profile.SchemaVersion;
			if (schemaSupported)
			{
				PersistentDataMigrator.MigrateOnlineProfileIfNeeded(states);
			}
			else
			{
				// Only a SaveInfo state with a newer schema makes a profile unsupported.
				int.TryParse(states["SaveInfo"].SchemaVersion, out schemaVersion);
			}

			for (int i = 0; i < pages.Count; i++)
			{
				MirrorsPlayer.State state;
				bool found = states.TryGetValue(pages[i].Name, out state);
				pages[i].Blob = found && state.Data != null ? Json.Serialize(state.Data) : string.Empty;
				pages[i].SetVersion(PlayerProfile.ProviderTypes.Online, found ? state.Version : 0);
				pages[i].SetSchemaVersion(PlayerProfile.ProviderTypes.Online, schemaVersion);
			}

			onLoaded(schemaSupported ? LoadDataResult.Success : LoadDataResult.UnsupportedSchema, pages);
		};
		UnityService<MirrorsManager>.Instance.Commit(request);
	}

	/// <summary>
	/// Each page is sent with its in-memory version as the new online version.
	/// </summary>
	public override void SavePages(PlayerProfile profile, List<PlayerProfilePage> pages, OnSavedMultipleHandler onSaved)
	{
		List<MirrorsPlayer.State> states = new List<MirrorsPlayer.State>();
		for (int i = 0; i < pages.Count; i++)
		{
			MirrorsPlayer.State state = new MirrorsPlayer.State();
			state.Key = pages[i].Name;
			state.Data = Json.Deserialize(!string.IsNullOrEmpty(pages[i].Blob) ? pages[i].Blob : "{}") as Dictionary<string, object> ?? new Dictionary<string, object>();
			state.SchemaVersion = profile.SchemaVersion.ToString();
			state.Version = pages[i].GetVersion(PlayerProfile.ProviderTypes.Memory);
			states.Add(state);
		}

		SaveStatesRequest request = new SaveStatesRequest();
		request.SetupRequest(states);
		request.OnCompleted += delegate(RequestResult result, SaveStatesRequest completedRequest)
		{
			SaveDataResult saveResult = SaveDataResult.Failure;
			if (result == RequestResult.Succeeded)
			{
				saveResult = SaveDataResult.Success;
			}
			else if (completedRequest.ErrorCode == RequestErrorCode.Conflict)
			{
				saveResult = SaveDataResult.Conflict;
			}

			if (onSaved != null)
			{
				onSaved(saveResult, pages);
			}
		};
		UnityService<MirrorsManager>.Instance.Commit(request);
	}
}

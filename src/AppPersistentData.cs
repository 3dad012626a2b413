/*
 * Keeps app-wide data in a profile of three named pages (General, Settings, Permissions) and
 * writes changed pages to local storage. Awake sets the static Instance and builds the profile, so
 * the static page accessors only work after that Awake has run. Update calls Save every frame.
 */
using UnityEngine;

public class AppPersistentData : MonoBehaviour {
	public const string kAppPersistentDataId 		= "App";
	
	public static AppPersistentData Instance;
	
	private PlayerProfile _persistentDataProfile;
	
	public static AppPersistentDataPages.PageGeneral General {
		get { return Instance._persistentDataProfile.GetPage<AppPersistentDataPages.PageGeneral>("General"); }
	}
	
	public static AppPersistentDataPages.PageSettings Settings {
		get { return Instance._persistentDataProfile.GetPage<AppPersistentDataPages.PageSettings>("Settings"); }
	}

	public static AppPersistentDataPages.PagePermissions Permissions {
		get { return Instance._persistentDataProfile.GetPage<AppPersistentDataPages.PagePermissions>("Permissions"); }
	}
		
	void Awake() {
		Instance = this;
		
		LoadPersistentDataProfile();
	}
	
	private void LoadPersistentDataProfile() {
		// The source type is None and pages are added by name. The accessors above must use these
		// same names to find them.
		_persistentDataProfile = new PlayerProfile(kAppPersistentDataId, PlayerProfile.SndSaveSourceType.None);
		
		_persistentDataProfile.AddPage<AppPersistentDataPages.PageGeneral>("General");
		_persistentDataProfile.AddPage<AppPersistentDataPages.PageSettings>("Settings");
		_persistentDataProfile.AddPage<AppPersistentDataPages.PagePermissions>("Permissions");
	}
	
	public void Save() {
		// Only pages that report themselves outdated for the local provider are written, so
		// unchanged pages cost one check per frame.
		for (int i = 0; i < _persistentDataProfile.Pages.Count; i++) {
			if (_persistentDataProfile.Pages[i].IsOutdated(PlayerProfile.ProviderTypes.Local)) {
				_persistentDataProfile.SavePage(_persistentDataProfile.Pages[i], 
				                            PlayerProfile.ProviderTypes.Local, 
				                            null);
			}
		}
	}
	
	void Update() {
		Save();
	}
}

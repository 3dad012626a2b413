/*
 * Debug-menu section that exposes switches and one-shot commands as public fields. OnValueChanged
 * receives the FieldInfo of a changed field and switches on its name to reach the player profile,
 * saved app data, map screen, platform services and ad managers. Boolean unlock switches are
 * written into the profile twice: when changed, and again each time a game session starts. Update
 * rewrites the profile label every frame, so it stays current.
 */
using System;
using UnityEngine;
using System.Reflection;
using Object = UnityEngine.Object;

public class DebugSectionGlobal : DebugSection
{
	/// <summary>
	/// Each field's attribute sets how the menu shows it. The Action fields hold no delegate here;
	/// what they do is the case with the same name in OnValueChanged, so renaming a field breaks
	/// its case.
	/// </summary>
	[DebugBool]
	public bool	DebugLog = true;
	[DebugString]
	public string CurrentProfileLabel;
	[DebugString]
	public string PlayerPrefsTest;
	[DebugAction]
	public Action SaveToMirror;
	[DebugAction]
	public Action ClearCurrentProfile;
	[DebugAction]
	public Action DisableDebugMenu;
	[DebugBool]
	public bool UnlockLevels;
	[DebugBool]
	public bool UnlockCharacters;
	[DebugBool]
	public bool UnlockCharacterMoves;
	[DebugBool]
	public bool NoCooldownCharacterMoves;
	[DebugAction]
	public Action UnlockAllPowerups;
	[DebugAction]
	public Action UnlockAllBoosters;
	[DebugBool]
	public bool UseAccelerometerParallax;
	[DebugAction]
	public Action SetFirstBootFlow;
	[DebugBool]
	public bool UseQuadelioSplash;
	[DebugAction]
	public Action ResetGameCenter;
	[DebugAction]
	public Action ShowSupersonicVideo;
	[DebugAction]
	public Action ShowSupersonicIntersticials;
	[DebugAction]
	public Action ValidateSupersonic;
	
	[DebugAction]
	public Action ForceSavePlayerPrefs;
	
	[DebugAction]
	public Action Crash;
	
	/// <summary>
	/// The handler is attached in Start, so GameFlowManager.Instance must already exist by then.
	/// </summary>
	private void Start()
	{
		GameFlowManager.Instance.OnGameSessionStarted += OnGameSessionStarted;
	}
	
	/// <summary>
	/// Applies the current switches again when a session begins, so settings chosen earlier still
	/// take effect.
	/// </summary>
	void OnGameSessionStarted()
	{
		HomePlayerProfile.Progression.DebugAllLevelsUnlocked = UnlockLevels;		
		HomePlayerProfile.Characters.DebugCharactersUnlocked = UnlockCharacters;
	}
	
	void Update()
	{
		CurrentProfileLabel = "Current Profile : " + HomePlayerProfile.Instance.CurrentProfile.Id;
	}
	
	/// <summary>
	/// Calls itself with no exit condition, so the call never returns and the stack overflows.
	/// </summary>
	public void DoCrash( int i = 0 )
	{
		DoCrash( i++ );		
	}
	
	public override void OnValueChanged(FieldInfo fieldInfo)
	{
		// Case labels must match the field names exactly; a name with no case falls through to
		// default and does nothing.
		switch (fieldInfo.Name) {
		case "ForceSavePlayerPrefs":
		{
			HomePlayerProfile.Instance.ForcePlayerPrefsSave();
			return;
		}
		case "Crash":
		{
			DoCrash();
			return;
		}
		case "DebugLog":
		{
			if(FileLogger.Instance != null) {
				FileLogger.Instance.enabled = DebugLog;
			}
			return;
		}	
		case "SaveToMirror":
		{
			HomePlayerProfile.Instance.SaveAllOnline( false );
			return;
		}	
		case "ShowParticularFAQ":
		{
			HelpshiftManager.Instance.ShowSingleFAQ("3", HelpshiftManager.ContactUs.Always);
			return;
		}
		case "ClearCurrentProfile":
		{
			// The generated menu is hidden before the popup opens. The profile is cleared and the
			// game returned to the main menu only inside the confirm callback.
			DebugMenu.Instance.GeneratedMenu.gameObject.SetActive(false);
			ViewManager.Instance.ShowGenericPopup("Confirmation!", "Are you sure you want to clear the current player profile?", () => 
			{
				HomePlayerProfile.Instance.ClearAll();
				GameFlowManager.Instance.ResetToMainMenu();
			}, null );

			return;
		}
		case "DisableDebugMenu":
		{
			DebugMenu.Instance.GeneratedMenu.gameObject.SetActive(false);
			ViewManager.Instance.ShowGenericPopup("Confirmation!", "Are you sure you want to disable the debug menu? You will not be able to turn it back on unless you restart the app.", () => 
			{
				// Deactivates the whole debug menu object, not only the generated menu, which is
				// why the popup warns it stays off until restart.
				DebugMenu.Instance.gameObject.SetActive(false);
			}, null );

			return;
		}
		case "UnlockLevels":
		{
			HomePlayerProfile.Progression.DebugAllLevelsUnlocked = UnlockLevels;
			
			// Map elements are refreshed only while a map screen exists.
			if (MapScreen.Instance != null)
			{
				MapScreen.Instance.UpdateAllMapElementProgress();
			}
			return;
		}
		case "UnlockCharacters":
		{
			HomePlayerProfile.Characters.DebugCharactersUnlocked = UnlockCharacters;
			return;
		}
		case "UnlockCharacterMoves":
		{
			return;
		}
		case "NoCooldownCharacterMoves":
		{
			return;
		}
		case "UnlockAllPowerups":
		{
			HomePlayerProfile.Powerup.SetPowerUpUnlocked("XClear", true);
			HomePlayerProfile.Powerup.SetPowerUpUnlocked(Rainbowfy.Id, true);
			HomePlayerProfile.Powerup.SetPowerUpUnlocked("Kaboom", true);
			HomePlayerProfile.Powerup.SetPowerUpUnlocked(MagneticPowerup.Id, true);
			HomePlayerProfile.Powerup.SetPowerUpUnlocked(CrossClear.Id, true);
			return;
		}
		case "UnlockAllBoosters":
		{
			HomePlayerProfile.Boosters.SetBoosterMenuUnlocked( true );
			HomePlayerProfile.Boosters.SetBoosterUnlocked( "ExtraMovesBooster" );
			HomePlayerProfile.Boosters.SetBoosterUnlocked( "ExtraTimeBooster" );
			HomePlayerProfile.Boosters.SetBoosterUnlocked( "SpawnRainbowsBooster" );
			HomePlayerProfile.Boosters.SetBoosterUnlocked( "BoovPowerBooster" );
			return;
		}
		case "UseAccelerometerParallax":
		{
			MapScreen.UseAccelerometerParallax = UseAccelerometerParallax;
			return;
		}
		case "SetFirstBootFlow":
		{
			// Clears the splash-known and disclaimer-seen flags and empties the saved country
			// code.
			AppPersistentData.General.KnowQuadelioSplash      = false;
			AppPersistentData.General.IAPDisclaimerHasBeenSeen = false;
			AppPersistentData.General.SavedCountryCode = string.Empty;
			return;
		}

		case "UseQuadelioSplash":
		{
			// Marks the splash choice as known, then saves a country code that matches the choice:
			// "BR" when the switch is on, "CA" when it is off.
			AppPersistentData.General.KnowQuadelioSplash		= true;
			AppPersistentData.General.IsQuadelioSplash   		= UseQuadelioSplash;
			
			if(UseQuadelioSplash) {
				AppPersistentData.General.SavedCountryCode = "BR";
			} else {
				AppPersistentData.General.SavedCountryCode = "CA";
			}
			return;
		}

		case "ResetGameCenter":
		{
			GamePlatformServicesManager.Instance.ResetGameCenter();
			return;
		}

		case "ShowSupersonicVideo":
		{
			SupersonicAdsManager.Instance.ShowVideo();
			return;
		}

		case "ShowSupersonicIntersticials":
		{
			SupersonicIntersticials.ShowInterstitial(true);
			return;
		}

		case "ValidateSupersonic":
		{
			SupersonicAdsManager.Instance.ValidateIntegration();
			return;
		}

		default:
		{
			return;
		}
		}
	}
}

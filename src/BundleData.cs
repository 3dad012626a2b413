/*
 * Decides which content bundles still have to be downloaded, from the bundle manager's name list
 * and the per-bundle level and star limits that share its indexes. Each query walks both lists
 * together and skips empty names, null settings and bundles already on disk. A static download
 * mode is set before a download and read afterwards to choose the popup keys and the screen to go
 * to. When the manager or its list is absent, the level queries let play continue and the
 * progression query returns null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BundleData
{
	/// <summary>
	/// Returns false if any non-exempt bundle not yet downloaded has a max limit above levelNB. For
	/// example, at level 12 a missing bundle with limit 20 blocks play, and one with limit 10 does
	/// not.
	/// </summary>
	private static bool IsLevelBundleAvaillable(int levelNB)
	{
		BundleManager bM = BundleManager.GetInstance_FriendOnly();
		if(bM == null || bM.MasterBundleList == null)
		{
			return true; //Level not in a different bundle, we can continue
		}
		for(int i=0; i< bM.MasterBundleList.Count; i++)
		{
			if(string.IsNullOrEmpty(bM.MasterBundleList[i]))
			{
				continue;
			}
			
			// CustomBundleData is read with the same index as MasterBundleList, so it must be at
			// least as long.
			if(bM.CustomBundleData[i] == null)
				continue;
			if(bM.CustomBundleData[i].LevelMaxLimit == 0)
				continue;
			
			if(bM.CustomBundleData[i].LevelMaxLimit <= levelNB)
				continue; //Current level is after all the maximum bundle
			
			
			if(BundleManager.IsMasterBundleDownloaded(bM.MasterBundleList[i]))
				continue; //Already downloaded

			return false;
			
		}

		return true;//If we did not return false, we can continue
	}

	/// <summary>
	/// Ends with the smallest max limit among bundles not yet downloaded, and that bundle's min
	/// limit in downloadPointLevel. With limits 30, 10 and 20 in that order, maxLevel goes 9999,
	/// 30, 10, and 20 is skipped. It returns 9999 for both when nothing qualifies.
	/// </summary>
	static public int GetMaxLevelFromDownloadedBundle(out int downloadPointLevel) //the max value of the pack that has already been downloaded
	{
		downloadPointLevel = 9999;
		int maxLevel = 9999;
		
		BundleManager bM = BundleManager.GetInstance_FriendOnly();
		
		if(bM == null || bM.MasterBundleList == null)
		{
			return maxLevel;
		}
		
		for(int i=0; i< bM.MasterBundleList.Count; i++)
		{
			if(string.IsNullOrEmpty(bM.MasterBundleList[i]))
			{
				continue;
			}
			
			if(bM.CustomBundleData[i] == null)
				continue;
			if(bM.CustomBundleData[i].LevelMaxLimit == 0)
				continue;
			
			// Equal limits still pass, so on a tie the later bundle's min limit is the one kept.
			if(bM.CustomBundleData[i].LevelMaxLimit > maxLevel)
				continue; 
			
			if(BundleManager.IsMasterBundleDownloaded(bM.MasterBundleList[i]))
				continue; //Already downloaded

			
			//Set things
			maxLevel = bM.CustomBundleData[i].LevelMaxLimit;
			downloadPointLevel = bM.CustomBundleData[i].LevelMinLimit;
		}
		return maxLevel;
	}

	[System.Serializable]
	public class CustomBundleManagerSetting
	{
		public int GameSpecificDataTest;
	}

	[System.Serializable]
	public class MaterialTextureList
	{
		public string VariableTag;
		public string TextureName;
	}

	[System.Serializable]
	public class CustomSingleBundleData
	{
		public int 		LevelMinLimit;				//Level Number is reached in game. If 0, Level exempt
		public int 		LevelMaxLimit;				//Level Number is reached in game. If 0, Level exempt
		public int  	MinimumStarLevel;
	}


	//Handle onEnd download action
	public enum DownloadMode
	{
		None,
		Level,
		Character,
		WheelOfSmek,
		GenericUpdate, //opponents, machines, charon, non-story levels
	};
	public static DownloadMode CurrentDownloadMode {get; set;}
	/// <summary>
	/// Level, Character and WheelOfSmek give true; GenericUpdate and None give false.
	/// </summary>
	public static bool CurrenDownload_IsReturnMainMenu()
	{
		return (CurrentDownloadMode == DownloadMode.Level || CurrentDownloadMode == DownloadMode.Character || CurrentDownloadMode == DownloadMode.WheelOfSmek);
	}
	public static bool CurrenDownload_IsResultScreen()
	{
		return (CurrentDownloadMode != DownloadMode.GenericUpdate && CurrentDownloadMode != DownloadMode.None);
	}
	

	/// <summary>
	/// Returns a string key for the ask-download popup, or null for GenericUpdate and None.
	/// </summary>
	public static string CurrenDownload_GetDownloadPopupText()
	{
		if(CurrenDownload_IsResultScreen())
		{
			if(CurrentDownloadMode == DownloadMode.Level)
				return "CDN_AskDownload_Level" ;
			else if(CurrentDownloadMode == DownloadMode.Character)
				return "CDN_AskDownload_Character";
			else if(CurrentDownloadMode == DownloadMode.WheelOfSmek)
				return "CDN_AskDownload_Minigame" ;
			return null;
		}
		return null;
	}
	public static string CurrenDownload_GetResultPopupText()
	{
		if(CurrenDownload_IsResultScreen())
		{
			if(CurrentDownloadMode == DownloadMode.Level)
				return "CDN_SuccesssDownload_NewWorld";
			else if(CurrentDownloadMode == DownloadMode.Character)
				return "CDN_SuccesssDownload_NewCharacter";
			else if(CurrentDownloadMode == DownloadMode.WheelOfSmek)
				return "CDN_SuccesssDownload_NewMinigame" ;
		
			return null;
		}
		return null;
	}
	public static string[] BundleToGetFromProgression()
	{
		BundleManager bM = BundleManager.GetInstance_FriendOnly();

		if(bM == null || bM.MasterBundleList == null)
		{
			return null;
		}

		// Read once, before the loop, and compared with each bundle's star threshold.
		int starLevelReached = HomePlayerProfile.Progression.CollectedStars;
		
		List<string> result = new List<string>();
		for(int i=0; i< bM.MasterBundleList.Count; i++)
		{
			if(string.IsNullOrEmpty(bM.MasterBundleList[i]))
				continue;
			
			if(bM.CustomBundleData[i] == null)
				continue;

			if(BundleManager.IsMasterBundleDownloaded(bM.MasterBundleList[i]))
				continue;
			
			// A non-zero min limit holds the bundle back until that level is completed.
			if(bM.CustomBundleData[i].LevelMinLimit != 0 && !HomePlayerProfile.Progression.GetLevelIsCompleted(bM.CustomBundleData[i].LevelMinLimit, false))
				continue;

			// Stays true, so the star threshold applies, unless the name is an unlocked character
			// or is WheelOfSmek with the wheel unlocked.
			bool bypassStarCount = true;
			if(HomePlayerProfile.Characters.IsCharacter(bM.MasterBundleList[i]) && HomePlayerProfile.Characters.IsCharacterUnlocked(bM.MasterBundleList[i]))
				bypassStarCount = false;
			if(bM.MasterBundleList[i] == "WheelOfSmek" && HomePlayerProfile.WheelOfSmek.IsWheelUnlocked)
				bypassStarCount = false;

			if(bypassStarCount && bM.CustomBundleData[i].MinimumStarLevel != 0 && starLevelReached < bM.CustomBundleData[i].MinimumStarLevel)
				continue;

			result.Add(bM.MasterBundleList[i]);
		}
		// Returns null rather than an empty array when no bundle qualifies.
		return ((result.Count == 0)? null : result.ToArray());
	}

}

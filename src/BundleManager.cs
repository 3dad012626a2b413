/*
 * Keeps one persistent manager object that finds, downloads and serves texture and asset bundles,
 * and reassigns bundled textures onto materials already in memory. The first call to
 * GetInstance_FriendOnly creates it from a Resources prefab and starts _Init, which fetches the
 * bundle dictionary from the server (or falls back to the copy on the device) and hands it to
 * _ForceUpdateDictionnary. That routine works out which bundle files the owned master bundles
 * need, downloads missing ones, deletes surplus ones and stores the result, then
 * SetBundleLoaded_Priv rebuilds the lookup tables that asset requests and material updates read.
 * Progress is published through the static _managerStatus and the two static events. The _lock
 * flag and _callback let only one locked operation run at a time.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

public class BundleManager : MonoBehaviour 
{
	/// <summary>
	/// Name passed to Resources.Load by GetInstance_FriendOnly; the prefab it names needs a
	/// BundleManager component, or _privateInstance stays null.
	/// </summary>
	public static string FileName = "BundleManager";
	public static string FilePath = "Assets/Resources/";

	/// <summary>
	/// Material names, parallel to TextureKeyList: entry i names the material whose texture slots
	/// are listed in TextureKeyList[i], so TextureKeyList must be at least as long as this list.
	/// </summary>
	public List<string> TextureHashIndex;
	public aMatTexture[] TextureKeyList;

	/// <summary>
	/// Master bundles that IsMasterBundleDownloaded reports as present without checking the device.
	/// </summary>
	public List<string> MasterBundleListAlwaysInGame;

	/// <summary>
	/// Parallel to SubBundleList: SubBundleList[i] holds the asset names belonging to
	/// MasterBundleList[i], and lookups find i by searching this list, so SubBundleList must have
	/// an entry for every index here.
	/// </summary>
	public List<string> MasterBundleList;
	public aString[] SubBundleList;

	public BundleData.CustomSingleBundleData[] CustomBundleData;

	public string BundleExtention;
	public string DictionaryName;
	/// <summary>
	/// Seconds _Init waits for the dictionary request, measured in real time and polled every 0.25
	/// s; at 10 s that is about 40 polls before giving up.
	/// </summary>
	public static float DictionnaryDownloadTimeOut = 10.0f;

	/// <summary>
	/// Base URL; _Init fetches BundleServerPath + "/" + DictionaryName and also hands this value to
	/// the FileBundleProvider it creates.
	/// </summary>
	public string BundleServerPath;
	public string DEBUG_LocalServerPath;
	public string DEBUG_DownloadedBundlePath;

	public BundleData.CustomBundleManagerSetting CustomGameSetting;

	/// <summary>
	/// Parsed dictionary built in _Init from the downloaded or locally stored text;
	/// SetBundleLoaded_Priv reads its Resources to map asset names to bundle files.
	/// </summary>
	private Bundlr.Dictionary.BundlrDictionary _dictionnaryCurrent;
	/// <summary>
	/// Master bundle list last given to SetBundleLoaded_Priv, which IsMasterBundleDownloaded
	/// searches.
	/// </summary>
	private string[] _availlableDownloadedBundle;

	/// <summary>
	/// Material name to the texture slots to reassign, limited to textures that belong to a loaded
	/// master bundle.
	/// </summary>
	private Dictionary<string, List<BundleData.MaterialTextureList>> MaterialUpdateDatabaseCurrentlyLoaded = new Dictionary<string, List<BundleData.MaterialTextureList>>();

	/// <summary>
	/// Asset name to the bundle file names the dictionary lists for it, in dictionary order without
	/// duplicates; material updates use only the first file.
	/// </summary>
	private Dictionary<string, List<string>> _assetNameToBundles = new Dictionary<string, List<string>>();

	/// <summary>
	/// Opened AssetBundles by file name, filled lazily from GetBundleSync; nothing in this class
	/// removes entries, so each file is opened at most once per session.
	/// </summary>
	private Dictionary<string, AssetBundle> _fileToAssetBundle = new Dictionary<string, AssetBundle>();

	[Serializable]
	public class aString { public string[] Value; }
	[Serializable]
	public class aMatTexture { public BundleData.MaterialTextureList[] Value; }

	private static BundleManager _privateInstance;
	/// <summary>
	/// Set while a locked operation runs; UpdateAllLoadedMaterial, DownloadBundle and ForceInit
	/// drop calls made while it is set, and their callbacks are then never called.
	/// </summary>
	private bool _lock = false;

	public enum BundlesStatus
	{
		None = 0,
		NoBundle	= 1,
		Offline		= 2,
		Initing		= 3,
		ValidatingDatabase = 4,
		NeedDownloading		= 5,
		FinishedDownloading	= 6,
		FinishedUpdating	= 7,
		FailedToContactCDN		= 30,
		ErrorDownloadingBundle	= 31,
		DownloadingSkipped		= 32,
	}

	/// <summary>
	/// Static, so it outlives the instance; GetStatus reports it only when an instance exists and
	/// the network looks reachable.
	/// </summary>
	private static BundlesStatus _managerStatus = BundlesStatus.Initing;
	/// <summary>
	/// True while the database is being validated or files are downloading, which keeps a second
	/// _Init from starting.
	/// </summary>
	private static bool _isDownloading { get { return _managerStatus == BundlesStatus.ValidatingDatabase || _managerStatus == BundlesStatus.NeedDownloading; } }
	private bool _manualInit = false;

	public delegate void OnStatusChange (BundlesStatus newStatus, BundlesStatus oldStatus);
	public static event OnStatusChange OnBundleManagerStatusChange;

	public delegate void OnProgressChange (int currentFile, int MaxNumberFile, long TotalSizeDownloaded , long totalSizeToDownload);
	public static event OnProgressChange OnBundleManagerProgress;

	public delegate void MaterialUpdateCompletion ();
	/// <summary>
	/// Completion callback stored by _Lock(true, ...) and called once by the next _Lock(false).
	/// </summary>
	private MaterialUpdateCompletion _callback;

	public delegate void ReturnTexture (Texture newTexture);

	public static void InitInstance()
	{
		GetInstance_FriendOnly();
	}

	/// <summary>
	/// Runs to completion before returning: _UpdateAllLoadedMaterial_Priv ends with _Lock(false),
	/// so the callback fires inside this call.
	/// </summary>
	public static void UpdateAllLoadedMaterial(MaterialUpdateCompletion onCompletionCallback = null)
	{
		BundleManager instance = GetInstance_FriendOnly();

		if (instance == null)
			return;

		if (!instance._lock)
		{
			instance._Lock(true, onCompletionCallback);
			instance._UpdateAllLoadedMaterial_Priv();
		}
	}

	/// <summary>
	/// Checks run in order, so with no prefab the answer is NoBundle and with no network it is
	/// Offline whatever _managerStatus holds.
	/// </summary>
	public static BundlesStatus GetStatus()
	{
		BundleManager instance = GetInstance_FriendOnly();

		if (instance == null)
			return BundlesStatus.NoBundle;

		if (!HavePotentialConnection())
			return BundlesStatus.Offline;

		return _managerStatus;
	}

	/// <summary>
	/// The callback fires from _DownloadBundle_Priv once the status reaches FinishedUpdating and
	/// the lock is released.
	/// </summary>
	public static void DownloadBundle(string bundleName, MaterialUpdateCompletion onCompletionCallback)
	{
		BundleManager instance = GetInstance_FriendOnly();

		if (instance == null)
			return;
		
		if (!instance._lock)
		{
			instance._Lock(true, onCompletionCallback);
			instance.StartCoroutine(instance._DownloadBundle_Priv(bundleName));
		}
	}

	/// <summary>
	/// Despite the name the lookup is synchronous; the callback runs before this returns and may
	/// receive null when no texture is found.
	/// </summary>
	public static void RequestTextureAsync(string textureName, ReturnTexture textureCallback)
	{
		if (textureCallback == null)
			return;
		
		textureCallback(RequestBundledAsset<Texture>(textureName));
	}

	/// <summary>
	/// Resources take priority: an asset present under Resources is returned without touching any
	/// bundle, and bundles are searched only when that load gives null.
	/// </summary>
	public static T RequestBundledAsset<T>(string assetName) where T : UnityEngine.Object
	{
		if (String.IsNullOrEmpty(assetName))
			return null;

		T returnObject = Resources.Load<T>(assetName);

		if(returnObject == null)
		{
			BundleManager instance = GetInstance_FriendOnly();
			
			if(instance != null)
				returnObject = instance.RequestBundledAsset_Priv<T>(assetName);		
		}

		return returnObject;
	}

	/// <summary>
	/// Restarts _Init only when no validation or download is under way; otherwise it just shows the
	/// "CDN_Downloading" view.
	/// </summary>
	public static void ForceInit()
	{
		BundleManager instance = GetInstance_FriendOnly();
		
		if (instance == null)
			return;

		if (!instance._lock )
		{
			if (!_isDownloading)
			{
				SetStatus(BundlesStatus.Initing);
				
				instance._manualInit = true;
				instance.StartCoroutine(_privateInstance._Init());
			}
			else
			{
				ViewManager.Instance.ShowView("CDN_Downloading", null);
			}
		}

	}

	/// <summary>
	/// False until _Init has created the device provider, even if ForceInit has been called.
	/// </summary>
	public static bool IsManualForceInit()
	{
		BundleManager instance = GetInstance_FriendOnly();
		
		if (instance == null || instance._localDeviceProvider == null)
			return false;

		return instance._manualInit;
	}

	/// <summary>
	/// Empty names, a missing instance and a missing provider all answer true, so callers treat the
	/// bundle as usable whenever the manager cannot tell.
	/// </summary>
	public static bool IsMasterBundleDownloaded(string masterBundleName)
	{
		if (String.IsNullOrEmpty(masterBundleName)) 
			return true;

		BundleManager instance = GetInstance_FriendOnly();

		if (instance == null || instance._localDeviceProvider == null)
			return true;

		if (instance.MasterBundleListAlwaysInGame != null && instance.MasterBundleListAlwaysInGame.Contains(masterBundleName))
			return true;

		if (instance._availlableDownloadedBundle != null)
		{
			for (int i = 0; i < instance._availlableDownloadedBundle.Length; i++)
			{
				if (instance._availlableDownloadedBundle[i] == masterBundleName)
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Extra names come first, then progression names not already present; for progression
	/// ["A","B"] and extra ["B","C"] the list is ["B","C","A"]. With no custom dictionary the text
	/// stored on the device is reused, so the update may download nothing new.
	/// </summary>
	private static void ForceBundleUpdate(string[] ExtraBundleToDownload = null, string customDictionnary = null)
	{
		BundleManager instance = GetInstance_FriendOnly();
		
		if (instance == null || instance._localDeviceProvider == null)
			return;

		string[] Bundle = BundleData.BundleToGetFromProgression();

		if (ExtraBundleToDownload != null && ExtraBundleToDownload.Length > 0)
		{
			if (Bundle == null || Bundle.Length == 0)
			{
				Bundle = ExtraBundleToDownload;
			}
			else
			{
				List<string> mergedBundles = new List<string>(ExtraBundleToDownload);
				
				for (int i = 0; i < Bundle.Length; i++)
				{
					if (!mergedBundles.Contains(Bundle[i]))
						mergedBundles.Add(Bundle[i]);
				}
				
				Bundle = mergedBundles.ToArray();
			}
		}

		instance.StartCoroutine(instance._ForceUpdateDictionnary(customDictionnary != null ? customDictionnary : instance._localDeviceProvider.GetDictionnary(), Bundle));
	}

	public static string[] DEBUG_GetAllPotentialMasterBundleList()
	{
		if (_privateInstance != null && _privateInstance.MasterBundleList != null && _privateInstance.MasterBundleList.Count > 0 )
			return _privateInstance.MasterBundleList.ToArray();
		
		return null;
	}
	
	public static string[] DEBUG_GetAllDownloadedMasterBundleList()
	{
		if (_privateInstance != null && _privateInstance._localDeviceProvider != null )
			return _privateInstance._localDeviceProvider.GetDownloadedMasterBundle();
		
		return null;
	}

	/// <summary>
	/// Scans every Material Unity has in memory, not only ones in open scenes, matches them by name
	/// against MaterialUpdateDatabaseCurrentlyLoaded and sets each listed texture slot from its
	/// bundle. It always ends with _Lock(false), even when there is nothing to update.
	/// </summary>
	private void _UpdateAllLoadedMaterial_Priv()
	{
		if (MaterialUpdateDatabaseCurrentlyLoaded != null && MaterialUpdateDatabaseCurrentlyLoaded.Count > 0)
		{
			Material[] allLoadedMaterialInMemory =  Resources.FindObjectsOfTypeAll<Material>();

			if (allLoadedMaterialInMemory != null)
			{
				// Bug fix: With Editor + Bundle, delete AssetBundle right after it's been loaded by it's loaded material seems to give a blank texture (aka pink/rose).
				Dictionary<string, Texture> textureLoadedPreventUnload = new Dictionary<string, Texture>();

				// textureLoadedPreventUnload lives for one pass only: a texture name loaded once
				// is assigned to every later material that uses it instead of being loaded again.
				for (int i = 0; i < allLoadedMaterialInMemory.Length; i++)
				{
					Material currentMat = allLoadedMaterialInMemory[i];

					if (String.IsNullOrEmpty(currentMat.name))
						continue;

					string materialName = currentMat.name;

					if (!MaterialUpdateDatabaseCurrentlyLoaded.ContainsKey(materialName))
						continue;

					List<BundleData.MaterialTextureList> materialTexureToUpdate = MaterialUpdateDatabaseCurrentlyLoaded[materialName];

					if (materialTexureToUpdate == null || materialTexureToUpdate.Count == 0)
						continue;

					for(int j = 0; j < materialTexureToUpdate.Count; j++)
					{
						AssetBundle sourceBundle = null;
						Texture requestedTexture = null;
						string textureResquested = materialTexureToUpdate[j].TextureName;

						if (String.IsNullOrEmpty(textureResquested))
							continue;

						if (textureLoadedPreventUnload.ContainsKey(textureResquested))
						{
							currentMat.SetTexture(materialTexureToUpdate[j].VariableTag, textureLoadedPreventUnload[textureResquested]);
						}
						else
						{
							if (!_assetNameToBundles.ContainsKey(textureResquested))
								continue;

							// Only the first bundle file listed for the texture is opened here,
							// unlike RequestBundledAsset_Priv, which opens every listed file.
							if (_fileToAssetBundle.ContainsKey(_assetNameToBundles[textureResquested][0]))
							{
								sourceBundle = _fileToAssetBundle[_assetNameToBundles[textureResquested][0]];
							}
							else
							{
								// A null result is not cached, so a later pass asks the provider
								// again; the texture slot is simply left unchanged.
								sourceBundle = _localDeviceProvider.GetBundleSync(_assetNameToBundles[textureResquested][0]);

								if(sourceBundle != null)
									_fileToAssetBundle.Add(_assetNameToBundles[textureResquested][0], sourceBundle);
							}
							
							if(sourceBundle != null)
								requestedTexture = sourceBundle.LoadAsset(textureResquested, typeof(Texture)) as Texture;
							
							// Unity's bool conversion is false for null and for destroyed objects,
							// so failed loads leave the material slot alone.
							if(requestedTexture)
							{
								// Try to reuse reference instead because of memory issue on android
								textureLoadedPreventUnload.Add(textureResquested, requestedTexture);
								currentMat.SetTexture(materialTexureToUpdate[j].VariableTag, requestedTexture);
							}
						}
					}
				}
			}
		}

		_Lock(false);
	}

	/// <summary>
	/// Turns a short name into the full asset path listed in SubBundleList, then opens every bundle
	/// file mapped to that path and loads from the first one that opened. For "wall" and an entry
	/// "textures/wall.png", Path.GetFileNameWithoutExtension gives "wall", so "textures/wall.png"
	/// is the name used. Without a match the name is used as given.
	/// </summary>
	private T RequestBundledAsset_Priv<T>(string assetName) where T : UnityEngine.Object
	{
		if (String.IsNullOrEmpty(assetName))
			return null;

		T returnObject = null as T;

		string realAsssetName = assetName;

		if(SubBundleList != null && SubBundleList.Length > 0)
		{
			bool finish = false;
			// finish stops the outer loop at the first matching entry across all sub-bundle lists.
			for(int i = 0; i < SubBundleList.Length && !finish; i++)
			{
				string[] currentCustomSubBundleList = SubBundleList[i].Value;

				if(currentCustomSubBundleList != null && currentCustomSubBundleList.Length > 0)
				{
					for(int j = 0; j < currentCustomSubBundleList.Length; j++)
					{
						if (String.IsNullOrEmpty(currentCustomSubBundleList[j]))
							continue;
	
						// main custom bundle contain the asset
						if(currentCustomSubBundleList[j].Contains(assetName))
						{
							// most likely option
							if(Path.GetFileNameWithoutExtension(currentCustomSubBundleList[j]) == realAsssetName)
							{
								realAsssetName = currentCustomSubBundleList[j];
								finish = true;
								break;
							}
						}
					}
				}
			}
		}

		AssetBundle subBundleReturn = null;
		AssetBundle mainBundle = null;

		// Only assets indexed by SetBundleLoaded_Priv can be found, that is names from the
		// sub-bundle lists of currently loaded master bundles.
		if (!_assetNameToBundles.ContainsKey(realAsssetName))
			return returnObject;

		List<string> bundleList = _assetNameToBundles[realAsssetName];

		// Every listed file is opened and cached; mainBundle ends up as the first one that opened,
		// since later results replace it only while it is still null.
		for(int i = 0; i < bundleList.Count; i++)
		{
			if (String.IsNullOrEmpty(bundleList[i]))
				continue;

			if(_fileToAssetBundle.ContainsKey(bundleList[i]))
			{
				subBundleReturn = _fileToAssetBundle[bundleList[i]];
			}
			else
			{
				subBundleReturn = _localDeviceProvider.GetBundleSync(bundleList[i]);
				
				if(subBundleReturn != null)
					_fileToAssetBundle.Add(bundleList[i], subBundleReturn);
			}
			
			if(i == 0 || mainBundle == null)
				mainBundle = subBundleReturn;
		}
		
		// The as-cast gives null when the asset is missing or has another type than T.
		if(mainBundle != null)
			returnObject = mainBundle.LoadAsset(realAsssetName, typeof(T)) as T;

		return returnObject;
	}

	// PrivateInstance
	private Bundlr.DefaultProviders.FileBundleProvider _localDeviceProvider;

	/// <summary>
	/// Lazy singleton: the prefab copy survives scene loads and _privateInstance is set only once.
	/// _Init starts here only when no validation or download is already marked in the static
	/// status. Returns null whenever the prefab cannot be loaded or instantiated.
	/// </summary>
	public static BundleManager GetInstance_FriendOnly()
	{
		if (_privateInstance == null)
		{
			GameObject BundleManagerPrefab = Resources.Load<GameObject> (FileName);

			if (BundleManagerPrefab == null)
				return null;

			BundleManagerPrefab = GameObject.Instantiate (BundleManagerPrefab) as GameObject;
			
			if (BundleManagerPrefab == null)
				return null;
			
			GameObject.DontDestroyOnLoad (BundleManagerPrefab);
			
			_privateInstance = BundleManagerPrefab.GetComponent<BundleManager> ();

			// Don't init if has init already 
			if (_privateInstance != null && !_isDownloading)
			{
				SetStatus(BundlesStatus.Initing);
				_privateInstance.StartCoroutine(_privateInstance._Init());
			}
		}

		return _privateInstance;
	}

	/// <summary>
	/// Unity's reachability value only says a network interface is available, not that
	/// BundleServerPath answers, so _Init still needs its timeout.
	/// </summary>
	private static bool HavePotentialConnection()
	{
		bool Connection = false;
		
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			Connection = true;
		}

		return Connection;
	}

	/// <summary>
	/// Fires the event only on a real change, with the new status first; setting
	/// FinishedDownloading twice in a row raises one event.
	/// </summary>
	public static void SetStatus(BundlesStatus newStatus)
	{
		BundlesStatus oldStatus = _managerStatus;

		if (oldStatus != newStatus)
		{
			_managerStatus = newStatus;

			if(OnBundleManagerStatusChange != null)
				OnBundleManagerStatusChange(newStatus, oldStatus);
		}
	}

	/// <summary>
	/// Rebuilds both lookup tables for the given master bundles and always ends in
	/// FinishedUpdating. It clears _lock directly without calling _callback. The early returns
	/// leave _assetNameToBundles as it was and leave the material table empty.
	/// </summary>
	private void SetBundleLoaded_Priv(string[] BundleLoaded)
	{
		if (MaterialUpdateDatabaseCurrentlyLoaded == null)
			MaterialUpdateDatabaseCurrentlyLoaded = new Dictionary<string, List<BundleData.MaterialTextureList>>();

		_lock = false;
		_availlableDownloadedBundle = BundleLoaded;
		MaterialUpdateDatabaseCurrentlyLoaded.Clear();

		if (TextureHashIndex == null || TextureHashIndex.Count == 0)
		{
			SetStatus(BundlesStatus.FinishedUpdating);
			return;
		}
		
		if (BundleLoaded == null || BundleLoaded.Length == 0)
		{
			SetStatus(BundlesStatus.FinishedUpdating);
			return;
		}

		// Collects unique asset names from the sub-bundle lists of loaded master bundles; with
		// loaded ["A"], MasterBundleList ["A","B"] and SubBundleList[0] = ["t1","t2"], it yields
		// ["t1","t2"]. Names not in MasterBundleList are skipped, which also keeps the index
		// search from running past the list.
		List<string> allRequestTextureWithLoadedBundle = new List<string>();
		for(int i = 0; i < BundleLoaded.Length; i++)
		{
			if (String.IsNullOrEmpty(BundleLoaded[i]))
				continue;

			if (!MasterBundleList.Contains(BundleLoaded[i]))
				continue;

			int index = 0;
			while(MasterBundleList[index] != BundleLoaded[i])
				index++;

			aString subBundleList = SubBundleList[index];
			if (subBundleList == null || subBundleList.Value == null || subBundleList.Value.Length == 0)
				continue;
			
			for(int j = 0; j < subBundleList.Value.Length; j++)
			{
				if (String.IsNullOrEmpty(subBundleList.Value[j]))
					continue;

				if(!allRequestTextureWithLoadedBundle.Contains(subBundleList.Value[j]))
					allRequestTextureWithLoadedBundle.Add(subBundleList.Value[j]);
			}
		}

		// Optimization: Create index allowed only for asset we currently load 
		// (ex: assets used for Map Inter-Quest but in a different bundle)
		Dictionary<string, List<BundleData.MaterialTextureList>> tempMaterialUpdateDatabaseCurrentlyLoaded = new Dictionary<string, List<BundleData.MaterialTextureList>>();

		// Keeps per material only the texture slots whose texture was collected above; materials
		// left with none are omitted.
		for(int i = 0; i < TextureHashIndex.Count; i++)
		{
			List<BundleData.MaterialTextureList> indexeOfTexturePerMaterial = new List<BundleData.MaterialTextureList>();

			BundleData.MaterialTextureList[] textureList = TextureKeyList[i] != null ? TextureKeyList[i].Value : null;
			if(textureList == null || textureList.Length == 0)
				continue;

			for(int j = 0; j < textureList.Length; j++)
			{
				if (String.IsNullOrEmpty(textureList[j].TextureName))
					continue;

				// The assets are not part of any subBundle
				if(!allRequestTextureWithLoadedBundle.Contains(textureList[j].TextureName))
					continue;

				indexeOfTexturePerMaterial.Add(textureList[j]);
			}

			if(indexeOfTexturePerMaterial.Count == 0)
				continue;
							
			// Add throws on a repeated key, so each material name may appear once in
			// TextureHashIndex.
			tempMaterialUpdateDatabaseCurrentlyLoaded.Add(TextureHashIndex[i], indexeOfTexturePerMaterial);
		}

		// Asset full path win (eg: resource/asset/test.png)
		// but .bundle doesn't understand it (eg: asset/test)

		_assetNameToBundles.Clear(); 
		
		// Matches asset names exactly against dictionary resource names and keeps every distinct
		// non-empty bundle file name; assets with no match get no entry. The collected names are
		// unique, so Add cannot meet a duplicate key.
		if(_dictionnaryCurrent != null)
		{
			List<Bundlr.Dictionary.ResourceDescription> currentResource = new List<Bundlr.Dictionary.ResourceDescription>(_dictionnaryCurrent.Resources);
			
			if(currentResource != null && currentResource.Count > 0)
			{
				for(int i = 0; i < allRequestTextureWithLoadedBundle.Count; i++)
				{
					List<string> matchingBundle = new List<string>();
					
					if(string.IsNullOrEmpty(allRequestTextureWithLoadedBundle[i]))
						continue;
					
					for(int j = 0; j < currentResource.Count; j++)
					{
						if(string.IsNullOrEmpty(currentResource[j].Name))
							continue;
						
						// Special case but unittexture assetName = unittexture, not resource/textureBoard/unittexture
						if(allRequestTextureWithLoadedBundle[i] == currentResource[j].Name)
						{
							foreach(var b in currentResource[j].Bundles)
							{
								if (String.IsNullOrEmpty(b.Name))
								{
								}
								else
								{
									if(matchingBundle.Contains(b.Name))
										continue;
									
									matchingBundle.Add(b.Name);
								}
							}
						}
					}
					
					if(matchingBundle.Count == 0)
						continue;
					
					_assetNameToBundles.Add(allRequestTextureWithLoadedBundle[i], matchingBundle);
				}
			}
		}

		// The new material table is swapped in only at the end, after the asset map has been
		// rebuilt.
		MaterialUpdateDatabaseCurrentlyLoaded = tempMaterialUpdateDatabaseCurrentlyLoaded;
		SetStatus(BundlesStatus.FinishedUpdating);
	}

	private IEnumerator _DownloadBundle_Priv(string bundleName)
	{
		// is bundle to download a master one ?
		if (!MasterBundleList.Contains(bundleName))
			yield break;

		// A null provider means _Init has not created one yet.
		if (_localDeviceProvider == null)
			yield break;

		string[] BundleList = _localDeviceProvider.GetDownloadedMasterBundle();
		bool alreadyDownloaded = false;
		if(BundleList != null)
		{
			// Search currently owned Bundle
			for(int i = 0; i < BundleList.Length && alreadyDownloaded != false; i++)
			{
				if(BundleList[i] == bundleName)
				{
					yield break;
				}
			}
		}

		// with download mask Bundle needed
		ForceBundleUpdate(new string[] {bundleName});
		
		// The lock is released, and the callback fires, once the update has finished and the
		// bundle tables are rebuilt.
		while (_managerStatus != BundlesStatus.FinishedUpdating)
			yield return null;

		// Releases the lock and calls the callback given to DownloadBundle.
		_Lock(false);

		yield break;
	}

	/// <summary>
	/// Creates the device provider and starts from its stored dictionary text. When the network
	/// looks reachable it fetches the server dictionary, replacing that text on success; on failure
	/// or when offline it keeps the stored text and rebuilds tables from the stored master bundle
	/// list. Only a successful fetch leads to ForceBundleUpdate.
	/// </summary>
	private IEnumerator _Init()
	{
		_lock = true;

		bool error = false;

		SetStatus(BundlesStatus.ValidatingDatabase);
		
		_localDeviceProvider = new Bundlr.DefaultProviders.FileBundleProvider(BundleServerPath, BundleExtention);

		string content = _localDeviceProvider != null ? _localDeviceProvider.GetDictionnary() : null;
		
		string[] ListAlreadyDownloadedMasterBundle = null;
		
		if (HavePotentialConnection ()) 
		{
			WWW dictionaryRequest = new WWW(BundleServerPath + "/" + DictionaryName);
			float wwwTimeOutTS = Time.realtimeSinceStartup;
			// Waits until the request finishes, reports an error or runs past
			// DictionnaryDownloadTimeOut, whichever comes first.
			while (!dictionaryRequest.isDone && string.IsNullOrEmpty(dictionaryRequest.error) && Time.realtimeSinceStartup - wwwTimeOutTS < DictionnaryDownloadTimeOut)
			{
				yield return new WaitForSeconds(0.25f);
			}

			if (dictionaryRequest.isDone && string.IsNullOrEmpty(dictionaryRequest.error))
			{
				content = dictionaryRequest.text;
			}
			else
			{
				// Only a request that is still pending, that is one that timed out, is disposed.
				if(!dictionaryRequest.isDone && string.IsNullOrEmpty(dictionaryRequest.error))
					dictionaryRequest.Dispose();
				
				error = true;
				
				// The stored master bundle list is reused only when the provider's schema marker
				// matches DictionaryName; otherwise null is passed on and no bundle counts as
				// loaded.
				if(_localDeviceProvider != null && _localDeviceProvider.IsSkemaVersion(DictionaryName))
					ListAlreadyDownloadedMasterBundle = _localDeviceProvider.GetDownloadedMasterBundle();
				
				SetStatus(BundlesStatus.FailedToContactCDN);
			}
		}
		else
		{
			SetStatus(BundlesStatus.Offline);
			
			if(_localDeviceProvider != null)
			{
				error = true;

				if(_localDeviceProvider.IsSkemaVersion(DictionaryName))
					ListAlreadyDownloadedMasterBundle = _localDeviceProvider.GetDownloadedMasterBundle();
			}
		}

		// On failure content still holds the stored text, so _dictionnaryCurrent is built from it
		// and lookups keep working.
		if(!string.IsNullOrEmpty(content))
		{
			_dictionnaryCurrent = new Bundlr.Dictionary.BundlrDictionary();
			_dictionnaryCurrent.Load(content);
		}

		if(error || string.IsNullOrEmpty(content))
		{
			SetBundleLoaded_Priv(ListAlreadyDownloadedMasterBundle);
		}
		else
		{
			if(_localDeviceProvider != null)
			{
				// Force instead of update to cut request due to dictonnary time of check "last modif"
				ForceBundleUpdate(null, content);
			}
			else
			{
				SetBundleLoaded_Priv(null);
			}
		}

		// _lock is cleared once this step ends; a download started by ForceBundleUpdate runs on in
		// its own coroutine and is tracked only through _managerStatus.
		_lock = false;
		yield break;
	}

	/// <summary>
	/// Works out the bundle files the master bundles need, downloads the missing ones, deletes
	/// surplus ones and stores the dictionary, master list and schema marker, then rebuilds the
	/// lookup tables. The file work runs only when the dictionary text changed, a new master bundle
	/// was added or the schema marker does not match.
	/// </summary>
	private IEnumerator _ForceUpdateDictionnary(string content, string[] newBundleDownloaded = null)
	{
		// Dereferences the provider at once; ForceBundleUpdate, its only starter, has already
		// checked it is not null.
		string[] ListAlreadyDownloadedMasterBundle = _localDeviceProvider.GetDownloadedMasterBundle();

		string[] NewListAlreadyDownloadedMasterBundle = ListAlreadyDownloadedMasterBundle;

		bool newDownload = false;

		// Stored ["A"] and new ["A","B"] give ["A","B"] with newDownload true; new ["A"] alone
		// changes nothing and leaves newDownload false.
		if(newBundleDownloaded != null && newBundleDownloaded.Length > 0)
		{
			List<string> downloadedBundles = null;

			if(ListAlreadyDownloadedMasterBundle == null || ListAlreadyDownloadedMasterBundle.Length == 0)
			{
				downloadedBundles = new List<string>();
			}
			else
			{
				downloadedBundles = new List<string>(ListAlreadyDownloadedMasterBundle);
			}


			for(int i = 0; i < newBundleDownloaded.Length; i++)
			{
				if (String.IsNullOrEmpty(newBundleDownloaded[i]))
					continue;

				if(!downloadedBundles.Contains(newBundleDownloaded[i]))
				{
					downloadedBundles.Add(newBundleDownloaded[i]);
					newDownload = true;
				}
			}

			if(newDownload)
				NewListAlreadyDownloadedMasterBundle = downloadedBundles.Count > 0 ? downloadedBundles.ToArray() : null;
		}

		bool invalidSkema = false;

		if(_localDeviceProvider != null && !_localDeviceProvider.IsSkemaVersion(DictionaryName))
			invalidSkema = true;

		if (!string.IsNullOrEmpty(content) && _localDeviceProvider != null)
		{
			string oldDictionnary = _localDeviceProvider.GetDictionnary();

			if(oldDictionnary != content || (newDownload || invalidSkema) )
			{
				List<string> FilesWeHave = new List<string>();
				List<string> FilesWeNeed = new List<string>();
				List<string> FilesMustDownload = new List<string>();
				List<string> FilesMustDelete = new List<string>();
				
				List<Bundlr.Dictionary.ResourceDescription> listNew = null;
				
				Dictionary<string, List<string>> FilePerBundle = new Dictionary<string, List<string>>();
				
				string[] oldFileList = _localDeviceProvider.GetDownloadedFiles();

				if(oldFileList != null && oldFileList.Length > 0)
					FilesWeHave = new List<string>(oldFileList);
				
				// Without master bundles FilesWeNeed stays empty, so every file on the device is
				// marked for deletion.
				if (NewListAlreadyDownloadedMasterBundle != null && NewListAlreadyDownloadedMasterBundle.Length > 0 && !String.IsNullOrEmpty(content))
				{
					Bundlr.Dictionary.BundlrDictionary newDict = new Bundlr.Dictionary.BundlrDictionary();
					newDict.Load(content);
					
					listNew = new List<Bundlr.Dictionary.ResourceDescription>(newDict.Resources);
					
					for (int i = 0; i < NewListAlreadyDownloadedMasterBundle.Length; i++)
					{
						string BundleName = NewListAlreadyDownloadedMasterBundle[i];
						
						if (String.IsNullOrEmpty(BundleName))
							continue;

						if (!MasterBundleList.Contains(BundleName))
							continue;

						FilePerBundle.Add(BundleName, new List<string> ());
						
						int indexSubBundle = MasterBundleList.IndexOf(BundleName);
						
						if (indexSubBundle >= MasterBundleList.Count)
							continue;
						
						aString subBundleList = SubBundleList[indexSubBundle];
						
						if (subBundleList == null || subBundleList.Value == null || subBundleList.Value.Length == 0)
							continue;

						for (int j = 0; j < subBundleList.Value.Length; j++)
						{
							string subBundleName = subBundleList.Value[j];

							if (String.IsNullOrEmpty(subBundleName))
								continue;

							for (int k = 0; k < listNew.Count; k++)
							{
								if (String.IsNullOrEmpty(listNew[k].Name))
									continue;
								
								if (listNew[k].Name != subBundleName)
									continue;
								
								foreach (Bundlr.Dictionary.BundleDescription bdl in listNew[k].Bundles)
								{
									if(!FilePerBundle[BundleName].Contains(bdl.Name))
										FilePerBundle[BundleName].Add(bdl.Name);

									if (FilesWeNeed.Contains(bdl.Name))
										continue;

									FilesWeNeed.Add(bdl.Name);
								}
							}
						}
					}
				}
				
				// FilesMustDelete is files held but not needed and FilesMustDownload is files
				// needed but not held; holding [x,y] and needing [y,z] deletes [x] and downloads
				// [z].
				for (int k = 0; k < FilesWeHave.Count; k++)
				{
					if (String.IsNullOrEmpty(FilesWeHave[k]))
						continue;

					if (FilesWeNeed.Contains(FilesWeHave[k]))
						continue;

					if (FilesMustDelete.Contains(FilesWeHave[k]))
						continue;
					
					FilesMustDelete.Add(FilesWeHave[k]);
				}
				
				for (int k = 0; k < FilesWeNeed.Count; k++)
				{
					if (String.IsNullOrEmpty(FilesWeNeed[k]))
						continue;

					if (FilesWeHave.Contains(FilesWeNeed[k]))
						continue;

					if (FilesMustDownload.Contains(FilesWeNeed[k]))
						continue;
					
					FilesMustDownload.Add(FilesWeNeed[k]);
				}
				
				// When only deletions are due, no NeedDownloading status or progress event is
				// raised.
				if (FilesMustDownload.Count > 0)
				{
					SetStatus(BundlesStatus.NeedDownloading);

					long[] SizeArray = new long[FilesMustDownload.Count];
					long totalFileSize = 0;

					// Compute total size 
					for (int i = 0; i < FilesMustDownload.Count; i++)
					{
						// Setting j to listNew.Count together with the break ends both loops at
						// the first matching file; listNew is set here because FilesWeNeed can
						// only be filled after it is built.
						for(int j = 0; j < listNew.Count; j++)
						{
							foreach (Bundlr.Dictionary.BundleDescription bdl in listNew[j].Bundles)
							{
								if(bdl.Name == FilesMustDownload[i])
								{
									SizeArray[i] = bdl.Size;
									j = listNew.Count;
									totalFileSize += bdl.Size;
									break;
								}
							}
						}
					}


					// With a mismatched schema marker, state is stored before any download: only
					// master bundles whose files are all present are recorded, surplus files are
					// deleted, and the new dictionary and marker are saved.
					if(invalidSkema)
					{
						List<string> CurrentlyValidBundle = new List<string>();

						for(int i = 0; i < NewListAlreadyDownloadedMasterBundle.Length; i++)
						{
							if(!FilePerBundle.ContainsKey(NewListAlreadyDownloadedMasterBundle[i]))
								continue;

							List<string> localList = FilePerBundle[NewListAlreadyDownloadedMasterBundle[i]];

							bool IsUpToDate = true;
							for(int j = 0; j < localList.Count && IsUpToDate != false; j++)
							{
								IsUpToDate = !FilesMustDownload.Contains(localList[j]);
							}

							if(IsUpToDate)
								CurrentlyValidBundle.Add(NewListAlreadyDownloadedMasterBundle[i]);
						}

						if(FilesMustDelete.Count > 0)
						{
							_localDeviceProvider.DeleteFiles(FilesMustDelete.ToArray());
							FilesMustDelete.Clear ();
						}

						_localDeviceProvider.SetDownloadedMasterBundle(CurrentlyValidBundle.Count > 0 ? CurrentlyValidBundle.ToArray() : null);
						_localDeviceProvider.UpdateDictionnary (content);
						_localDeviceProvider.SetSkemaVersion(DictionaryName);
					}

					// Send initial Callback

					if(OnBundleManagerProgress != null)
						OnBundleManagerProgress(0, FilesMustDownload.Count, 0, totalFileSize);

					long CumulSize = 0;

					// The retry budget is shared by all files: three failures anywhere are retried
					// and the fourth stops the whole download.
					int retryLeft = 3;
					
					Bundlr.DefaultProviders.FileBundleProvider.DownloadRequest Completer = new Bundlr.DefaultProviders.FileBundleProvider.DownloadRequest();
					for (int i = 0; i < FilesMustDownload.Count; i++)
					{
						Completer.Failed = false;

						yield return StartCoroutine(_localDeviceProvider.UpdateFile(FilesMustDownload[i], Completer));

						// Retry if failed (retry 3 time)

						if(Completer.Failed)
						{
							if(retryLeft > 0)
							{
								retryLeft -= 1;
								// Decrementing i makes the loop's i++ retry the same file.
								i -= 1;
							}
							else
							{
								// Both statuses are raised, then tables are rebuilt from the list
								// stored before the merge, so newly requested bundles do not count
								// as loaded; files already fetched stay on the device.
								SetStatus(BundlesStatus.ErrorDownloadingBundle);
								SetStatus(BundlesStatus.FinishedDownloading);
								
								SetBundleLoaded_Priv(ListAlreadyDownloadedMasterBundle);
								yield break;
							}
						}
						else
						{
	
							// currentFile is the zero-based index of the finished file, so three
							// files report 0, 0, 1 and 2, then the closing event reports 3 of 3.
							CumulSize += SizeArray[i];

							// Send new callback
							if(OnBundleManagerProgress != null)
								OnBundleManagerProgress(i, FilesMustDownload.Count, CumulSize, totalFileSize);
						}
					}

					// Send ending callback
					if(OnBundleManagerProgress != null)
						OnBundleManagerProgress(FilesMustDownload.Count, FilesMustDownload.Count, totalFileSize, totalFileSize);
					
					SetStatus(BundlesStatus.FinishedDownloading);
				}
				

				// With a matching schema marker, surplus files are deleted only after every
				// download has succeeded.
				if (FilesMustDelete.Count > 0)
				{
					_localDeviceProvider.DeleteFiles(FilesMustDelete.ToArray());
				}
				
				_localDeviceProvider.UpdateDictionnary (content);
				_localDeviceProvider.SetDownloadedMasterBundle(NewListAlreadyDownloadedMasterBundle);
				_localDeviceProvider.SetSkemaVersion(DictionaryName);
			}
		}

		// FinishedUpdating, set by SetBundleLoaded_Priv, is what _DownloadBundle_Priv waits for.
		SetStatus(BundlesStatus.FinishedDownloading);
		SetBundleLoaded_Priv(NewListAlreadyDownloadedMasterBundle);
	}

	/// <summary>
	/// Locking replaces any stored callback. Unlocking clears _callback before calling it, so a
	/// callback that starts a new locked operation keeps the callback that operation stored.
	/// </summary>
	private void _Lock(bool lockInstance,  MaterialUpdateCompletion onCompletionCallback = null)
	{
		if(lockInstance)
		{
			_lock = lockInstance;
			_callback = onCompletionCallback;
		}
		else
		{
			_lock = false;
			
			if(_callback != null)
			{
				MaterialUpdateCompletion tempCallback = _callback;
				_callback = null;

				tempCallback ();
			}
		}
	}
}

/*
 * Loads and tracks Unity asset bundles for the game. Initialize fetches the platform manifest
 * bundle and a per-bundle size table from a CDN, works out which bundles the client manifest needs
 * up front, and downloads them in one throttled batch. Later requests go through GetAssetAsync and
 * GetSceneAsync. These either wrap a bundle that is already loaded, or start (or join) a download
 * of the bundle and its missing dependencies. The shared state is two dictionaries:
 * _loadedAssetBundles holds reference-counted entries by name, and _downloadingBundles holds the
 * coroutine fetching each name. The unload methods lower those counts, while Reset and Dispose
 * stop downloads and unload everything; Initialize must finish first, because dependency lists and
 * hashes come from the manifest it sets.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.ResourceServices;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Game.Data;
using Source.Game.Settings;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
using StorageResponse = Source.Core.StorageServices.StorageResponse;

namespace Source.Core.AssetBundleServices;

public sealed class AssetBundleService : IAssetBundleService, IDisposable
{
	/// <summary>
	/// Download batches larger than this many bytes raise DownloadStart and wait for CanDownload
	/// before any request starts; smaller batches begin at once.
	/// </summary>
	private const int MinDownloadSize = 10 * 1048576; //10MB
	private const int Deprioritize = -1;
	
	private ISBMLog _logger;
	/// <summary>
	/// Comes from the platform bundle loaded in Initialize; it supplies dependency lists and server
	/// hashes, so dependency lookups only log errors until it is set.
	/// </summary>
	private AssetBundleManifest _manifest;
	/// <summary>
	/// Entries are created lazily by GetLoadedAssetBundle, so a key can exist while its Bundle is
	/// still null, meaning requested but not yet loaded. Dispose sets this to null.
	/// </summary>
	private Dictionary<string, LoadedAssetBundle> _loadedAssetBundles;
	private BuildSettings _buildSettings;
	private ICoroutine _coroutineService;
	/// <summary>
	/// Fraction of totalBytes received so far in the current batch, recomputed on every frame of
	/// DownloadVersionedAssetBundleMulti.
	/// </summary>
	private float _downloadProgress;
	/// <summary>
	/// Set by FailInitialization, AbortDownloads and download errors; only the start of Initialize
	/// clears it.
	/// </summary>
	private bool _hasFailed;
	private string _platform;
	private string _cdnURL;
	/// <summary>
	/// Selects reading the platform bundle from persistent storage and building URLs from
	/// StreamingAssets instead of the CDN; Initialize sets it to false.
	/// </summary>
	private bool _isOffline;
	/// <summary>
	/// Set once Initialize gets past the manifest stage, even when later downloads failed.
	/// CollectAllAsset waits on it, and a second Initialize uses it to Reset first.
	/// </summary>
	private bool _loaded;
	private InternetReachabilityVerifier _verifier;
	/// <summary>
	/// Maps each bundle name to the coroutine downloading it. One coroutine can appear under
	/// several names when a bundle and its dependencies are fetched as one batch.
	/// </summary>
	private Dictionary<string, SYBEVANCoroutine> _downloadingBundles;
	private ResourceSettings _resourceSettings;
	/// <summary>
	/// Lists the bundles and asset references to preload, plus the bundles shipped with the install
	/// and their hashes.
	/// </summary>
	private ClientManifest _clientManifest;
	/// <summary>
	/// Per-bundle byte sizes read from Contents.json, used to total download sizes for progress
	/// reports and the large-download prompt.
	/// </summary>
	private AssetBundleContentSize _assetBundleContentSize;

	[Inject] public BuildSettings BuildSettings { set => _buildSettings = value; }
	[Inject] public ICoroutine CoroutineService { set => _coroutineService = value; }
	[Inject] public InternetReachabilityVerifier InternetReachabilityVerifier { set => _verifier = value; }
	/// <summary>
	/// Holds the persistent copy of the platform bundle, which is written on the online path and
	/// read on the offline path.
	/// </summary>
	[Inject] public IStorageService StorageService { get; set; }

	public bool Loaded => _loaded;
	public bool HasFailed => _hasFailed;
	/// <summary>
	/// Gate for large downloads: DownloadVersionedAssetBundleMulti spins each frame until a
	/// DownloadStart listener sets this to true. Reset sets it back to false.
	/// </summary>
	public bool CanDownload { get; set; }
	public Dictionary<string, LoadedAssetBundle> LoadedAssetBundles => _loadedAssetBundles;

	/// <summary>
	/// Only creates the dictionaries. The injected properties and Initialize must supply settings,
	/// the coroutine runner and the manifest before any bundle can load.
	/// </summary>
	public AssetBundleService(ISBMLog logger, ResourceSettings resourceSettings)
	{
		_loadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
		_downloadingBundles = new Dictionary<string, SYBEVANCoroutine>();
		_logger = logger;
		_resourceSettings = resourceSettings;

		_downloadProgress = 0f;
	}

	/// <summary>
	/// Stop all coroutines when Service is removed
	/// </summary>
	public void Reset()
	{
		// Stops every in-flight download coroutine before the map of them is cleared.
		if (_downloadingBundles.Count > 0)
		{
			foreach (KeyValuePair<string, SYBEVANCoroutine> kvp in _downloadingBundles)
			{
				kvp.Value.Stop();
			}

			_downloadingBundles.Clear();
		}

		// Unload(true) also destroys assets already loaded from each bundle, so objects handed out
		// earlier become invalid.
		if (_loadedAssetBundles != null && _loadedAssetBundles.Count > 0)
		{
			foreach (KeyValuePair<string, LoadedAssetBundle> kvp in _loadedAssetBundles)
			{
				if (kvp.Value.Bundle != null)
				{
					kvp.Value.Bundle.Unload(true);
				}
			}

			_loadedAssetBundles.Clear();
		}

		_downloadProgress = 0f;
		// Clearing this means the next large batch asks for permission again.
		CanDownload = false;
	}

	/// <summary>
	/// Does what Reset does, then unloads every bundle Unity still holds, including any not in the
	/// map, and nulls both dictionaries, so it is the last call made on the service.
	/// </summary>
	public void Dispose()
	{
		if (_downloadingBundles.Count > 0)
		{
			foreach (KeyValuePair<string, SYBEVANCoroutine> kvp in _downloadingBundles)
			{
				kvp.Value.Stop();
			}

			_downloadingBundles.Clear();
		}

		if (_loadedAssetBundles != null && _loadedAssetBundles.Count > 0)
		{
			foreach (KeyValuePair<string, LoadedAssetBundle> kvp in _loadedAssetBundles)
			{
				if (kvp.Value.Bundle != null)
				{
					kvp.Value.Bundle.Unload(true);
				}
			}

			_loadedAssetBundles.Clear();
		}

		AssetBundle.UnloadAllAssetBundles(true);
		_downloadingBundles = null;
		_loadedAssetBundles = null;
	}

	/// <summary>
	/// Coroutine that callers must run to completion. Failures are recorded in HasFailed rather
	/// than thrown, so callers check it afterwards. The steps are: check the CDN URL, optionally
	/// clear Unity's cache, fetch the platform bundle and Contents.json, collect the bundles the
	/// client manifest needs, then download them in one batch.
	/// </summary>
	public IEnumerator Initialize(string platform, string cdnURL, ClientManifest clientManifest)
	{
		_hasFailed = false;

		_platform = platform;
		_cdnURL = cdnURL;
		_isOffline = false;
		_clientManifest = clientManifest;

		// Without a CDN URL nothing can be fetched, so this fails, and Reset clears any bundles
		// left from a previous run.
		if (string.IsNullOrEmpty(_cdnURL))
		{
			FailInitialization("Download failure CDNURL is null");
			yield break;
		}

		List<string> cachePaths = new List<string>();
		Caching.GetAllCachePaths(cachePaths);
		for (int i = 0; i < cachePaths.Count; i++)
		{
			_logger.Log("Cache path: {0}", cachePaths[i]);
		}

		_logger.Log("PersistentData path: {0}", Application.persistentDataPath);
		_logger.Log("StreamingAssets path: {0}", Application.streamingAssetsPath);
		_logger.Log("CDN path: {0}", _cdnURL);

		// A second call unloads everything from the first run before downloading again.
		if (_loaded)
		{
			Reset();
		}

		// ClearCaching wipes Unity's bundle cache, so every bundle is downloaded fresh.
		if (_resourceSettings.ClearCaching)
		{
			Caching.defaultCache.ClearCache();
			Caching.ClearCache();
		}

		// Copied to a local so a listener that unsubscribes between the null check and the call
		// cannot cause a null invocation.
		DownloadProgressHandler progressHandler = DownloadProgress;

		// Load the platform asset bundle from persistent storage or from CDN to overwrite persistent data
		if (!string.IsNullOrEmpty(_platform))
		{
			// Online path: the platform bundle is fetched raw and stored in persistent data, then
			// the size table is read. A failure in either step sets _hasFailed, which is checked
			// below.
			if (!_isOffline)
			{
				yield return DownloadAndStoreAssetBundle(_platform);
				yield return DownloadAssetBundleFileSizes();
			}
			else
			{
				// Offline path: reads the copy that DownloadAndStoreAssetBundle wrote during an
				// earlier online run. A read error is only logged before the load is attempted.
				StorageResponse response = StorageService.ReadBytes(out byte[] data, LocationDirectory.PersistentData, _platform);
				if (response.Code != StatusCode.Success)
				{
					_logger.LogError("Could not read Manifest from storage. Error: {0}", response);
				}

				AssetBundle assetBundle = AssetBundle.LoadFromMemory(data);
				AddToLoadedBundles(_platform, assetBundle);
			}

			// Stops before the manifest work when either download step has failed.
			if (_hasFailed)
			{
				yield break;
			}

			_logger.Log("Getting Platform Bundle: {0}", platform);

			LoadedAssetBundle manifestBundle = GetLoadedAssetBundle(_platform);
			if (manifestBundle != null)
			{
				// Loads the AssetBundleManifest asset out of the platform bundle, after reporting
				// progress 0 under the bundle's name.
				AssetBundleManifestAsyncOperation operation =
					new AssetBundleManifestAsyncOperation(manifestBundle, AssetBundleUtility.AssetBundleManifestName);
				if (progressHandler != null && manifestBundle.Bundle != null)
				{
					progressHandler(manifestBundle.Bundle.name, 0);
				}

				yield return operation;

				// From here on, _manifest supplies dependency lists and hashes to every other
				// method.
				_manifest = operation.Asset;

				List<string> assetBundlesToLoad = new();

				float totalBundlesLoadTime = Time.time;


				if (_manifest != null && _loadedAssetBundles != null && _clientManifest != null)
				{
					_logger.Log("Downloading Remaining Assets: {0}", _resourceSettings.DownloadRemainingAssets);
					// With DownloadRemainingAssets off, only the bundles the client manifest names
					// are collected, plus their direct dependencies. With it on, every bundle in
					// the manifest is queued.
					if (!_resourceSettings.DownloadRemainingAssets)
					{
						// OtherBundles are given directly by type, so their bundle names come from
						// NonAllocToString without loading any asset.
						List<AssetBundleType> otherAssetBundles = clientManifest.OtherBundles;
						int otherBundleCount = otherAssetBundles.Count;

						for (int i = 0; i < otherBundleCount; i++)
						{
							AssetBundleType current = otherAssetBundles[i];
							string assetBundleName = current.NonAllocToString();
							// Only direct dependencies are added here; the dependencies of those
							// dependencies are not walked.
							string[] dependencies = _manifest.GetDirectDependencies(assetBundleName);

							int dependencyCount = dependencies.Length;
							if (_resourceSettings.VerboseLogging.ClientManfiest)
							{
								_logger.Log("Loading Other Bundle: Name: {0}", assetBundleName);
							}

							for (int j = 0; j < dependencyCount; j++)
							{
								string elem = dependencies[j];
								if (_resourceSettings.VerboseLogging.ClientManfiest)
								{
									_logger.Log("\tFound Other Dependency: {0}", elem);
								}

								// The Contains checks keep the list free of duplicates, and
								// dependencies go in before the bundle that needs them.
								if (!assetBundlesToLoad.Contains(elem))
								{
									assetBundlesToLoad.Add(elem);
								}
							}

							if (!assetBundlesToLoad.Contains(assetBundleName))
							{
								assetBundlesToLoad.Add(assetBundleName);
							}
						}

						// Loop through weapons and gather all bundles needed to load
						List<AssetReference> weaponTypes = clientManifest.WeaponTypes;
						// Each weapon entry is a data asset that must be loaded first to learn
						// which bundle holds its menu prefab. GetAssetAsync may itself start a
						// download if that data bundle is not loaded yet.
						int weaponCount = weaponTypes.Count;
						if (_resourceSettings.VerboseLogging.ClientManfiest)
						{
							_logger.Log("Loading Weapons: Count: {0}", weaponCount);
						}

						for (int i = 0; i < weaponCount; i++)
						{
							AssetReference weaponTypeAssetReference = weaponTypes[i];
							// Invalid references are logged and skipped. A null operation fails
							// initialization, and break leaves only this loop, so the later
							// categories are still walked and the failure is reported at the end.
							if (weaponTypeAssetReference.IsValid())
							{
								AssetBundleLoadAsyncOperation<WeaponTypeVisualData> weaponTypeOperation =
									GetAssetAsync<WeaponTypeVisualData>(weaponTypeAssetReference);
								if (weaponTypeOperation == null)
								{
									FailInitialization(string.Format("Unable to retrieve AssetReference for: {0}",
										typeof(AvatarTypeVisualData)));
									break;
								}

								// Waits for the data asset. GetAssetAsync also raises the data
								// bundle's reference count, which keeps that bundle resident.
								yield return weaponTypeOperation;

								WeaponTypeVisualData weaponType = weaponTypeOperation.Asset;
								string weaponBundle = weaponType.MenuPrefab.AssetBundle;
								string[] weaponDependencies = _manifest.GetDirectDependencies(weaponBundle);
								int count = weaponDependencies.Length;
								if (_resourceSettings.VerboseLogging.ClientManfiest)
								{
									_logger.Log("WeaponBundle: {0}", weaponBundle);
								}

								for (int j = 0; j < count; j++)
								{
									string elem = weaponDependencies[j];
									if (_resourceSettings.VerboseLogging.ClientManfiest)
									{
										_logger.Log("\tFound Weapon Dependency: {0}", elem);
									}

									if (!assetBundlesToLoad.Contains(elem))
									{
										assetBundlesToLoad.Add(elem);
									}
								}

								if (!assetBundlesToLoad.Contains(weaponBundle))
								{
									assetBundlesToLoad.Add(weaponBundle);
								}
							}
							else
							{
								_logger.LogError(
									"{0} Reference is invalid at Index: {1} AssetReference: {2}",
									typeof(WeaponTypeVisualData),
									i, weaponTypeAssetReference);
							}
						}

						// Loop through avatar types and gather all bundles needed to load
						List<AssetReference> avatarTypes = clientManifest.AvatarTypes;
						// Avatar types contribute the bundle of their sprite atlas rather than a
						// menu prefab.
						int avatarTypeCount = avatarTypes.Count;
						if (_resourceSettings.VerboseLogging.ClientManfiest)
						{
							_logger.Log("Loading Avatar Types: Count: {0}", avatarTypeCount);
						}

						for (int i = 0; i < avatarTypeCount; i++)
						{
							AssetReference avatarTypeReference = avatarTypes[i];
							if (avatarTypeReference.IsValid())
							{
								AssetBundleLoadAsyncOperation<AvatarTypeVisualData> avatarTypeOperation =
									GetAssetAsync<AvatarTypeVisualData>(avatarTypeReference);
								if (avatarTypeOperation == null)
								{
									FailInitialization(string.Format("Unable to retrieve AssetReference for: {0}",
										typeof(AvatarTypeVisualData)));
									break;
								}

								yield return avatarTypeOperation;

								AvatarTypeVisualData avatarTypeData = avatarTypeOperation.Asset;
								string avatarsTypeBundle = avatarTypeData.AvatarsSpriteAtlas.AssetBundle;
								string[] avatarTypeDependencies = _manifest.GetDirectDependencies(avatarsTypeBundle);
								int count = avatarTypeDependencies.Length;
								if (_resourceSettings.VerboseLogging.ClientManfiest)
								{
									_logger.Log("AvatarType: {0}", avatarsTypeBundle);
								}

								for (int j = 0; j < count; j++)
								{
									string elem = avatarTypeDependencies[j];
									if (_resourceSettings.VerboseLogging.ClientManfiest)
									{
										_logger.Log("\tFound Avatar Type Dependency: {0}", elem);
									}

									if (!assetBundlesToLoad.Contains(elem))
									{
										assetBundlesToLoad.Add(elem);
									}
								}

								if (!assetBundlesToLoad.Contains(avatarsTypeBundle))
								{
									assetBundlesToLoad.Add(avatarsTypeBundle);
								}
							}
							else
							{
								_logger.LogError(
									"{0} Reference is invalid at Index: {1} AssetReference: {2}",
									typeof(AvatarTypeVisualData),
									i, avatarTypeReference);
							}
						}

						// Loop through avatar and gather all bundles needed to load
						List<AssetReference> avatars = clientManifest.Avatars;
						// Avatars, like weapons and perks, contribute the bundle of their menu
						// prefab.
						int avatarCount = avatars.Count;
						if (_resourceSettings.VerboseLogging.ClientManfiest)
						{
							_logger.Log("Loading Avatars: Count: {0}", avatarCount);
						}

						for (int i = 0; i < avatarCount; i++)
						{
							AssetReference avatarAssetReference = avatars[i];
							if (avatarAssetReference.IsValid())
							{
								AssetBundleLoadAsyncOperation<AvatarVisualData> avatarOperation =
									GetAssetAsync<AvatarVisualData>(avatarAssetReference);
								if (avatarOperation == null)
								{
									FailInitialization(string.Format("Unable to retrieve AssetReference for: {0}",
										typeof(AvatarVisualData)));
									break;
								}

								yield return avatarOperation;

								AvatarVisualData avatarData = avatarOperation.Asset;
								string avatarBundle = avatarData.MenuPrefab.AssetBundle;
								string[] avatarDependencies = _manifest.GetDirectDependencies(avatarBundle);
								int count = avatarDependencies.Length;
								if (_resourceSettings.VerboseLogging.ClientManfiest)
								{
									_logger.Log("WeaponBundle: {0}", avatarBundle);
								}

								for (int j = 0; j < count; j++)
								{
									string elem = avatarDependencies[j];
									if (_resourceSettings.VerboseLogging.ClientManfiest)
									{
										_logger.Log("\tFound Avatar Dependency: {0}", elem);
									}

									if (!assetBundlesToLoad.Contains(elem))
									{
										assetBundlesToLoad.Add(elem);
									}
								}

								if (!assetBundlesToLoad.Contains(avatarBundle))
								{
									assetBundlesToLoad.Add(avatarBundle);
								}
							}
							else
							{
								_logger.LogError("{0} Reference is invalid at Index: {1} AssetReference: {2}",
									typeof(AvatarVisualData), i, avatarAssetReference);
							}
						}

						// Loop through perks and gather all bundles needed to load
						List<AssetReference> perks = clientManifest.Perks;
						// Perks follow the same load-then-collect pattern, using each perk's menu
						// prefab bundle.
						int perkCount = perks.Count;
						if (_resourceSettings.VerboseLogging.ClientManfiest)
						{
							_logger.Log("Loading Perks: Count: {0}", perkCount);
						}

						for (int i = 0; i < perkCount; i++)
						{
							AssetReference perkAssetReference = perks[i];
							if (perkAssetReference.IsValid())
							{
								AssetBundleLoadAsyncOperation<PerkVisualData> perkOperation =
									GetAssetAsync<PerkVisualData>(perkAssetReference);
								if (perkOperation == null)
								{
									FailInitialization(string.Format("Unable to retrieve AssetReference for: {0}",
										typeof(PerkVisualData)));
									break;
								}

								yield return perkOperation;

								PerkVisualData perkData = perkOperation.Asset;
								string menuPrefabBundle = perkData.MenuPrefab.AssetBundle;
								string[] perkDependencies = _manifest.GetDirectDependencies(menuPrefabBundle);
								int count = perkDependencies.Length;
								if (_resourceSettings.VerboseLogging.ClientManfiest)
								{
									_logger.Log("PerkBundle: {0}", menuPrefabBundle);
								}

								for (int j = 0; j < count; j++)
								{
									string elem = perkDependencies[j];
									if (_resourceSettings.VerboseLogging.ClientManfiest)
									{
										_logger.Log("\tFound Perk Dependency: {0}", elem);
									}

									if (!assetBundlesToLoad.Contains(elem))
									{
										assetBundlesToLoad.Add(elem);
									}
								}

								if (!assetBundlesToLoad.Contains(menuPrefabBundle))
								{
									assetBundlesToLoad.Add(menuPrefabBundle);
								}
							}
							else
							{
								_logger.LogError(
									"{0} Reference is invalid at Index: {1} AssetReference: {2}",
									typeof(PerkVisualData),
									i, perkAssetReference);
							}
						}

						// Loop through all bundles to load and remove any that are already downloaded.
						// This should only happen if the same bundle is needed by two asset bundles.
						int bundlesToLoadCount = assetBundlesToLoad.Count;
						// Walks backwards so Remove does not shift entries that are still to be
						// checked. A name is dropped whenever the dictionary has an entry for it,
						// whether or not that entry's Bundle is set yet.
						for (int k = bundlesToLoadCount - 1; k >= 0; k--)
						{
							string bundleToLoadCheck = assetBundlesToLoad[k];
							LoadedAssetBundle loaded = null;
							if (_loadedAssetBundles.TryGetValue(bundleToLoadCheck, out loaded))
							{
								assetBundlesToLoad.Remove(bundleToLoadCheck);
							}
						}
					}
					else
					{
						// GetAllAssetBundles lists every bundle in the manifest.
						assetBundlesToLoad.AddRange(_manifest.GetAllAssetBundles());
					}

					// forceLoad and the prompt flag are both true only when the needed subset is
					// loaded. When everything is downloaded, only data and audio bundles become
					// loaded bundles, and no size prompt is raised.
					yield return _coroutineService.StartCoroutine(DownloadVersionedAssetBundleMulti(assetBundlesToLoad,
						!_resourceSettings.DownloadRemainingAssets,
						_resourceSettings.DownloadRemainingAssets ? false : true));
				}
				else
				{
					_logger.LogError(
						"Unable to perform Download of ABs! is NULL -> ABManifest: {0} _loadedAssetBundles: {1} _clientManifest: {2}",
						_manifest, _loadedAssetBundles, _clientManifest);
				}

				// Set even when downloads failed; callers tell the two apart through HasFailed.
				_loaded = true;
				if (!_hasFailed)
				{
					_logger.Log("AssetBundles loaded: {0} - Total time: {1}", assetBundlesToLoad.Count,
						Time.time - totalBundlesLoadTime);
				}
				else
				{
					_logger.LogError("Failed downloading all {0} asset bundles", assetBundlesToLoad.Count);
				}
			}
			else
			{
				_hasFailed = true;
				_logger.LogError("unable to get manifest!");
			}
		}
		else
		{
			_logger.LogError("Platform is invalid! Platform: {0}", _platform);
		}
	}

	/// <summary>
	/// Fetches Contents.json from the platform folder on the CDN and deserializes it into
	/// per-bundle byte sizes. An HTTP error or a null result fails initialization, which also runs
	/// Reset.
	/// </summary>
	private IEnumerator DownloadAssetBundleFileSizes()
	{
		string url = Path.Combine(_cdnURL, _platform, "Contents.json");
		using (UnityWebRequest www = UnityWebRequest.Get(url))
		{
			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				FailInitialization(string.Format("Unable to GET AB content size! Error: {0} Response: {1} URL: {2}", www.error, www.responseCode, www.uri));
				yield break;
			}

			string json = www.downloadHandler.text;
			_assetBundleContentSize = JsonConvert.DeserializeObject<AssetBundleContentSize>(json);
			if (_assetBundleContentSize == null)
			{
				FailInitialization(string.Format("Unable to Deserialize Object content size!"));
				yield break;
			}
		}
	}

	/// <summary>
	/// Takes the bundle and asset names from the reference and forwards trackReferences.
	/// </summary>
	public AssetBundleLoadAsyncOperation<T> GetAssetAsync<T>(AssetReference assetReference, bool trackReferences = true) where T : Object
	{
		return GetAssetAsync<T>(assetReference.AssetBundle, assetReference.AssetName, trackReferences, false);
	}

	/// <summary>
	/// Returns an operation to yield on, not the asset itself. If the bundle is loaded, the asset
	/// is read from it and every transitive dependency's count is raised. Otherwise a download of
	/// the bundle and its missing dependencies is started or joined, and the operation waits on it.
	/// In both cases the requested bundle's count is raised when trackReferences is true, even if
	/// its entry is still empty.
	/// </summary>
	public AssetBundleLoadAsyncOperation<T> GetAssetAsync<T>(string assetBundleName, string assetName,
		bool trackReferences = true, bool trackReferencesForDependencies = false) where T : Object
	{
		AssetBundleLoadAsyncOperation<T> loadAsyncOperation = null;

		LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName);
		if (_resourceSettings.VerboseLogging.Assets)
		{
			_logger.Log($"<color=#ffa500ff>Looking for asset {assetName} inside bundle {assetBundleName}</color>");
		}

		if (bundle != null && bundle.Bundle != null)
		{
			// The IsDownloading, DownloadRate and DownloadSize values come from resource settings
			// and are set the same way on every operation this service builds.
			loadAsyncOperation = new AssetBundleLoadAssetAsyncOperation<T>(bundle, assetName)
			{
				IsDownloading = _resourceSettings.EnableDownloadSpeed,
				DownloadRate = _resourceSettings.DownloadSpeed,
				DownloadSize = _resourceSettings.AverageDownloadSize
			};

			// Track the ref-ount for all dependant bundles
			string[] dependencies = _manifest.GetAllDependencies(assetBundleName);
			// GetAllDependencies is transitive, so for A -> B -> C both B and C are incremented.
			// UnloadAssetBundlesAndDependencies decrements that same list.
			int dependCount = dependencies.Length;
			for (int i = 0; i < dependCount; i++)
			{
				string elem = dependencies[i];
				LoadedAssetBundle loaded = GetLoadedAssetBundle(elem);
				IncreaseReferenceCount(elem, loaded);
			}
		}
		else
		{
			if (_resourceSettings.VerboseLogging.Assets)
			{
				_logger.Log($"<color=#ff3333ff>Bundle {assetBundleName} not loaded. Loading...</color>");
			}

			// On the not-loaded path, FindDependencies inside this call raises the dependency
			// counts, so only the bundle itself is counted below.
			SYBEVANCoroutine downloadRoutine = DownloadMissingAssetBundles(assetBundleName);
			loadAsyncOperation = new AssetBundleDownloadAsyncOperation<T>(_logger, downloadRoutine,
					_loadedAssetBundles,
					assetBundleName, assetName)
				{
					IsDownloading = _resourceSettings.EnableDownloadSpeed,
					DownloadRate = _resourceSettings.DownloadSpeed,
					DownloadSize = _resourceSettings.AverageDownloadSize
				};
		}

		// Each tracked request needs a matching unload call; otherwise the count never reaches
		// zero and the bundle stays resident.
		if (trackReferences)
		{
			IncreaseReferenceCount(assetBundleName, bundle);
		}

		return loadAsyncOperation;
	}

	/// <summary>
	/// Stops and forgets the coroutines recorded for the bundle and for the dependencies
	/// FindDependencies returns. It then calls GetAssetAsync again, which starts a new download
	/// because the bundle's name is no longer in _downloadingBundles.
	/// </summary>
	public AssetBundleLoadAsyncOperation<T> ReattemptDownload<T>(string assetBundleName, string assetName) where T : Object
	{
		List<string> bundlesToDownload = new List<string>();
		FindDependencies(assetBundleName, bundlesToDownload);
		if (!bundlesToDownload.Contains(assetBundleName))
		{
			bundlesToDownload.Add(assetBundleName);
		}

		for (int i = 0; i < bundlesToDownload.Count; i++)
		{
			string bundleName = bundlesToDownload[i];
			if (_downloadingBundles.ContainsKey(bundleName))
			{
				SYBEVANCoroutine elem = _downloadingBundles[bundleName];
				if (elem != null)
				{
					elem.Stop();
				}

				_downloadingBundles.Remove(bundleName);
			}
		}

		return GetAssetAsync<T>(assetBundleName, assetName);
	}

	/// <summary>
	/// Follows the same split as GetAssetAsync for scene bundles. The scene bundle's count is
	/// always raised, and dependency counts are raised only on the download path, through
	/// FindDependencies.
	/// </summary>
	public LoadLevelAsyncOperation GetSceneAsync(string sceneAssetBundleName, string sceneName, bool additive, bool allowSceneActivation)
	{
		LoadLevelAsyncOperation loadLevelAsyncOperation = null;

		LoadedAssetBundle bundle = GetLoadedAssetBundle(sceneAssetBundleName);
		if (_resourceSettings.VerboseLogging.Scenes)
		{
			_logger.Log("<color=#ffa500ff>Looking for scene: {0}</color>", sceneAssetBundleName);
		}
		
		if (bundle != null && bundle.Bundle != null)
		{
			loadLevelAsyncOperation = new AssetBundleLoadLevelAsyncOperation(bundle, sceneName, additive,
					allowSceneActivation)
				{
					IsDownloading = _resourceSettings.EnableDownloadSpeed,
					DownloadRate = _resourceSettings.DownloadSpeed,
					DownloadSize = _resourceSettings.AverageDownloadSize
				};
		}
		else
		{
			SYBEVANCoroutine downloadRoutine = DownloadMissingAssetBundles(sceneAssetBundleName);
			loadLevelAsyncOperation = new AssetBundleLoadLevelAsyncOperation(downloadRoutine, sceneName,
					additive, allowSceneActivation)
				{
					IsDownloading = _resourceSettings.EnableDownloadSpeed,
					DownloadRate = _resourceSettings.DownloadSpeed,
					DownloadSize = _resourceSettings.AverageDownloadSize	
				};
		}

		IncreaseReferenceCount(sceneAssetBundleName, bundle);

		return loadLevelAsyncOperation;
	}
	
	/// <summary>
	/// Fire-and-forget: results arrive through onAssetLoaded on a later frame, and nothing happens
	/// if no coroutine service was injected.
	/// </summary>
	public void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : Object
	{
		if (_coroutineService != null)
		{
			_coroutineService.StartCoroutine(CollectAllAsset(assetBundleName, onAssetLoaded));
		}
	}

	/// <summary>
	/// Polls each frame until Initialize has finished and the bundle's entry holds a loaded Bundle.
	/// It never starts a download itself, so it waits until some other request loads the bundle.
	/// </summary>
	private IEnumerator CollectAllAsset<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : Object
	{
		while (!_loaded)
		{
			yield return null;
		}
		
		while (GetLoadedAssetBundle(assetBundleName).Bundle == null)
		{
			yield return null;
		}

		var loaded = GetLoadedAssetBundle(assetBundleName); 
		IncreaseReferenceCount(assetBundleName, loaded);

		// Loads all assets of type T asynchronously; each element is cast because allAssets is
		// typed as Object[].
		AssetBundleRequest operation = loaded.Bundle.LoadAllAssetsAsync<T>();
		yield return operation;

		var loadedAssets = operation.allAssets;
		int count = loadedAssets.Length;
		var assets = new T[count];
		for (var i = 0; i < count; i++)
		{
			assets[i] = (T)loadedAssets[i];
		}

		onAssetLoaded?.Invoke(assets);
	}

	/// <summary>
	/// Appends to bundlesToDownload each transitive dependency that has no bundle yet and is
	/// neither in the list nor already downloading. Every dependency's reference count is raised,
	/// including the ones skipped.
	/// </summary>
	private void FindDependencies(string assetBundleName, List<string> bundlesToDownload)
	{
		if (_manifest != null)
		{
			string[] dependencies = _manifest.GetAllDependencies(assetBundleName);
			int dependCount = dependencies.Length;
			if (_resourceSettings.VerboseLogging.Dependencies)
			{
				_logger.Log($"<color=#00ffffff>Finding Dependencies for: {assetBundleName} Count: {dependCount}</color>");
			}

			LoadedAssetBundle bundle = null;
			for (int i = 0; i < dependCount; i++)
			{
				string elem = dependencies[i];
				if (_resourceSettings.VerboseLogging.Dependencies)
				{
					_logger.Log($"<color=#ffff00>\tFound Dependencies for {assetBundleName}: {elem}</color>");
				}

				bundle = GetLoadedAssetBundle(elem);
				IncreaseReferenceCount(elem, bundle);

				// Example: if A depends on B (loaded) and C (downloading), both B and C are
				// counted, but neither is queued.
				if (!bundlesToDownload.Contains(elem) && !_downloadingBundles.ContainsKey(elem) &&
				    bundle.Bundle == null)
				{
					if (_resourceSettings.VerboseLogging.Dependencies)
					{
						_logger.Log($"<color=#00ff00>Adding Dependencies for: {elem}</color>");
					}

					bundlesToDownload.Add(elem);
					if (_downloadingBundles.ContainsKey(elem))
					{
						_downloadingBundles.Add(elem, null);
					}
				}
			}
		}
		else
		{
			_logger.LogError("Unable to find dependencies! you must run AssetBundleService.Initialize first!");
		}
	}

	/// <summary>
	/// Returns the coroutine already fetching this bundle if one is recorded. Otherwise it starts
	/// one batch for the bundle plus its missing dependencies and records that coroutine under
	/// every name in the batch, so later requests for any of them join it.
	/// </summary>
	private SYBEVANCoroutine DownloadMissingAssetBundles(string assetBundleName)
	{
		SYBEVANCoroutine loadRoutine = null;
		if (!_downloadingBundles.TryGetValue(assetBundleName, out loadRoutine))
		{
			List<string> bundlesToDownload = new List<string>();

			FindDependencies(assetBundleName, bundlesToDownload);

			if (!bundlesToDownload.Contains(assetBundleName))
			{
				bundlesToDownload.Add(assetBundleName);
			}

			if (_resourceSettings.VerboseLogging.Assets)
			{
				foreach (string elem in bundlesToDownload)
				{
					_logger.Log($"<color=#00ffffff>Downloading missing bundles with dependencies: {elem}</color>");
				}
			}
			
			// forceLoad is true, so every bundle in the batch becomes a loaded bundle. The prompt
			// flag lets a large on-demand batch raise DownloadStart too, when
			// DownloadRemainingAssets is off.
			loadRoutine = _coroutineService.SYBEVANStartCoroutine(DownloadVersionedAssetBundleMulti(bundlesToDownload, true, true));

			int bundleCount = bundlesToDownload.Count;
			for (int i = 0; i < bundleCount; i++)
			{
				string elem = bundlesToDownload[i];

				// Names that are already mapped keep their existing coroutine; the new one is
				// recorded only under free names.
				if (!_downloadingBundles.ContainsKey(elem))
				{
					_downloadingBundles[elem] = loadRoutine;
				}
				else
				{
					_logger.LogError("You're overriding a routine that is already here! {0}", elem);
				}
			}
		}
		else
		{
			if (_resourceSettings.VerboseLogging.Assets)
			{
				_logger.Log("Already downloading this bundle: {0}", assetBundleName);
			}
		}

		return loadRoutine;
	}

	/// <summary>
	/// Lowers a bundle's count. Once the count reaches zero on a tracked bundle, the entry is
	/// removed and the bundle is unloaded together with its loaded assets. Bundles still
	/// downloading are left alone, and untracked persistent bundles are never removed here.
	/// </summary>
	public void UnloadAssetBundle(string assetBundleName)
	{
		LoadedAssetBundle bundle = null;
		SYBEVANCoroutine loadRoutine = null;
		// A name with no entry is ignored.
		_loadedAssetBundles.TryGetValue(assetBundleName, out bundle);
		if (bundle != null && !_downloadingBundles.TryGetValue(assetBundleName, out loadRoutine))
		{
			bundle.DecreaseReferenceCount();

			if (_resourceSettings.VerboseLogging.RemovingAssets && bundle.ReferenceTracking)
			{
				_logger.Log($"<color=#ff00ff>\tDecrease ref: {assetBundleName} count: {bundle.ReferenceCount}</color>");
			}

			if (bundle.ReferenceCount == 0 && bundle.ReferenceTracking)
			{
				if (_loadedAssetBundles != null)
				{
					_loadedAssetBundles.Remove(assetBundleName);
				}

				AssetBundle loadedBundle = bundle.Bundle;
				if (loadedBundle != null)
				{
					loadedBundle.Unload(true);
				}

				if (_resourceSettings.VerboseLogging.RemovingAssets)
				{
					_logger.Log($"<color=#ff00ff>\tUnloaded: {assetBundleName}</color>");
				}
			}
		}
	}

	/// <summary>
	/// Mirrors the counting in GetAssetAsync: it decrements every transitive dependency and then
	/// the bundle itself, so it should be called once per tracked request.
	/// </summary>
	public void UnloadAssetBundlesAndDependencies(string assetBundleName)
	{
		if (_manifest == null)
		{
			_logger.LogError("Aborting Unload. _manifest is null");
			return;
		}

		string[] dependencies = _manifest.GetAllDependencies(assetBundleName);
		if (dependencies == null)
		{
			_logger.LogError("Aborting Unload. dependencies is null");
			return;
		}

		int count = dependencies.Length;

		if (_resourceSettings.VerboseLogging.RemovingAssets)
		{
			_logger.Log($"<color=#00ff00>Unloading: {assetBundleName}</color>");
		}

		for (int i = 0; i < count; i++)
		{
			string elem = dependencies[i];
			UnloadAssetBundle(elem);

			if (_resourceSettings.VerboseLogging.RemovingAssets)
			{
				_logger.Log($"<color=#00ff00>Unloading dependency for {assetBundleName} : {elem}</color>");
			}
		}

		UnloadAssetBundle(assetBundleName);
	}

	/// <summary>
	/// The count is raised for every bundle, but the log line appears only for tracked bundles and
	/// only when verbose adding logs are on.
	/// </summary>
	private void IncreaseReferenceCount(string assetBundleName, LoadedAssetBundle bundle)
	{
		bundle.IncreaseReferenceCount();

		if (_resourceSettings.VerboseLogging.AddingAssets && bundle.ReferenceTracking)
		{
			_logger.Log($"<color=#66ff33>\tIncrease ref: {assetBundleName} count: {bundle.ReferenceCount}</color>");
		}
	}

	/// <summary>
	/// Never returns null. A missing name gets a new empty entry whose tracking flag comes from
	/// ShouldTrackReferences, so lookups alone grow the dictionary.
	/// </summary>
	private LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName)
	{
		LoadedAssetBundle bundle = null;
		_loadedAssetBundles.TryGetValue(assetBundleName, out bundle);

		if (bundle == null)
		{
			// All bundles try to track refcount but some are expected to load until the game exits 
			// Those should not track refs or else it'll cause the asset to be discarded before the 
			// game is finished. This ensures we dont unload the assets and remove it from the _loadedBundles
			// collection.
			bundle = new LoadedAssetBundle(ShouldTrackReferences(assetBundleName));
			_loadedAssetBundles.Add(assetBundleName, bundle);
		}

		return bundle;
	}

	/// <summary>
	/// A CDN URL in build settings takes priority over the one passed to Initialize. Either way the
	/// platform name and a slash are appended, so base B/ with platform P gives B/P/, and the base
	/// needs its own trailing slash.
	/// </summary>
	private string GenerateCDNURL()
	{
		string url = string.Empty;
		if (_isOffline)
		{
			url = GenerateLocalURL();
		}
		else
		{
			if (_buildSettings != null && !string.IsNullOrEmpty(_buildSettings.APISettings.CDNURL))
			{
				url = _buildSettings.APISettings.CDNURL + _platform + "/";
			}
			else
			{
				url = _cdnURL + _platform + "/";
			}
		}

		return url;
	}

	/// <summary>
	/// Bundles shipped with the install live under StreamingAssets in an AssetBundles folder.
	/// </summary>
	private string GenerateLocalURL()
	{
		string url = string.Empty;

		url = Application.streamingAssetsPath + "/AssetBundles/";

		return url;
	}

	/// <summary>
	/// Returns if the asset bundle contains an asset with the name
	/// </summary>
	public bool AssetBundleContains(string assetBundleName, string assetName)
	{
		bool retval = false;
		// Looking up an unknown name creates an empty entry as a side effect.
		LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName);
		if (bundle != null)
		{
			retval = bundle.Contains(assetName);
		}

		return retval;
	}

	/// <summary>
	/// Marks failure and unloads everything through Reset, so a failed Initialize leaves no partial
	/// set of bundles behind.
	/// </summary>
	private void FailInitialization(string reason)
	{
		_hasFailed = true;
		_logger.LogError($"Unable to download asset! Reason: {reason}");
		Reset();
	}

	/// <summary>
	/// Checks Unity's cache for any version stored under this name; it does not look at loaded
	/// bundles.
	/// </summary>
	public bool Exist(string assetBundleName)
	{
		List<Hash128> caches = new List<Hash128>();
		Caching.GetCachedVersions(assetBundleName, caches);
		return caches.Count > 0;
	}

	/// <summary>
	/// Sums the Contents.json sizes of every manifest bundle that is missing from the install or
	/// whose shipped hash differs from the server hash. Example: a (same hash, 5 bytes), b
	/// (changed, 7) and c (not shipped, 3) give 10. A bundle missing from the size table adds 0,
	/// because TryGetValue resets byteSize.
	/// </summary>
	public long GetDeltaDownloadSizeFromInstall()
	{
		long sizeToDownload = 0;

		string[] assetBundles = _manifest.GetAllAssetBundles();
		int assetBundlesCount = assetBundles.Length;

		long byteSize = 0;
		List<ClientLocalBundle> localBundles = _clientManifest.LocalAssetBundle;

		for (int i = 0; i < assetBundlesCount; i++)
		{
			string assetBundleName = assetBundles[i];

			ClientLocalBundle localBundle = _clientManifest.GetLocalBundle(assetBundleName);
			_assetBundleContentSize.AssetBundles.TryGetValue(assetBundleName, out byteSize);

			if (localBundle != null)
			{
				Hash128 serverHash = _manifest.GetAssetBundleHash(assetBundleName);
				Hash128 localHash = Hash128.Parse(localBundle.LocalHash);

				if (serverHash != localHash)
				{
					sizeToDownload += byteSize;
				}
			}
			else
			{
				sizeToDownload += byteSize;
			}
		}

		return sizeToDownload;
	}

	/// <summary>
	/// Loads the bundle straight from the response and also writes the raw bytes to persistent
	/// storage, so the offline path can read it later. A network or HTTP error sets _hasFailed;
	/// other failures are only logged.
	/// </summary>
	private IEnumerator DownloadAndStoreAssetBundle(string assetBundleName)
	{
		// Built with GenerateCDNURL, so offline mode would point at StreamingAssets instead of the
		// CDN.
		string url = $"{GenerateCDNURL()}{assetBundleName}";

		using (UnityWebRequest request = UnityWebRequest.Get(url))
		{
			yield return request.SendWebRequest();

			if (request.isNetworkError || request.isHttpError)
			{
				_logger.LogError("Download failure! Error: {0} Code: {1} URL: {2}", request.error, request.responseCode, url);
				_hasFailed = true;
				yield break;
			}

			using (DownloadHandler downloadHandler = request.downloadHandler)
			{
				yield return downloadHandler;

				if (downloadHandler != null && downloadHandler.isDone)
				{
					byte[] data = downloadHandler.data;

					// Loaded from the in-memory bytes rather than through Unity's cache, so the
					// same bytes can also be written to storage.
					AssetBundle assetBundle = AssetBundle.LoadFromMemory(data);
					AddToLoadedBundles(assetBundleName, assetBundle);

					StorageResponse writeBytesResult =
						StorageService.WriteBytes(data, LocationDirectory.PersistentData, assetBundleName);
					if (writeBytesResult.Code != StatusCode.Success)
					{
						_logger.LogError("Could not write bundle to storage. Error: {0}", writeBytesResult);
					}
				}
				else
				{
					_logger.LogError("Unable to get asset bundle from request! AssetBundle: {0}", assetBundleName);
				}
			}
		}
	}

	/// <summary>
	/// Checks every input that DownloadVersionedAssetBundleMulti dereferences, logging the first
	/// one found null.
	/// </summary>
	private bool ValidateDependencies(List<string> assetBundles)
	{
		if (assetBundles == null)
		{
			_logger.LogError("_assetBundles is null!");
			return false;
		}

		if (_verifier == null)
		{
			_logger.LogError("_verifier is null!");
			return false;
		}

		if (_manifest == null)
		{
			_logger.LogError("_manifest is null!");
			return false;
		}

		if (_clientManifest == null)
		{
			_logger.LogError("_clientManifest is null!");
			return false;
		}

		if (_assetBundleContentSize == null)
		{
			_logger.LogError("_assetBundleContentSize is null!");
			return false;
		}

		if (_assetBundleContentSize.AssetBundles == null)
		{
			_logger.LogError("_assetBundleContentSize.AssetBundles is null!");
			return false;
		}

		if (_resourceSettings == null)
		{
			_logger.LogError("_resourceSettings is null!");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Downloads a batch through Unity's versioned cache. It picks a URL per bundle, totals the
	/// uncached bytes, may wait on the large-download prompt, then keeps at most
	/// MaxAssetBundleRequest requests in flight while reporting progress each frame. When all
	/// requests finish, bundles become loaded when forceLoad is set or their URL names the data or
	/// audio bundle, and then the requests are disposed. Every failure path sets _hasFailed and
	/// ends in Reset.
	/// </summary>
	private IEnumerator DownloadVersionedAssetBundleMulti(List<string> assetBundles, bool forceLoad = false,
		bool requestDownloadPrompt = true)
	{
		if (!ValidateDependencies(assetBundles))
		{
			yield break;
		}

		// Runs only when offline or once the reachability verifier has confirmed the connection.
		if (_isOffline || _verifier.status == InternetReachabilityVerifier.Status.NetVerified) // Check for internet connection
		{
			int bundleCount = assetBundles.Count;

			List<Tuple<string, Hash128>> downloadURLS =
				new List<Tuple<string, Hash128>>();
			string cdnUrl = GenerateCDNURL();
			string localUrl = GenerateLocalURL();

			long totalBytes = 0;
			for (int i = 0; i < bundleCount; i++)
			{
				string assetBundleName = assetBundles[i];
				if (string.IsNullOrEmpty(assetBundleName))
				{
					_logger.LogError("Skipping download due to null or empty asset bundle name");
					continue;
				} 
				
				string url = Path.Combine(cdnUrl, assetBundleName);
				Hash128 serverHash = _manifest.GetAssetBundleHash(assetBundleName);
				ClientLocalBundle localBundle = _clientManifest.GetLocalBundle(assetBundleName);
				// Example: if the shipped hash equals the server hash, the URL becomes the
				// StreamingAssets copy of the bundle; otherwise the CDN URL remains.
				if (localBundle != null)
				{
					Hash128 localHash = Hash128.Parse(localBundle.LocalHash);
					if (localHash.isValid && localHash == serverHash)
					{
						url = localUrl + assetBundleName;
					}
				}

				// Gather save file sizes that need to be downloaded
				if (!Caching.IsVersionCached(url, serverHash))
				{
					// Only uncached URL and hash pairs count toward totalBytes, and a bundle
					// missing from Contents.json adds 0.
					long totalByteSize;
					_assetBundleContentSize.AssetBundles.TryGetValue(assetBundleName, out totalByteSize);
					totalBytes += totalByteSize;
				}

				if (_resourceSettings.VerboseLogging.DownloadSize)
				{
					_logger.Log($"<color=#008080ff>Adding AB to download: {url} Hash: {serverHash}</color>");
				}

				downloadURLS.Add(new Tuple<string, Hash128>(url, serverHash));
			}

			float lastTimeCheck = Time.time;
			float lastDownloadedCheck = 0;
			float downloadSpeed = 0;

			// The prompt is raised only when totalBytes exceeds MinDownloadSize. For example, 12
			// MiB of uncached bundles raises DownloadStart with the byte count cast to int, then
			// waits each frame for CanDownload.
			if (!_resourceSettings.DownloadRemainingAssets && requestDownloadPrompt)
			{
				if (totalBytes > MinDownloadSize)
				{
					DownloadStart?.Invoke((int)totalBytes);
					while (!CanDownload)
					{
						yield return null;
					}
				}
			}

			int downloadCount = downloadURLS.Count;

			UnityWebRequestAsyncOperation[] downloadOperations = new UnityWebRequestAsyncOperation[downloadCount];
			UnityWebRequest[] webRequests = new UnityWebRequest[downloadCount];
			// Per-index state: a null operation means not started yet, and completeOperations
			// marks finished requests so each one is counted once.
			bool[] completeOperations = new bool[downloadCount];

			int currentDownloaded = 0;
			int numRequest = 0;

			// The connection type at the start, compared against the current one each time a
			// request is sent.
			NetworkReachability startingNetworkConnection = Application.internetReachability;

			// Each pass over all indices starts new requests while fewer than
			// MaxAssetBundleRequest are open, and retires finished ones to free a slot. With a
			// limit of 2 and 5 bundles, indices 0 and 1 start first, and index 2 starts in the
			// same pass that finds 0 or 1 done.
			while (currentDownloaded < downloadCount)
			{
				int downloadedBytes = 0;
				for (int i = 0; i < downloadCount; i++)
				{
					Tuple<string, Hash128> downloadInfo = downloadURLS[i];
					if (downloadInfo == null)
					{
						_logger.LogError(
							$"downloadInfo is null. It wasn't found in the downloadURLS array. Skipping Element at index {i}");
						continue;
					}

					if (numRequest < _resourceSettings.MaxAssetBundleRequest && downloadOperations[i] == null)
					{
						UnityWebRequest request =
							UnityWebRequestAssetBundle.GetAssetBundle(downloadInfo.Item1, downloadInfo.Item2);
						webRequests[i] = request;
						downloadOperations[i] = request.SendWebRequest();

						numRequest++;

						if (_resourceSettings.VerboseLogging.DownloadURL)
						{
							_logger.Log(
								$"<color=#ffa500ff>{currentDownloaded}/{downloadCount} Downloading: {downloadInfo.Item1} Hash: {downloadInfo.Item2}</color>");
						}

						// Checked right after sending; an error disposes every request and Resets,
						// which ends the whole batch.
						if (request.isNetworkError || request.isHttpError)
						{
							_logger.LogError("Download failure! Error: {0} URL: {1}", request.error,
								request.uri);
							_hasFailed = true;
							request.Dispose();
							AbortDownloads(webRequests);
							Reset();
							yield break;
						}

						// A switch to a different reachable network type, such as WiFi to carrier
						// data, aborts the batch. A drop to NotReachable alone does not trigger
						// this check.
						if (Application.internetReachability != startingNetworkConnection &&
						    Application.internetReachability != NetworkReachability.NotReachable)
						{
							_logger.LogError(
								$"Network connection changed, failing download Starting network: {startingNetworkConnection} New Connection: {Application.internetReachability}");
							_hasFailed = true;
							AbortDownloads(webRequests);
							Reset();
							yield break;
						}
					}
					else if (downloadOperations[i] != null && downloadOperations[i].isDone && !completeOperations[i])
					{
						currentDownloaded++;

						completeOperations[i] = true;
						numRequest--;

						if (_resourceSettings.VerboseLogging.DownloadURL)
						{
							_logger.Log(
								$"<color=#ffa500ff>{currentDownloaded}/{downloadCount} Downloading Complete: {downloadInfo.Item1}</color>");
						}
					}

					// Calculate the current downloaded bytes for each request
					if (webRequests[i] != null)
					{
						// downloadedBytes is rebuilt from zero on each pass from every request's
						// own counter, so finished requests keep contributing their full size.
						downloadedBytes += (int)webRequests[i].downloadedBytes;
					}
				}

				yield return null;

				// Calculate the current downloaded progress
				// Use Math.Round to round to 100ths so given 1.02982 we get 1.03
				_downloadProgress = downloadedBytes / (float)totalBytes;
				// Example: 5,400,000 bytes / 1048576 = 5.1498, which becomes 514.98 * 100, rounds
				// to 515, and reads as 5.15 MB.
				float downloadedMbs = (float)Math.Round(((float)downloadedBytes / 1048576) * 100) / 100;
				float totalMbs = (float)Math.Round(((float)totalBytes / 1048576) * 100) / 100;
				float percentLoaded = (float)Math.Round((_downloadProgress * 100));

				// Calculate the data/s
				float timeDelta = Time.time - lastTimeCheck;
				// Speed is resampled at most once a second, as KB per second from the bytes gained
				// since the last sample. For example, 2,097,152 bytes over 2 s gives 1024 KB/s,
				// which is not above 1024, so it shows as KB/s.
				if (timeDelta >= 1.0f)
				{
					float downloadDiff = downloadedBytes - lastDownloadedCheck;
					downloadSpeed = (float)Math.Round(downloadDiff / 1024 / timeDelta);
					lastTimeCheck = Time.time;
					lastDownloadedCheck = downloadedBytes;
				}

				string downloadSpeedText = string.Empty;
				if (downloadSpeed > 0)
				{
					// Example: 3072 KB/s becomes 3072 * 100 / 1024 = 300, rounds to 300, and
					// divides back to 3, shown as 3MB/s.
					if (downloadSpeed > 1024)
					{
						downloadSpeedText = (float) Math.Round(downloadSpeed * 100 / 1024) / 100 + "MB/s";
					}
					else
					{
						downloadSpeedText = downloadSpeed.ToString() + "KB/s";
					}
				}

				// Invoke the progress delegate
				DownloadProgressHandler progressHandler = DownloadProgress;
				// Three cases. When bytes are known and some have arrived, a formatted text line
				// is sent. With no byte total, the value falls back to (completed + 1) / count, so
				// 1 of 4 done reports 0.5. Otherwise the raw fraction is sent with empty text.
				if (progressHandler != null)
				{
					if (downloadedMbs > 0)
					{
						progressHandler(
							$"{percentLoaded}%     |     {downloadedMbs}MBs / {totalMbs}MBs     |     {downloadSpeedText}",
							_downloadProgress);
					}
					else if (totalBytes == 0)
					{
						// If we don't have a total byte file size we'll just use the number of downloaded bundles
						// This just provides some progress for the user when skipping the total download
						float currUpDateInfo = (float)(currentDownloaded + 1) / (float)downloadCount;
						progressHandler(string.Empty, currUpDateInfo);	
					}
					else
					{
						progressHandler(string.Empty, _downloadProgress);
					}
				}
			}

			// Iterate downloaded web requests and store the data
			for (int i = 0; i < downloadCount; i++)
			{
				// Bundles are taken out of the requests only now, after every request has
				// finished.
				UnityWebRequest req = webRequests[i];
				if (req == null)
				{
					_logger.LogError(
						"Invalid web request found while iterating through requests to retrieve content to prepare it to be stored.");
					continue;
				}

				if (req.uri == null)
				{
					_logger.LogError("Invalid URI found while iterating through requests to retrieve content to prepare it to be stored.");
					continue;
				}
				
				// Matching is done on the URL path. A bundle is loaded here when forceLoad is set
				// or its path contains the data or audio bundle name; other bundles stay only in
				// Unity's cache.
				string url = req.uri.AbsolutePath;
				if (string.IsNullOrEmpty(url))
				{
					_logger.LogError("Invalid URL found while iterating through requests to retrieve content to prepare it to be stored.");
					continue;
				}
				
				if (forceLoad || 
				    url.Contains(AssetBundleType.data.NonAllocToString()) ||
				    url.Contains(AssetBundleType.audio.NonAllocToString()))
				{
					// Registered under the name stored inside the bundle. AddToLoadedBundles also
					// removes that name's _downloadingBundles entry and clears its older cached
					// versions.
					AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(req);
					if (bundle != null)
					{
						AddToLoadedBundles(bundle.name, bundle);
					}
					else
					{
						_hasFailed = true;
						_logger.LogError(
							"Bundle content could not be retrieved: Url: {0} Error: {1}",
							req.url, req.error);
						AbortDownloads(webRequests);
						yield break;
					}
				}
			}
			
			// Iterate through and dispose requests to dump sockets
			for (int i = 0; i < downloadCount; i++)
			{
				// Every request is disposed once its bundle has been taken out of it.
				UnityWebRequest req = webRequests[i];
				if (req == null)
				{
					_logger.LogError("Invalid web request found while iterating through requests to dispose of sockets.");
					continue;
				}
				
				req.Dispose();
			}
		}
	}

	/// <summary>
	/// Disposes every request started so far, then Resets, which also stops the download coroutines
	/// and unloads the loaded bundles.
	/// </summary>
	private void AbortDownloads(UnityWebRequest[] requests)
	{
		_hasFailed = true;
		for (int i = 0; i < requests.Length; i++)
		{
			if (requests[i] != null)
			{
				requests[i].Dispose();
			}
		}

		Reset();
	}

	/// <summary>
	/// Check if the bundle name was not in the list of bundles that are "persistent"
	/// Which means we keep it resident for the length of the game and never remove it
	/// </summary>
	private bool ShouldTrackReferences(string assetBundleName)
	{
		bool shouldTrack = false;

		if (_resourceSettings.PersistentAssetBundle != null && _resourceSettings.PersistentAssetBundle.Length > 0)
		{
			int count = _resourceSettings.PersistentAssetBundle.Length;
			for (int i = 0; i < count; i++)
			{
				AssetBundleType type = _resourceSettings.PersistentAssetBundle[i];
				shouldTrack = assetBundleName == type.NonAllocToString();
				if (shouldTrack)
				{
					break;
				}
			}
		}

		// Returns false only for names listed in PersistentAssetBundle. A name matching the second
		// entry stops the loop there and gives false, and a null or empty list makes every bundle
		// tracked.
		return !shouldTrack;
	}

	/// <summary>
	/// Fills the named entry, creating it if needed, clears the in-progress mark for that name, and
	/// asks Unity to drop cached versions whose hash differs from the manifest's current one. A
	/// null bundle is only logged, and the entry is left as it was.
	/// </summary>
	private void AddToLoadedBundles(string assetBundleName, AssetBundle bundle)
	{
		if (bundle != null)
		{
			LoadedAssetBundle loadedAsset = GetLoadedAssetBundle(assetBundleName);
			loadedAsset.SetBundle(bundle);

			if (!string.IsNullOrEmpty(assetBundleName))
			{
				_downloadingBundles.Remove(assetBundleName);

				if (_resourceSettings.VerboseLogging.AddingAssets)
				{
					_logger.Log("<color=#00ff00>Adding AB: {0}</color>", assetBundleName);
				}

				if (_manifest != null)
				{
					Caching.ClearOtherCachedVersions(assetBundleName, _manifest.GetAssetBundleHash(assetBundleName));
				}
			}
		}
		else
		{
			_logger.LogError("Attempting to add a null bundle for: {0}", assetBundleName);
		}
	}

	/// <summary>
	/// Raised with the batch size in bytes before a large download; the batch waits until
	/// CanDownload is set to true.
	/// </summary>
	public event DownloadStartHandler DownloadStart;
	/// <summary>
	/// Receives a text line and a progress value; the text is empty when no byte counts are
	/// available.
	/// </summary>
	public event DownloadProgressHandler DownloadProgress;
}

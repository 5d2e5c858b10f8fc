/*
 * A ScriptableObject asset holding asset-bundle loading options: per-category verbose-logging
 * flags, the bundle types kept as persistent, download-prompt toggles, and values for simulated
 * downloads (speed, average bundle size, concurrent request cap). Only DownloadRemainingAssets and
 * ClearCaching can also be set from code; the rest are read-only properties over serialized
 * fields.
 */
using System;
using Source.Core.AssetBundleServices;
using UnityEngine;

namespace Source.Game.Settings
{
	[CreateAssetMenu(menuName = "Create Resource Settings")]
	public sealed class ResourceSettings : ScriptableObject
	{
		[SerializeField]
		private VerboseResourceLogging _verboseLogging;

		[SerializeField] 
		private bool _enabledDownloadSpeed;

		[SerializeField]
		private AssetBundleType[] _persistentAssetBundles;

		[Header("Download Prompt")]
		[SerializeField]
		[Tooltip("Download the rest of the assets AFTER the tutorial is completed, or on next load")]
		private bool _downloadRemainingAssets;
		[SerializeField] 
		private bool _clearCaching;

		[Header("Asset Bundles")]
		[SerializeField]
		[Tooltip("If true, fake downloading of assets bundles.")]
		private bool _simulateAssetBundle = true;
    
		/// <summary>
		/// These Range attributes bound only inspector edits: 0.1 to 50 for the two floats and 1 to
		/// 25 for the request count.
		/// </summary>
		[SerializeField]
		[Tooltip("Speed in MBps. Average Download Speed is 27 MBps")]
		[Range(0.1f, 50f)]
		private float _downloadSpeed = 27f;
		[SerializeField]
		[Tooltip("Average size of EACH Asset bundle in MBps")]
		[Range(0.1f, 50f)]
		private float _averageDownloadSize = 5f;
		[SerializeField]
		[Tooltip("How many UnityWebRequest are made concurrently")]
		[Range(1, 25)]
		private int _maxAssetBundleRequest = 1;
  
		public bool SimulateAssetBundles => _simulateAssetBundle;

		public VerboseResourceLogging VerboseLogging => _verboseLogging;
		public bool EnableDownloadSpeed => _enabledDownloadSpeed;
		public float DownloadSpeed => _downloadSpeed;
		public float AverageDownloadSize => _averageDownloadSize;
    
		public AssetBundleType[] PersistentAssetBundle => _persistentAssetBundles;

		public int MaxAssetBundleRequest => _maxAssetBundleRequest;

		/// <summary>
		/// Unlike the other options, this is settable at runtime, so code can change the flag on
		/// the asset instance every reference shares.
		/// </summary>
		public bool DownloadRemainingAssets
		{
			get => _downloadRemainingAssets;
			set => _downloadRemainingAssets = value;
		}

		public bool ClearCaching
		{
			get => _clearCaching;
			set => _clearCaching = value;
		}
	}

	/// <summary>
	/// Eight independent logging switches, one per resource-logging category, each read through a
	/// get-only property.
	/// </summary>
	[Serializable]
	public struct VerboseResourceLogging
	{
		public bool ClientManfiest => _clientManifest;
		public bool Scenes => _scenes;
		public bool Assets => _assets;
		public bool Dependencies => _dependencies;
		public bool AddingAssets => _addingAssets;
		public bool RemovingAssets => _removingAssets;
		public bool DownloadURL => _downloadURL;
		public bool DownloadSize => _downloadSize;

		[SerializeField]
		private bool _clientManifest;

		[SerializeField]
		private bool _scenes;

		[SerializeField]
		private bool _assets;

		[SerializeField]
		private bool _dependencies;

		[SerializeField]
		private bool _addingAssets;

		[SerializeField]
		private bool _removingAssets;

		[SerializeField]
		private bool _downloadURL;

		[SerializeField]
		private bool _downloadSize;

		/// <summary>
		/// Clears all eight switches. Being a struct, this changes only the variable it is called
		/// on; calling it on the copy returned by ResourceSettings.VerboseLogging leaves the
		/// asset's stored flags as they were.
		/// </summary>
		public void DisableLogging()
		{
			_clientManifest = false;
			_scenes = false;
			_assets = false;
			_dependencies = false;
			_addingAssets = false;
			_removingAssets = false;
			_downloadURL = false;
			_downloadSize = false;
		}
	}
}

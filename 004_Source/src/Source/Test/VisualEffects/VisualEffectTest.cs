/*
 * Previews visual effects over a chosen arena. After injection, Initialize subscribes to the
 * effect service's load event, builds the map list from the arena folders and fills the map
 * dropdown. It then starts a coroutine that initializes resources and asset bundles before loading
 * the first arena. Once effects finish loading, the effect dropdown is filled, and each left click
 * plays the selected effect along the camera ray. Choosing a different map starts unloading the
 * current scene and loading the new one; OnDestroy detaches every listener and subscription.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using SYBEVAN;
using SYBEVAN.DependencyInjection;

using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Game.Data;
using Source.Game.VisualEffects;

namespace Source.Test.VisualEffects {
	/// <summary>
	/// Simple test to preview a visual effect
	/// </summary>
	public sealed class VisualEffectTest : SYBEVANBehaviour, IInitialize {
		
		#region Properties, Fields and Events

		[SerializeField] Dropdown _effectList;
		[SerializeField] Dropdown _mapList;
		/// <summary>
		/// Index into the folder list built in Initialize; it picks both the first arena loaded and
		/// the map dropdown's starting value.
		/// </summary>
		[SerializeField] int _firstMapToLoad;
		/// <summary>
		/// Distance along the click ray where an effect is placed; it is also the length of the
		/// debug ray.
		/// </summary>
		[SerializeField] float _raycastDistance = 50f;

		[Inject]
		public IVisualEffectService Service {
			get { return _service; }
			set { _service = value; }
		}
		
		[Inject]
		public IResourceService ResourceService {
			get { return _resourceService; }
			set { _resourceService = value; }
		}
		
		[Inject]
		public IAPIService ClientAPIService { get; set; }
		
		[Inject]
		public IAssetBundleService AssetBundleService { get; set; }

		private IVisualEffectService _service;
		private IResourceService _resourceService;

		private string[] _maps;
		/// <summary>
		/// Index into _effects, set by the effect dropdown; it starts at 0, so the first effect
		/// plays until another is chosen.
		/// </summary>
		private int _currentEffectID;
		/// <summary>
		/// Arena currently loaded; it is unloaded before a switch, and reselecting it is ignored.
		/// </summary>
		private string _currentMapName;
		private ReadOnlyCollection<VisualEffectData> _effects;
		
		#endregion

		#region Implementation
		
		/// <summary>
		/// Invoked by dependency injection after all properties and fields have been injected
		/// </summary>
		public void Initialize() {
			// The handler is attached before LoadVisualEffects so a completion raised during that
			// call is not missed.
			if(_service != null) {
				_service.AssetsLoaded += OnVisualEffectsLoaded;
				_service.LoadVisualEffects();
			}

			// Each subdirectory name becomes a map name, e.g. ".../Contents/Arenas/X" yields "X".
			string[] allScenes = Directory.GetDirectories(Application.dataPath + "/Contents/Arenas/");
			_maps = allScenes.Select(x => new DirectoryInfo(x).Name).ToArray();
			_currentMapName = _maps[_firstMapToLoad];
			if(_mapList != null){
                // The listener is added before value is set, so the assignment can raise
                // OnMapSelected; it returns early because _currentMapName already holds that map.
                _mapList.onValueChanged.AddListener(OnMapSelected);
				_mapList.AddOptions(_maps.Select(x => new Dropdown.OptionData(x)).ToList());
				_mapList.value = _firstMapToLoad;
			}
			StartCoroutine(LoadFirstMap());
		}

		IEnumerator LoadFirstMap() {
			// The resource service must be initialized first because its ClientManifest is passed
			// to the asset bundle service.
			_resourceService.Initialize();

			yield return AssetBundleService.Initialize(PlatformUtility.GetCurrentPlatformName(), ClientAPIService.GetCDNLocation(), _resourceService.ClientManifest);
			
			// This runs only after the asset bundle initialization yielded above has finished.
			var loadOperation = _resourceService.LoadArena(_currentMapName, true, true);
			LoadMap(loadOperation);
		}

		void Update() {
			// Fires only on the frame the left button goes down, and only when an effect service
			// was injected.
			if(Input.GetKeyDown(KeyCode.Mouse0) && _service != null) {
				Vector3 mouse = Input.mousePosition;
				mouse.z = 0f;
				Ray ray = Camera.main.ScreenPointToRay(mouse);
				Debug.DrawRay(ray.origin, ray.direction * _raycastDistance, Color.white, 0.1f);
				
				// The effect is placed a fixed distance in front of the camera, e.g. 50 units
				// along the ray.
				var position = ray.GetPoint(_raycastDistance);
				var effect = _effects[_currentEffectID];
				_service.Play(effect, position, false, false);
			}
		}

		#endregion

		#region Private Methods

		private IEnumerator UnloadScene(string map) {
			yield return SceneManager.UnloadSceneAsync(map);
		}

		private IEnumerator LoadMapAsync(LoadLevelAsyncOperation loadLevelAsyncOperation) {
			yield return loadLevelAsyncOperation;
		}

		/// <summary>
		/// Starts the operation as a coroutine without waiting for it to finish.
		/// </summary>
		private void LoadMap(LoadLevelAsyncOperation loadLevelAsyncOperation) {
			StartCoroutine(loadLevelAsyncOperation);
		}

		private void OnEffectSelected(int value) {
			_currentEffectID = value;
		}

		private void OnMapSelected(int value) {
			if(_maps == null || _maps.Length <= 0) {
				return;
			}
			
			var newMap = _maps[value];
			// Skips the reload when no map has been set yet or the same map is chosen again.
			if(string.IsNullOrEmpty(_currentMapName) || _currentMapName == newMap) {
				return;
			}

			// The unload is started but not awaited, so it runs alongside the new load.
			StartCoroutine(UnloadScene(_currentMapName));
			_currentMapName = newMap;
			var loadOperation = _resourceService.LoadArena(_currentMapName, true, true);
			LoadMap(loadOperation);
		}

		private void OnVisualEffectsLoaded() {
			_effects = _service.Effects;
			foreach(var vfx in _effects) {
				_service.Load(vfx);
			}
			_effectList.onValueChanged.AddListener(OnEffectSelected);
			// Options are added in _effects order, so a dropdown index matches _currentEffectID.
			_effectList.AddOptions(_effects.Select(x => new Dropdown.OptionData(x.Name)).ToList());
		}
		
		protected override void OnDestroy() {
			base.OnDestroy();
			if(_effectList != null){
				_effectList.onValueChanged.RemoveListener(OnEffectSelected);
			}
			if(_mapList != null){
				_mapList.onValueChanged.RemoveListener(OnMapSelected);
			}
			
			if(_service != null) {
				_service.AssetsLoaded -= OnVisualEffectsLoaded;
			}

			_service = null;
			_resourceService = null;
		}
		#endregion
	}
}

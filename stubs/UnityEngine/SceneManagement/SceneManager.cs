// Stand-in for Unity's SceneManager (the engine is not served by any registry): records loads and unloads, raises its events, and builds a scene's objects with the builder the start registered for it.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		private sealed class PendingOperation
		{
			public AsyncOperation Operation;
			public string SceneName;
			public SceneRecord Unload;
			public LoadSceneMode Mode;
		}

		private static readonly List<SceneRecord> _loaded = new List<SceneRecord>();
		private static readonly List<PendingOperation> _pending = new List<PendingOperation>();
		private static readonly List<string> _buildScenes = new List<string>();
		private static readonly Dictionary<string, Action<Scene>> _builders = new Dictionary<string, Action<Scene>>();
		private static SceneRecord _active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static int sceneCount => _loaded.Count;

		public static int sceneCountInBuildSettings => _buildScenes.Count;

		internal static SceneRecord ActiveRecord
		{
			get
			{
				if (_active == null)
				{
					_active = new SceneRecord(FrameLoop.FirstSceneName) { isLoaded = true };
					_loaded.Add(_active);
				}
				return _active;
			}
		}

		/// <summary>Scene names in "build settings" order; a builder (may be null) makes the scene's objects when it loads.</summary>
		internal static void Register(string name, Action<Scene> builder)
		{
			if (!_buildScenes.Contains(name)) _buildScenes.Add(name);
			_builders[name] = builder;
		}

		internal static int BuildIndexOf(string name) => _buildScenes.IndexOf(name);

		internal static void Reset()
		{
			_loaded.Clear();
			_pending.Clear();
			_buildScenes.Clear();
			_builders.Clear();
			_active = null;
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
		}

		public static Scene GetActiveScene() => new Scene(ActiveRecord);

		public static bool SetActiveScene(Scene scene)
		{
			if (scene._record == null || !scene._record.isLoaded) return false;
			SceneRecord previous = ActiveRecord;
			if (previous == scene._record) return true;
			_active = scene._record;
			activeSceneChanged?.Invoke(new Scene(previous), scene);
			return true;
		}

		public static Scene GetSceneAt(int index)
		{
			SceneRecord unused = ActiveRecord;
			return new Scene(_loaded[index]);
		}

		public static Scene GetSceneByName(string name)
		{
			SceneRecord unused = ActiveRecord;
			foreach (SceneRecord record in _loaded)
			{
				if (record.name == name) return new Scene(record);
			}
			return default(Scene);
		}

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			SceneRecord unused = ActiveRecord;
			foreach (SceneRecord record in _loaded)
			{
				if (record.buildIndex == buildIndex) return new Scene(record);
			}
			return default(Scene);
		}

		public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

		public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= _buildScenes.Count)
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return LoadSceneAsync(_buildScenes[sceneBuildIndex], mode);
		}

		/// <summary>The load completes in the frame loop's next frame (or later, while allowSceneActivation is false).</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			// A name that was never registered is queued all the same and loads as an empty scene
			// here; Unity logs an error and returns null for a scene that is not in the build
			// settings.
			AsyncOperation operation = new AsyncOperation();
			// Progress is set to 0.9 at once here; in Unity it climbs from 0 while loading and
			// stops at 0.9 while activation is held back.
			operation.progress = 0.9f;
			_pending.Add(new PendingOperation { Operation = operation, SceneName = sceneName, Mode = mode });
			return operation;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (scene._record == null || !scene._record.isLoaded || _loaded.Count <= 1) return null;
			AsyncOperation operation = new AsyncOperation();
			_pending.Add(new PendingOperation { Operation = operation, Unload = scene._record });
			return operation;
		}

		public static void MergeScenes(Scene sourceScene, Scene destinationScene)
		{
			foreach (GameObject root in sourceScene.GetRootGameObjects())
			{
				root.MoveToScene(destinationScene._record);
			}
			Unload(sourceScene._record);
		}

		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			// An object that is not a root is ignored silently here; Unity rejects it with an
			// error.
			if (go.transform.parent != null) return;
			go.MoveToScene(scene._record);
		}

		public static Scene CreateScene(string sceneName)
		{
			// No check for a scene of the same name is made here, and no sceneLoaded event is
			// raised; Unity throws when the name is already taken.
			SceneRecord record = new SceneRecord(sceneName) { isLoaded = true };
			_loaded.Add(record);
			return new Scene(record);
		}

		/// <summary>Called by the frame loop once a frame.</summary>
		internal static void ProcessPending()
		{
			if (_pending.Count == 0) return;
			List<PendingOperation> ready = new List<PendingOperation>();
			foreach (PendingOperation pending in _pending)
			{
				if (pending.Operation.allowSceneActivation || pending.Unload != null) ready.Add(pending);
				else break;
			}
			// All ready operations finish within this one frame here, whereas in Unity each load
			// takes frames of its own.
			foreach (PendingOperation pending in ready)
			{
				_pending.Remove(pending);
				if (pending.Unload != null) Unload(pending.Unload);
				else Load(pending.SceneName, pending.Mode);
				pending.Operation.Complete();
			}
		}

		private static void Load(string sceneName, LoadSceneMode mode)
		{
			SceneRecord previousActive = ActiveRecord;
			SceneRecord record = new SceneRecord(sceneName);

			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneRecord old in _loaded.ToArray())
				{
					Unload(old, true);
				}
			}

			_loaded.Add(record);
			record.isLoaded = true;
			if (mode == LoadSceneMode.Single)
			{
				_active = record;
			}

			if (_builders.TryGetValue(sceneName, out Action<Scene> builder) && builder != null)
			{
				FrameLoop.BuildScene(record, () => builder(new Scene(record)));
			}

			FrameLoop.LevelLoadTime = Time.time;
			sceneLoaded?.Invoke(new Scene(record), mode);
			if (mode == LoadSceneMode.Single)
			{
				activeSceneChanged?.Invoke(new Scene(previousActive), new Scene(record));
			}
		}

		private static void Unload(SceneRecord record) => Unload(record, false);

		private static void Unload(SceneRecord record, bool forSingleLoad)
		{
			if (record == null || !_loaded.Contains(record)) return;
			foreach (GameObject root in new Scene(record).GetRootGameObjects())
			{
				FrameLoop.DestroyNow(root);
			}
			_loaded.Remove(record);
			record.isLoaded = false;
			if (_active == record && !forSingleLoad)
			{
				SceneRecord previous = _active;
				_active = _loaded.Count > 0 ? _loaded[0] : null;
				if (_active != null)
				{
					activeSceneChanged?.Invoke(new Scene(previous), new Scene(_active));
				}
			}
			sceneUnloaded?.Invoke(new Scene(record));
		}
	}
}

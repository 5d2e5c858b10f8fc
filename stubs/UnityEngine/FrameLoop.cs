// Stand-in for Unity's player loop (the engine is not served by any registry): the start and the tests call RunFrame to drive the MonoBehaviour lifecycle, coroutines, Invoke, scene loads and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class FrameLoop
	{
		private sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string MethodName;
			public float At;
			public float RepeatRate;
		}

		private sealed class TimedDestroy
		{
			public Object Target;
			public float At;
		}

		private sealed class AssetScope : IDisposable
		{
			private bool _disposed;

			public void Dispose()
			{
				if (_disposed) return;
				_disposed = true;
				_assetDepth--;
			}
		}

		private static readonly List<GameObject> _live = new List<GameObject>();
		private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> _startQueue = new List<MonoBehaviour>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
		private static readonly List<Object> _destroyQueue = new List<Object>();
		private static readonly List<TimedDestroy> _timedDestroys = new List<TimedDestroy>();
		private static readonly SceneRecord _dontDestroyOnLoad = new SceneRecord("DontDestroyOnLoad") { isLoaded = true };

		[ThreadStatic]
		private static int _assetDepth;

		private static SceneRecord _buildingScene;
		private static float _fixedAccumulator;
		private static bool _inFrame;

		/// <summary>Seconds a frame lasts when RunFrame is called without a delta time.</summary>
		public static float DefaultDeltaTime { get; set; } = 1f / 60f;

		/// <summary>Name of the scene that is loaded before any load (the scene the start builds).</summary>
		public static string FirstSceneName { get; private set; } = "Boot";

		/// <summary>True once Application.Quit was called.</summary>
		public static bool QuitRequested { get; internal set; }

		internal static float LevelLoadTime { get; set; }

		internal static bool CreatingAsset => _assetDepth > 0;

		internal static SceneRecord DontDestroyOnLoadScene => _dontDestroyOnLoad;

		// Public API: running frames
		// --------------------------
		public static void RunFrame() => RunFrame(DefaultDeltaTime);

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++) RunFrame(DefaultDeltaTime);
		}

		public static void RunFrames(int count, float deltaTime)
		{
			for (int i = 0; i < count; i++) RunFrame(deltaTime);
		}

		/// <summary>Runs frames until the condition holds (checked before each frame); false if maxFrames ran out.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				RunFrame(DefaultDeltaTime);
			}
			return condition();
		}

		public static void RunFrame(float deltaTime)
		{
			if (_inFrame) throw new InvalidOperationException("RunFrame called from inside a frame.");
			_inFrame = true;
			try
			{
				Time.frameCount++;
				Time._unscaledDeltaTime = deltaTime;
				Time._deltaTime = Math.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
				Time.unscaledTime += deltaTime;
				Time.time += Time._deltaTime;

				RunStarts();

				_fixedAccumulator += Time._deltaTime;
				while (Time.fixedDeltaTime > 0f && _fixedAccumulator >= Time.fixedDeltaTime)
				{
					_fixedAccumulator -= Time.fixedDeltaTime;
					Time.fixedTime += Time.fixedDeltaTime;
					Time._inFixedTimeStep = true;
					try
					{
						// Unity steps its physics simulation after FixedUpdate in each fixed step,
						// but this loop runs no physics step between FixedUpdate and the
						// fixed-phase coroutines.
						CallOnAll("FixedUpdate");
						ResumeCoroutines(CoroutinePhase.FixedUpdate);
					}
					finally
					{
						Time._inFixedTimeStep = false;
					}
				}

				CallOnAll("Update");
				ResumeCoroutines(CoroutinePhase.Update);
				RunInvokes();
				try
				{
					SceneManager.ProcessPending();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				CallOnAll("LateUpdate");
				// Unity resumes end-of-frame waits after the frame is rendered; nothing is
				// rendered here, so these coroutines resume right after LateUpdate and before the
				// queued destroys run.
				ResumeCoroutines(CoroutinePhase.EndOfFrame);
				ProcessDestroys();
			}
			finally
			{
				_inFrame = false;
			}
		}

		// Public API: set-up by the start and the tests
		// ---------------------------------------------
		/// <summary>Every GameObject created (with new GameObject) inside the returned scope is a template: no lifecycle runs on it and only Instantiate brings it to life.</summary>
		public static IDisposable PrefabScope()
		{
			_assetDepth++;
			return new AssetScope();
		}

		/// <summary>A template GameObject for Resources or Instantiate (no lifecycle runs on it).</summary>
		public static GameObject CreatePrefab(string name, params Type[] components)
		{
			using (PrefabScope())
			{
				return new GameObject(name, components);
			}
		}

		/// <summary>Makes an asset loadable by Resources.Load(path), as if it were in a Resources folder.</summary>
		public static void RegisterResource(string path, Object asset) => Resources.Register(path, asset);

		/// <summary>Adds a folder whose files Resources.Load finds (beside the project's own Resources folders).</summary>
		public static void AddResourcesFolder(string path) => Resources.AddFolder(path);

		/// <summary>Adds a scene to the "build settings"; builder (may be null) creates its objects when it loads.</summary>
		public static void RegisterScene(string name, Action<Scene> builder) => SceneManager.Register(name, builder);

		/// <summary>Folder under which Application's persistentDataPath, dataPath, ... and PlayerPrefs live.</summary>
		public static void SetDataFolder(string path) => Application.SetRoot(path);

		/// <summary>Destroys every live object and clears all engine state (for tests).</summary>
		public static void Reset() => Reset("Boot");

		public static void Reset(string firstSceneName)
		{
			foreach (GameObject go in _live.ToArray())
			{
				if (go._transform._parent == null)
				{
					try
					{
						DestroyNow(go);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			_live.Clear();
			_behaviours.Clear();
			_startQueue.Clear();
			_coroutines.Clear();
			_invokes.Clear();
			_destroyQueue.Clear();
			_timedDestroys.Clear();
			_fixedAccumulator = 0f;
			_buildingScene = null;
			_inFrame = false;
			LevelLoadTime = 0f;
			QuitRequested = false;
			FirstSceneName = firstSceneName;
			DefaultDeltaTime = 1f / 60f;
			Time.Reset();
			SceneManager.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Application.Reset();
			Debug.Reset();
			Input.ResetState();
		}

		// Object registry
		// ---------------
		internal static IEnumerable<GameObject> LiveGameObjects() => _live.ToArray();

		internal static void RegisterGameObject(GameObject go)
		{
			go._scene = _buildingScene ?? SceneManager.ActiveRecord;
			_live.Add(go);
		}

		internal static void RegisterHierarchy(GameObject go)
		{
			Transform parent = go._transform._parent;
			go._scene = parent != null ? parent.gameObject._scene : (_buildingScene ?? SceneManager.ActiveRecord);
			_live.Add(go);
			foreach (Transform child in go._transform._children)
			{
				RegisterHierarchy(child.gameObject);
			}
		}

		internal static void BuildScene(SceneRecord scene, Action build)
		{
			SceneRecord previous = _buildingScene;
			_buildingScene = scene;
			try
			{
				build();
			}
			finally
			{
				_buildingScene = previous;
			}
		}

		internal static List<Object> FindLiveObjects(Type type, bool includeInactive)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in _live)
			{
				if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
					continue;
				}
				foreach (Component component in go._components)
				{
					if (!component._destroyed && type.IsInstanceOfType(component)) result.Add(component);
				}
			}
			return result;
		}

		// Lifecycle
		// ---------
		internal static void OnComponentAdded(Component component)
		{
			if (component is MonoBehaviour behaviour)
			{
				UpdateBehaviourState(behaviour);
			}
		}

		internal static void OnEnabledChanged(Behaviour behaviour)
		{
			if (behaviour is MonoBehaviour mono && mono._gameObject != null && mono._gameObject.IsLive)
			{
				UpdateBehaviourState(mono);
			}
		}

		internal static void OnParentChanged(Transform transform)
		{
			GameObject go = transform.gameObject;
			if (!go.IsLive) return;
			Transform parent = transform._parent;
			if (parent != null && parent.gameObject._isAsset)
			{
				MakeAsset(go);
				return;
			}
			if (parent != null)
			{
				go.MoveToScene(parent.gameObject._scene);
			}
			RefreshActivation(go);
		}

		private static void MakeAsset(GameObject go)
		{
			foreach (Component component in go._components)
			{
				if (component is MonoBehaviour mono)
				{
					StopAllCoroutines(mono);
					CancelInvoke(mono, null);
					_behaviours.Remove(mono);
				}
			}
			go._isAsset = true;
			_live.Remove(go);
			foreach (Transform child in go._transform._children)
			{
				MakeAsset(child.gameObject);
			}
		}

		/// <summary>Brings each behaviour of the hierarchy in line with its object's active state: Awake, OnEnable, OnDisable.</summary>
		internal static void RefreshActivation(GameObject go)
		{
			if (!go.IsLive) return;
			foreach (Component component in go._components.ToArray())
			{
				if (component is MonoBehaviour behaviour)
				{
					UpdateBehaviourState(behaviour);
				}
			}
			if (!go.activeInHierarchy)
			{
				foreach (Component component in go._components)
				{
					if (component is MonoBehaviour behaviour) StopAllCoroutines(behaviour);
				}
			}
			foreach (Transform child in go._transform._children.ToArray())
			{
				RefreshActivation(child.gameObject);
			}
		}

		private static void UpdateBehaviourState(MonoBehaviour behaviour)
		{
			GameObject go = behaviour._gameObject;
			if (behaviour._destroyed || go == null || !go.IsLive) return;

			if (go.activeInHierarchy && !behaviour._awakeCalled)
			{
				behaviour._awakeCalled = true;
				_behaviours.Add(behaviour);
				MessageCache.Call(behaviour, "Awake");
				if (behaviour._destroyed) return;
			}

			bool shouldBeEnabled = behaviour._awakeCalled && behaviour._enabled && go.activeInHierarchy;
			if (shouldBeEnabled && !behaviour._enableCalled)
			{
				behaviour._enableCalled = true;
				MessageCache.Call(behaviour, "OnEnable");
				if (!behaviour._startCalled && !behaviour._startQueued)
				{
					behaviour._startQueued = true;
					_startQueue.Add(behaviour);
				}
			}
			else if (!shouldBeEnabled && behaviour._enableCalled)
			{
				behaviour._enableCalled = false;
				MessageCache.Call(behaviour, "OnDisable");
			}
		}

		private static void RunStarts()
		{
			while (_startQueue.Count > 0)
			{
				MonoBehaviour[] starting = _startQueue.ToArray();
				_startQueue.Clear();
				foreach (MonoBehaviour behaviour in starting)
				{
					behaviour._startQueued = false;
					if (behaviour._destroyed || behaviour._startCalled || !behaviour._enableCalled) continue;
					behaviour._startCalled = true;
					object result = MessageCache.Call(behaviour, "Start");
					if (result is IEnumerator routine)
					{
						StartCoroutine(behaviour, routine, "Start");
					}
				}
			}
		}

		private static void CallOnAll(string message)
		{
			// Unity orders these calls by script execution order, but this stub calls behaviours
			// in the order their Awake ran, since UpdateBehaviourState is the only place that adds
			// to _behaviours.
			foreach (MonoBehaviour behaviour in _behaviours.ToArray())
			{
				if (behaviour._destroyed || !behaviour._enableCalled || !behaviour._startCalled) continue;
				if (MessageCache.Has(behaviour, message))
				{
					MessageCache.Call(behaviour, message);
				}
			}
		}

		// Coroutines
		// ----------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner._destroyed || owner._gameObject == null || !owner._gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(owner, routine, methodName);
			_coroutines.Add(coroutine);
			coroutine.Step();
			if (coroutine._done) _coroutines.Remove(coroutine);
			return coroutine;
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
		{
			if (routine == null || routine._owner != owner) return;
			routine._done = true;
			_coroutines.Remove(routine);
		}

		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine coroutine in _coroutines.ToArray())
			{
				if (coroutine._owner == owner && ReferenceEquals(coroutine._routine, routine)) StopCoroutine(owner, coroutine);
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine coroutine in _coroutines.ToArray())
			{
				if (coroutine._owner == owner && coroutine._methodName == methodName) StopCoroutine(owner, coroutine);
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine coroutine in _coroutines.ToArray())
			{
				if (ReferenceEquals(coroutine._owner, owner)) StopCoroutine(owner, coroutine);
			}
		}

		private static void ResumeCoroutines(CoroutinePhase phase)
		{
			foreach (Coroutine coroutine in _coroutines.ToArray())
			{
				if (coroutine._done)
				{
					_coroutines.Remove(coroutine);
					continue;
				}
				if (coroutine.IsReady(phase))
				{
					coroutine.Step();
					if (coroutine._done) _coroutines.Remove(coroutine);
				}
			}
		}

		// Invoke
		// ------
		internal static void ScheduleInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			_invokes.Add(new InvokeEntry { Owner = owner, MethodName = methodName, At = Time.time + time, RepeatRate = repeatRate });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			_invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (methodName == null || e.MethodName == methodName));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string methodName)
		{
			return _invokes.Exists(e => ReferenceEquals(e.Owner, owner) && (methodName == null || e.MethodName == methodName));
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry entry in _invokes.ToArray())
			{
				if (!_invokes.Contains(entry)) continue;
				if (entry.Owner._destroyed)
				{
					_invokes.Remove(entry);
					continue;
				}
				if (Time.time < entry.At) continue;
				if (entry.RepeatRate > 0f) entry.At += entry.RepeatRate;
				else _invokes.Remove(entry);
				MessageCache.CallWithValue(entry.Owner, entry.MethodName, null);
			}
		}

		// Destroy
		// -------
		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (delay > 0f)
			{
				_timedDestroys.Add(new TimedDestroy { Target = obj, At = Time.time + delay });
			}
			else if (!_destroyQueue.Contains(obj))
			{
				_destroyQueue.Add(obj);
			}
		}

		private static void ProcessDestroys()
		{
			foreach (TimedDestroy timed in _timedDestroys.ToArray())
			{
				if (Time.time >= timed.At)
				{
					_timedDestroys.Remove(timed);
					_destroyQueue.Add(timed.Target);
				}
			}
			while (_destroyQueue.Count > 0)
			{
				Object[] pending = _destroyQueue.ToArray();
				_destroyQueue.Clear();
				foreach (Object obj in pending)
				{
					DestroyNow(obj);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj._destroyed) return;
			switch (obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform transform:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject '" + transform.name + "' instead.");
					break;
				case Component component:
					DestroyComponent(component);
					break;
				default:
					obj._destroyed = true;
					break;
			}
		}

		private static void DestroyGameObject(GameObject go)
		{
			List<GameObject> hierarchy = new List<GameObject>();
			Collect(go, hierarchy);

			foreach (GameObject member in hierarchy)
			{
				foreach (Component component in member._components.ToArray())
				{
					if (component is MonoBehaviour behaviour)
					{
						StopAllCoroutines(behaviour);
						CancelInvoke(behaviour, null);
						if (behaviour._enableCalled)
						{
							behaviour._enableCalled = false;
							MessageCache.Call(behaviour, "OnDisable");
						}
					}
				}
			}
			foreach (GameObject member in hierarchy)
			{
				foreach (Component component in member._components.ToArray())
				{
					if (component is MonoBehaviour behaviour && behaviour._awakeCalled && !behaviour._destroyed)
					{
						MessageCache.Call(behaviour, "OnDestroy");
					}
				}
			}
			foreach (GameObject member in hierarchy)
			{
				foreach (Component component in member._components)
				{
					component._destroyed = true;
					if (component is MonoBehaviour behaviour) _behaviours.Remove(behaviour);
				}
				member._destroyed = true;
				_live.Remove(member);
			}
			go._transform._parent?._children.Remove(go._transform);
			go._transform._parent = null;
		}

		private static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go._transform._children)
			{
				Collect(child.gameObject, into);
			}
		}

		private static void DestroyComponent(Component component)
		{
			if (component is MonoBehaviour behaviour)
			{
				StopAllCoroutines(behaviour);
				CancelInvoke(behaviour, null);
				if (behaviour._enableCalled)
				{
					behaviour._enableCalled = false;
					MessageCache.Call(behaviour, "OnDisable");
				}
				if (behaviour._awakeCalled)
				{
					MessageCache.Call(behaviour, "OnDestroy");
				}
				_behaviours.Remove(behaviour);
			}
			component._destroyed = true;
			component._gameObject?.RemoveComponent(component);
		}

		// Application messages
		// --------------------
		internal static void SendToAll(string message)
		{
			foreach (MonoBehaviour behaviour in _behaviours.ToArray())
			{
				if (!behaviour._destroyed && MessageCache.Has(behaviour, message))
				{
					MessageCache.Call(behaviour, message);
				}
			}
		}
	}
}

// Stand-in for Unity's GameObject (the engine is not served by any registry): holds components and a Transform, active state, name, tag, layer and scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;

		/// <summary>A template (a prefab that the start registers): no lifecycle runs on it and Find does not see it.</summary>
		internal bool _isAsset;

		internal SceneRecord _scene;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, FrameLoop.CreatingAsset, Array.Empty<Type>()) { }

		public GameObject(string name, params Type[] components) : this(name, FrameLoop.CreatingAsset, components) { }

		internal GameObject(string name, bool isAsset, Type[] components)
		{
			this.name = name;
			_isAsset = isAsset;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			if (!_isAsset)
			{
				FrameLoop.RegisterGameObject(this);
			}
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		public Transform transform => _transform;

		public GameObject gameObject => this;

		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public int layer { get; set; }

		public bool isStatic { get; set; }

		public Scene scene => _scene != null ? new Scene(_scene) : default(Scene);

		public bool activeSelf => _activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (_destroyed || _isAsset || !_activeSelf) return false;
				Transform parent = _transform._parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		internal bool IsLive => !_destroyed && !_isAsset;

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			_activeSelf = value;
			if (IsLive)
			{
				FrameLoop.RefreshActivation(this);
			}
		}

		public bool CompareTag(string tag) => this.tag == tag;

		// Components
		// ----------
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(_transform)) return _transform;
				return ReplaceTransform(componentType);
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component._gameObject = this;
			_components.Add(component);
			if (IsLive)
			{
				FrameLoop.OnComponentAdded(component);
			}
			return component;
		}

		/// <summary>A RectTransform (or other Transform subclass) replaces the plain Transform, keeping parent and children.</summary>
		private Transform ReplaceTransform(Type componentType)
		{
			Transform old = _transform;
			Transform replacement = (Transform)Activator.CreateInstance(componentType, true);
			replacement._gameObject = this;
			replacement.CopyFrom(old);
			int index = _components.IndexOf(old);
			_components[index] = replacement;
			_transform = replacement;
			old._destroyed = true;
			return replacement;
		}

		internal void RemoveComponent(Component component) => _components.Remove(component);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			for (int i = 0; i < _components.Count; i++)
			{
				Component component = _components[i];
				if (!component._destroyed && type.IsInstanceOfType(component)) return component;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			for (int i = 0; i < _components.Count; i++)
			{
				Component component = _components[i];
				if (!component._destroyed && (component.GetType().Name == type || component.GetType().FullName == type)) return component;
			}
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null && !(component is Object o && o == null);
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			GetComponents(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component component in _components)
			{
				if (!component._destroyed && component is T t) results.Add(t);
			}
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			foreach (Component component in _components)
			{
				if (!component._destroyed && type.IsInstanceOfType(component)) result.Add(component);
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (includeInactive || activeInHierarchy || _isAsset)
			{
				Component own = GetComponent(type);
				if (own != null) return own;
			}
			foreach (Transform child in _transform._children)
			{
				Component found = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (found != null) return found;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			GetComponentsInChildren(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(this, includeInactive, results);
		}

		public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			CollectInChildren(this, includeInactive, result);
			return result.FindAll(type.IsInstanceOfType).ToArray();
		}

		private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
		{
			if (includeInactive || go.activeInHierarchy || go._isAsset)
			{
				foreach (Component component in go._components)
				{
					if (!component._destroyed && component is T t) results.Add(t);
				}
			}
			foreach (Transform child in go._transform._children)
			{
				CollectInChildren(child.gameObject, includeInactive, results);
			}
		}

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

		public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

		public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (Transform t = _transform; t != null; t = t._parent)
			{
				GameObject go = t.gameObject;
				if (includeInactive || go.activeInHierarchy || go._isAsset)
				{
					Component found = go.GetComponent(type);
					if (found != null) return found;
				}
			}
			return null;
		}

		public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			for (Transform t = _transform; t != null; t = t._parent)
			{
				GameObject go = t.gameObject;
				if (includeInactive || go.activeInHierarchy || go._isAsset)
				{
					foreach (Component component in go._components)
					{
						if (!component._destroyed && component is T c) result.Add(c);
					}
				}
			}
			return result.ToArray();
		}

		// Scenes
		// ------
		internal void MoveToScene(SceneRecord scene)
		{
			_scene = scene;
			foreach (Transform child in _transform._children)
			{
				child.gameObject.MoveToScene(scene);
			}
		}

		// Find
		// ----
		/// <summary>Finds an active live object by name, or by a path such as "Parent/Child".</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string path = rooted ? name.Substring(1) : name;
			string[] parts = path.Split('/');
			foreach (GameObject go in FrameLoop.LiveGameObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				if (parts.Length == 1 && !rooted)
				{
					return go;
				}
				Transform t = go._transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t._parent;
					if (t == null || t.gameObject.name != parts[i])
					{
						match = false;
						break;
					}
				}
				if (match && (!rooted || t._parent == null)) return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in FrameLoop.LiveGameObjects())
			{
				if (go.activeInHierarchy && go.tag == tag) return go;
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> result = new List<GameObject>();
			foreach (GameObject go in FrameLoop.LiveGameObjects())
			{
				if (go.activeInHierarchy && go.tag == tag) result.Add(go);
			}
			return result.ToArray();
		}
	}
}

// Stand-in for Unity's Component (the engine is not served by any registry): belongs to a GameObject and reaches its siblings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject => _gameObject;

		public Transform transform => _gameObject?._transform;

		public string tag
		{
			get => _gameObject.tag;
			set => _gameObject.tag = value;
		}

		internal override string GetName() => _gameObject != null ? _gameObject.name : base.GetName();

		internal override void SetName(string value)
		{
			if (_gameObject != null) _gameObject.name = value;
			else base.SetName(value);
		}

		/// <summary>
		/// Only compares the two strings, so a tag that is not defined just gives false in this
		/// stub, unlike Unity, which reports an error for an undefined tag.
		/// </summary>
		public bool CompareTag(string tag) => _gameObject.tag == tag;

		public T GetComponent<T>() => _gameObject.GetComponent<T>();

		public Component GetComponent(Type type) => _gameObject.GetComponent(type);

		public Component GetComponent(string type) => _gameObject.GetComponent(type);

		public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);

		public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

		public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);

		public Component[] GetComponents(Type type) => _gameObject.GetComponents(type);

		public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();

		public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);

		public Component GetComponentInChildren(Type type) => _gameObject.GetComponentInChildren(type);

		public Component GetComponentInChildren(Type type, bool includeInactive) => _gameObject.GetComponentInChildren(type, includeInactive);

		public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();

		public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

		public void GetComponentsInChildren<T>(List<T> results) => _gameObject.GetComponentsInChildren(results);

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => _gameObject.GetComponentsInChildren(includeInactive, results);

		public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

		public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);

		public Component GetComponentInParent(Type type) => _gameObject.GetComponentInParent(type);

		public T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>();

		public T[] GetComponentsInParent<T>(bool includeInactive) => _gameObject.GetComponentsInParent<T>(includeInactive);
	}
}

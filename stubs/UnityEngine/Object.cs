// Stand-in for Unity's Object (the engine is not served by any registry): identity, Instantiate clones, Destroy, DontDestroyOnLoad, and the rule that a destroyed object equals null.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		private static int _nextInstanceId;

		private readonly int _instanceId = Interlocked.Increment(ref _nextInstanceId);
		private string _name = string.Empty;

		/// <summary>Set once the engine has destroyed the object; from then on it compares equal to null.</summary>
		internal bool _destroyed;

		public string name
		{
			get => GetName();
			set => SetName(value);
		}

		public HideFlags hideFlags { get; set; }

		internal virtual string GetName() => _name;

		internal virtual void SetName(string value) => _name = value ?? string.Empty;

		public int GetInstanceID() => _instanceId;

		public override int GetHashCode() => _instanceId;

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if (otherObject == null && other != null && !(other is Object))
			{
				return false;
			}
			return this == otherObject;
		}

		public override string ToString() => name + " (" + GetType().FullName + ")";

		private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull && yNull) return true;
			if (xNull || yNull) return false;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !IsNull(exists);

		// Instantiate
		// -----------
		public static Object Instantiate(Object original) => ObjectCloner.Instantiate(original, null, false, null, null);

		public static Object Instantiate(Object original, Transform parent) => ObjectCloner.Instantiate(original, parent, false, null, null);

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => ObjectCloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => ObjectCloner.Instantiate(original, null, true, position, rotation);

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => ObjectCloner.Instantiate(original, parent, true, position, rotation);

		public static T Instantiate<T>(T original) where T : Object => (T)ObjectCloner.Instantiate(original, null, false, null, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)ObjectCloner.Instantiate(original, parent, false, null, null);

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)ObjectCloner.Instantiate(original, parent, worldPositionStays, null, null);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)ObjectCloner.Instantiate(original, null, true, position, rotation);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)ObjectCloner.Instantiate(original, parent, true, position, rotation);

		// Destroy
		// -------
		/// <summary>Destroys at the end of the current frame (or after t seconds of game time).</summary>
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			FrameLoop.ScheduleDestroy(obj, t);
		}

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		/// <summary>
		/// allowDestroyingAssets is ignored, so an asset is destroyed like any other object; Unity
		/// refuses to destroy assets unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			FrameLoop.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.MoveToScene(FrameLoop.DontDestroyOnLoadScene);
		}

		// Find
		// ----
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

		public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);

		public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);

		public static Object FindObjectOfType(Type type, bool includeInactive)
		{
			List<Object> found = FrameLoop.FindLiveObjects(type, includeInactive);
			return found.Count > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			List<Object> found = FrameLoop.FindLiveObjects(typeof(T), includeInactive);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++) result[i] = (T)found[i];
			return result;
		}

		public static Object[] FindObjectsOfType(Type type) => FrameLoop.FindLiveObjects(type, false).ToArray();

		public static Object[] FindObjectsOfType(Type type, bool includeInactive) => FrameLoop.FindLiveObjects(type, includeInactive).ToArray();
	}
}

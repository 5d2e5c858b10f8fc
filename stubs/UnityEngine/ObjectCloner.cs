// Stand-in for Unity's Instantiate (the engine is not served by any registry): clones a GameObject hierarchy with its components' serialized fields, pointing references inside the hierarchy at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private const int MaxDepth = 10;

		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}

			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				return CloneAsset(original);
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			bool asset = parent != null ? parent.gameObject._isAsset : false;
			GameObject clone = CloneHierarchy(sourceGo, map, true);
			if (!asset) MarkLive(clone);
			clone.name = sourceGo.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					CopySerializedFields(from, pair.Value, map, from.GetType(), 0);
				}
			}

			Transform t = clone._transform;
			Transform source = sourceGo._transform;
			if (parent != null)
			{
				t.SetParentSilently(parent);
			}
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			else if (parent != null && worldPositionStays)
			{
				t.position = source.position;
				t.rotation = source.rotation;
			}

			if (!asset)
			{
				FrameLoop.RegisterHierarchy(clone);
				FrameLoop.RefreshActivation(clone);
			}
			return map[original];
		}

		private static void MarkLive(GameObject go)
		{
			go._isAsset = false;
			foreach (Transform child in go._transform._children) MarkLive(child.gameObject);
		}

		private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map, bool asset)
		{
			GameObject clone = new GameObject(source.name, true, Array.Empty<Type>());
			clone._activeSelf = source._activeSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.hideFlags = source.hideFlags;
			map[source] = clone;

			foreach (Component component in source._components)
			{
				if (component._destroyed) continue;
				if (component is Transform sourceTransform)
				{
					if (sourceTransform.GetType() != typeof(Transform))
					{
						clone.AddComponent(sourceTransform.GetType());
					}
					Transform ct = clone._transform;
					ct.localPosition = sourceTransform.localPosition;
					ct.localRotation = sourceTransform.localRotation;
					ct.localScale = sourceTransform.localScale;
					map[sourceTransform] = ct;
					if (ct.GetType() != typeof(Transform))
					{
						CopySerializedFields(sourceTransform, ct, map, sourceTransform.GetType(), 0);
					}
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
				copy._gameObject = clone;
				if (component is Behaviour behaviour)
				{
					((Behaviour)copy)._enabled = behaviour._enabled;
				}
				clone._components.Add(copy);
				map[component] = copy;
			}

			foreach (Transform child in source._transform._children)
			{
				GameObject childClone = CloneHierarchy(child.gameObject, map, asset);
				childClone._transform._parent = clone._transform;
				clone._transform._children.Add(childClone._transform);
			}
			return clone;
		}

		private static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			CopySerializedFields(original, copy, new Dictionary<Object, Object>(ReferenceComparer.Instance), original.GetType(), 0);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		/// <summary>
		/// Copies what Unity would serialize: on the game's classes the public and [SerializeField] fields (not
		/// [NonSerialized], not delegates); on engine stand-in classes every value field they hold.
		/// </summary>
		private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map, Type type, int depth)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject))
				{
					continue;
				}
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo field in t.GetFields(Flags))
				{
					if (engineType ? !IsEngineValue(field) : !IsSerialized(field)) continue;
					field.SetValue(to, CopyValue(field.GetValue(from), map, depth));
				}
			}
		}

		private static bool IsEngineValue(FieldInfo field)
		{
			return !field.IsStatic && !field.IsLiteral && !typeof(Delegate).IsAssignableFrom(field.FieldType);
		}

		private static bool IsSerialized(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsLiteral) return false;
			if ((field.Attributes & FieldAttributes.NotSerialized) != 0) return false;
			if (!IsSerializableType(field.FieldType, 0)) return false;
			if (field.IsPublic) return true;
			return field.GetCustomAttribute<SerializeField>() != null;
		}

		private static bool IsSerializableType(Type type, int depth)
		{
			if (depth > 1) return false;
			if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(type)) return true;
			if (typeof(Delegate).IsAssignableFrom(type)) return false;
			if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), depth + 1);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(type.GetGenericArguments()[0], depth + 1);
			if (type.Assembly == typeof(object).Assembly || type.IsInterface || type.IsAbstract) return false;
			// Any struct from outside the core library passes here, with or without
			// [Serializable]. Unity serializes a custom struct of the game only when it carries
			// [Serializable], though its own engine structs such as Vector3 always serialize.
			return type.IsValueType || type.GetCustomAttribute<SerializableAttribute>() != null;
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) return null;
			if (value is Object obj)
			{
				return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			// A struct is returned as it stands, so an Object reference inside a struct field
			// keeps pointing at the original and not at its clone. Unity's Instantiate remaps
			// references inside serialized structs as it does for references held directly in
			// fields.
			if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType || value is Delegate)
			{
				return value;
			}
			if (depth >= MaxDepth) return null;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				// Listeners added at run time are not serialized: a copy starts without them.
				foreach (object item in (IList)value) if (!(item is Delegate)) list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if ((type.Attributes & TypeAttributes.Serializable) != 0 && type.Assembly != typeof(object).Assembly)
			{
				object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true)
					: RuntimeHelpers.GetUninitializedObject(type);
				CopySerializedFields(value, copy, map, type, depth + 1);
				return copy;
			}
			return value;
		}

		private sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();

			public bool Equals(Object x, Object y) => ReferenceEquals(x, y);

			public int GetHashCode(Object obj) => RuntimeHelpers.GetHashCode(obj);
		}
	}
}

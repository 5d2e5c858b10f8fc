// Stand-in for Unity's script-message dispatch (the engine is not served by any registry): finds Awake/Update/... by name on a behaviour's class chain and calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class MessageCache
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Dictionary<(Type, string), MethodInfo> _noArg = new Dictionary<(Type, string), MethodInfo>();
		private static readonly Dictionary<(Type, string), MethodInfo> _anyArg = new Dictionary<(Type, string), MethodInfo>();
		private static readonly object _lock = new object();

		/// <summary>The message method with no parameters, searched from the class up to MonoBehaviour (private ones too).</summary>
		public static MethodInfo Find(Type type, string name)
		{
			lock (_lock)
			{
				if (_noArg.TryGetValue((type, name), out MethodInfo cached)) return cached;
				MethodInfo found = null;
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				{
					found = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
					if (found != null) break;
				}
				_noArg[(type, name)] = found;
				return found;
			}
		}

		/// <summary>A method by name taking none or one parameter (for Invoke, StartCoroutine(string), SendMessage).</summary>
		private static MethodInfo FindAny(Type type, string name)
		{
			lock (_lock)
			{
				if (_anyArg.TryGetValue((type, name), out MethodInfo cached)) return cached;
				MethodInfo found = null;
				for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(Flags))
					{
						if (m.Name == name && m.GetParameters().Length <= 1)
						{
							found = m;
							break;
						}
					}
				}
				_anyArg[(type, name)] = found;
				return found;
			}
		}

		/// <summary>Calls a message; an exception is logged, as Unity does, and the loop goes on.</summary>
		public static object Call(MonoBehaviour behaviour, string name)
		{
			MethodInfo method = Find(behaviour.GetType(), name);
			if (method == null) return null;
			try
			{
				return method.Invoke(behaviour, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, behaviour);
				return null;
			}
		}

		public static bool Has(MonoBehaviour behaviour, string name) => Find(behaviour.GetType(), name) != null;

		public static bool CallWithValue(Component target, string name, object value)
		{
			MethodInfo method = FindAny(target.GetType(), name);
			if (method == null) return false;
			object[] args = method.GetParameters().Length == 1 ? new[] { value } : null;
			try
			{
				method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
			}
			return true;
		}

		public static IEnumerator InvokeEnumerator(MonoBehaviour behaviour, string name, object value)
		{
			MethodInfo method = FindAny(behaviour.GetType(), name);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType)) return null;
			object[] args = method.GetParameters().Length == 1 ? new[] { value } : null;
			return (IEnumerator)method.Invoke(behaviour, args);
		}
	}
}

// Stand-in for Unity's ScriptableObject (the engine is not served by any registry): a data asset; Resources loads it from a JSON file of its serialized fields.
using System;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Creates instances by reflection, raising Awake then OnEnable at once as Unity does;
	/// CreateUnawakened, which Unity lacks publicly, skips both.
	/// </summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = CreateUnawakened(type);
			instance.SendAwake();
			return instance;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (type.Name == className && typeof(ScriptableObject).IsAssignableFrom(type)) return CreateInstance(type);
				}
			}
			return null;
		}

		internal static ScriptableObject CreateUnawakened(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.name = string.Empty;
			return instance;
		}

		internal void SendAwake()
		{
			Invoke("Awake");
			Invoke("OnEnable");
		}

		private void Invoke(string message)
		{
			MethodInfo method = MessageCache.Find(GetType(), message);
			if (method == null) return;
			try
			{
				method.Invoke(this, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, this);
			}
		}
	}
}

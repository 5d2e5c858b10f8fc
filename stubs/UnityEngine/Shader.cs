// Stand-in for Unity's Shader (the engine is not served by any registry): a named shader, property names turned into stable ids, and the global values.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();

		private Shader(string shaderName)
		{
			name = shaderName;
		}

		public static int PropertyToID(string name)
		{
			lock (_ids)
			{
				if (!_ids.TryGetValue(name, out int id))
				{
					id = _ids.Count + 1;
					_ids.Add(name, id);
				}
				return id;
			}
		}

		/// <summary>
		/// Shaders have no source here: every name finds the one shader of that name.
		/// </summary>
		public static Shader Find(string name)
		{
			lock (_shaders)
			{
				if (!_shaders.TryGetValue(name, out Shader shader))
				{
					shader = new Shader(name);
					_shaders.Add(name, shader);
				}
				return shader;
			}
		}

		public static void SetGlobalFloat(string name, float value) => _globals[PropertyToID(name)] = value;
		public static void SetGlobalFloat(int nameID, float value) => _globals[nameID] = value;
		public static void SetGlobalVector(string name, Vector4 value) => _globals[PropertyToID(name)] = value;
		public static void SetGlobalVector(int nameID, Vector4 value) => _globals[nameID] = value;
		public static void SetGlobalColor(string name, Color value) => _globals[PropertyToID(name)] = value;
		public static void SetGlobalColor(int nameID, Color value) => _globals[nameID] = value;
		public static float GetGlobalFloat(int nameID) => _globals.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
		public static Vector4 GetGlobalVector(int nameID) => _globals.TryGetValue(nameID, out object v) && v is Vector4 f ? f : default(Vector4);
	}
}

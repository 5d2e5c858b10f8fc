// Stand-in for Unity's Shader (the engine is not served by any registry): property names turned into stable ids, and the global values set.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		private static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();

		private Shader()
		{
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

		public static void SetGlobalVector(string name, Vector4 value) => _globals[PropertyToID(name)] = value;
	}
}

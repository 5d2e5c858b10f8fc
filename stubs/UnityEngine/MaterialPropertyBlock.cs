// Stand-in for Unity's MaterialPropertyBlock (the engine is not served by any registry): holds the per-renderer shader values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class MaterialPropertyBlock
	{
		private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

		public void Clear() => _values.Clear();

		public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
		public void SetFloat(int nameID, float value) => _values[nameID] = value;
		public void SetColor(string name, Color value) => _values[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
		public void SetTexture(string name, Texture value) => _values[Shader.PropertyToID(name)] = value;
		public void SetTexture(int nameID, Texture value) => _values[nameID] = value;

		internal MaterialPropertyBlock Copy()
		{
			MaterialPropertyBlock copy = new MaterialPropertyBlock();
			copy.CopyFrom(this);
			return copy;
		}

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			_values.Clear();
			if (other != null)
			{
				foreach (KeyValuePair<int, object> pair in other._values)
				{
					_values[pair.Key] = pair.Value;
				}
			}
		}
	}
}

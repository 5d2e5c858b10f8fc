// Stand-in for Unity's MaterialPropertyBlock (the engine is not served by any registry): holds the per-renderer shader values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class MaterialPropertyBlock
	{
		private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

		public bool isEmpty => _values.Count == 0;

		public void Clear() => _values.Clear();

		public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
		public void SetFloat(int nameID, float value) => _values[nameID] = value;
		public void SetInt(string name, int value) => _values[Shader.PropertyToID(name)] = (float)value;
		public void SetInt(int nameID, int value) => _values[nameID] = (float)value;
		public void SetColor(string name, Color value) => _values[Shader.PropertyToID(name)] = value;
		public void SetColor(int nameID, Color value) => _values[nameID] = value;
		public void SetVector(string name, Vector4 value) => _values[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
		public void SetTexture(string name, Texture value) => _values[Shader.PropertyToID(name)] = value;
		public void SetTexture(int nameID, Texture value) => _values[nameID] = value;

		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => _values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => _values.TryGetValue(nameID, out object v) && v is Color c ? c : default(Color);
		public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
		public Vector4 GetVector(int nameID) => _values.TryGetValue(nameID, out object v) && v is Vector4 c ? c : default(Vector4);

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

// Stand-in for Unity's Material (the engine is not served by any registry): holds its shader and the values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
		private static readonly int ColorID = Shader.PropertyToID("_Color");
		private static readonly int MainTexID = Shader.PropertyToID("_MainTex");

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			foreach (KeyValuePair<int, object> pair in source._values)
			{
				_values[pair.Key] = pair.Value;
			}
		}

		public Shader shader { get; set; }

		public int renderQueue { get; set; } = -1;

		public Color color
		{
			get => GetColor(ColorID);
			set => SetColor(ColorID, value);
		}

		public Texture mainTexture
		{
			get => GetTexture(MainTexID);
			set => SetTexture(MainTexID, value);
		}

		public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
		public bool HasProperty(int nameID) => _values.ContainsKey(nameID);

		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => _values[nameID] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => _values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;

		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => (int)GetFloat(nameID);

		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => _values[nameID] = value;
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => _values.TryGetValue(nameID, out object v) && v is Color c ? c : default(Color);

		public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
		public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
		public Vector4 GetVector(int nameID) => _values.TryGetValue(nameID, out object v) && v is Vector4 c ? c : default(Vector4);

		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => _values[nameID] = value;
		public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
		public Texture GetTexture(int nameID) => _values.TryGetValue(nameID, out object v) ? v as Texture : null;
	}
}

// Stand-in for Unity's Material (the engine is not served by any registry): holds its shader and the values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private static readonly int ColorID = Shader.PropertyToID("_Color");
		private static readonly int MainTexID = Shader.PropertyToID("_MainTex");

		private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

		private Material()
		{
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
			get => _values.TryGetValue(ColorID, out object v) && v is Color c ? c : default(Color);
			set => _values[ColorID] = value;
		}

		public Texture mainTexture
		{
			get => _values.TryGetValue(MainTexID, out object v) ? v as Texture : null;
			set => _values[MainTexID] = value;
		}

		/// <summary>
		/// In this stub this is true only once a value has been set for that ID, whereas Unity's
		/// HasProperty answers from the properties the shader declares, whatever has been set.
		/// </summary>
		public bool HasProperty(int nameID) => _values.ContainsKey(nameID);

		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => _values[nameID] = value;
		public float GetFloat(int nameID) => _values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;

		public void SetInt(int nameID, int value) => SetFloat(nameID, value);

		public void SetColor(int nameID, Color value) => _values[nameID] = value;

		public void SetTexture(string name, Texture value) => _values[Shader.PropertyToID(name)] = value;
	}
}

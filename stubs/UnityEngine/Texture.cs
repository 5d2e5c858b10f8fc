// Stand-in for Unity's Texture (the engine is not served by any registry): holds its size and sampling settings.

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public TextureWrapMode wrapMode { get; set; }
	}
}

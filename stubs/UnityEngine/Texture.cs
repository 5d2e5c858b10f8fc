// Stand-in for Unity's Texture (the engine is not served by any registry): holds its size.

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }
	}
}

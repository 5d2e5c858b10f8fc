// Stand-in for Unity's Resolution (the engine is not served by any registry): a screen mode.

namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }

		public int height { get; set; }

		public int refreshRate { get; set; }
	}
}

// Stand-in for Unity's TextureWrapMode (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
		Mirror,
		MirrorOnce,
	}
}

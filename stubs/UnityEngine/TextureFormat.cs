// Stand-in for Unity's TextureFormat (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGBAHalf = 17,
		RGBAFloat = 20,
	}
}

// Stand-in for Unity's RenderTextureFormat (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7,
		ARGBFloat = 11,
	}
}

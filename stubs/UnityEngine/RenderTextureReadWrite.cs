// Stand-in for Unity's RenderTextureReadWrite (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum RenderTextureReadWrite
	{
		Default,
		Linear,
		sRGB,
	}
}

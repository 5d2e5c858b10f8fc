// Stand-in for Unity's LightType (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum LightType
	{
		Spot,
		Directional,
		Point,
		Area,
	}
}

// Stand-in for Unity's FilterMode (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear,
	}
}

// Stand-in for Unity's SpriteMeshType (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum SpriteMeshType
	{
		FullRect,
		Tight,
	}
}

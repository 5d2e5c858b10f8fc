// Stand-in for Unity's Space (the engine is not served by any registry): world or self coordinates for Transform moves.
namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}
}

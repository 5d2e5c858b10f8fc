// Stand-in for Unity's TouchPhase (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}
}

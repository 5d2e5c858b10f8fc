// Stand-in for Unity's FullScreenMode (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum FullScreenMode
	{
		ExclusiveFullScreen,
		FullScreenWindow,
		MaximizedWindow,
		Windowed,
	}
}

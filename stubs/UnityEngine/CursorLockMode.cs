// Stand-in for Unity's CursorLockMode (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum CursorLockMode
	{
		None,
		Locked,
		Confined,
	}
}

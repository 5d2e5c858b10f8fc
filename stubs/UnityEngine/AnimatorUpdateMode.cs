// Stand-in for Unity's AnimatorUpdateMode (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum AnimatorUpdateMode
	{
		Normal,
		AnimatePhysics,
		UnscaledTime,
	}
}

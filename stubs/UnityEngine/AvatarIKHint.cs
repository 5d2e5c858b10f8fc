// Stand-in for Unity's AvatarIKHint (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum AvatarIKHint
	{
		LeftKnee,
		RightKnee,
		LeftElbow,
		RightElbow,
	}
}

// Stand-in for Unity's AvatarIKGoal (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum AvatarIKGoal
	{
		LeftFoot,
		RightFoot,
		LeftHand,
		RightHand,
	}
}

// Stand-in for Unity's AnimatorStateInfo (the engine is not served by any registry): the state an animator is in.

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }

		public int shortNameHash { get; internal set; }

		public float normalizedTime { get; internal set; }

		public bool IsName(string name) => Animator.StringToHash(name) == fullPathHash || Animator.StringToHash(name) == shortNameHash;
	}
}

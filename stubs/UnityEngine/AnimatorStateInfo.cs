// Stand-in for Unity's AnimatorStateInfo (the engine is not served by any registry): the state an animator is in.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }
	}
}

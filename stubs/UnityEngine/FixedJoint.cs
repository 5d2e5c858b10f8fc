// Stand-in for Unity's FixedJoint (the engine is not served by any registry): a joint that holds two bodies together.

namespace UnityEngine
{
	public class FixedJoint : Joint
	{
	}
}

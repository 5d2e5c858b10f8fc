// Stand-in for Unity's BoneWeight (the engine is not served by any registry): the bone weights of a vertex, none held here.
namespace UnityEngine
{
	public struct BoneWeight
	{
	}
}

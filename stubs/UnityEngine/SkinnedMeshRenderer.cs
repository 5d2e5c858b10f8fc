// Stand-in for Unity's SkinnedMeshRenderer (the engine is not served by any registry): a renderer of a skinned mesh; draws nothing.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
	}
}

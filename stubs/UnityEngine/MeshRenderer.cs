// Stand-in for Unity's MeshRenderer (the engine is not served by any registry): a renderer of the mesh in the object's MeshFilter; draws nothing.

namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}

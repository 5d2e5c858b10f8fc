// Stand-in for Unity's SkinnedMeshRenderer (the engine is not served by any registry): holds its mesh and bones; draws nothing.

namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		public Transform[] bones { get; set; } = new Transform[0];

		public Transform rootBone { get; set; }
	}
}

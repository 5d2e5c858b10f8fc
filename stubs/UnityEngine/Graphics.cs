// Stand-in for Unity's Graphics (the engine is not served by any registry): draws nothing.

namespace UnityEngine
{
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera)
		{
		}
	}
}

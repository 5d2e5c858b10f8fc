// Stand-in for Unity's RaycastHit2D (the engine is not served by any registry): what a 2D ray hit.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Vector2 point { get; set; }

		public float distance { get; set; }
	}
}

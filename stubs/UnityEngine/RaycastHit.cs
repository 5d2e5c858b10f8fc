// Stand-in for Unity's RaycastHit (the engine is not served by any registry): what a 3D ray hit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Transform transform { get; set; }
	}
}

// Stand-in for Unity's BoxCollider (the engine is not served by any registry): holds its box.

namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;
	}
}

// Stand-in for Unity's Physics2D (the engine is not served by any registry): there is no physics world here, so rays hit nothing.

namespace UnityEngine
{
	public static class Physics2D
	{
		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) => 0;
	}
}

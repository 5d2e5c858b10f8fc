// Stand-in for Unity's Physics (the engine is not served by any registry): there is no physics world here, so rays hit nothing.

namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}

// Stand-in for Unity's Cursor (the engine is not served by any registry): holds whether the cursor is shown and locked.

namespace UnityEngine
{
	public static class Cursor
	{
		public static bool visible { get; set; } = true;

		public static CursorLockMode lockState { get; set; }
	}
}

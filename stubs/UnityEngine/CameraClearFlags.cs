// Stand-in for Unity's CameraClearFlags (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}
}

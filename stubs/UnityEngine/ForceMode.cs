// Stand-in for Unity's ForceMode (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2,
	}
}

// Stand-in for Unity's Collider (the engine is not served by any registry): holds whether it is on and a trigger.

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public bool isTrigger { get; set; }
	}
}

// Stand-in for Unity's Collider2D (the engine is not served by any registry): holds whether it is on and a trigger.

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}
}

// Stand-in for Unity's Collider (the engine is not served by any registry): holds whether it is on.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}
}

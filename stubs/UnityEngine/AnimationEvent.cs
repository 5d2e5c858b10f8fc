// Stand-in for Unity's AnimationEvent (the engine is not served by any registry): a call placed on a clip's timeline and its arguments.

namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName { get; set; }

		public float time { get; set; }

		public int intParameter { get; set; }

		public float floatParameter { get; set; }

		public string stringParameter { get; set; }
	}
}

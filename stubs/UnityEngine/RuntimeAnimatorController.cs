// Stand-in for Unity's RuntimeAnimatorController (the engine is not served by any registry): holds the clips of an animator controller.

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}
}

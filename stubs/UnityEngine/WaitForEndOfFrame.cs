// Stand-in for Unity's WaitForEndOfFrame (the engine is not served by any registry): resumes a coroutine at the end of the frame.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}

// Stand-in for Unity's WaitForFixedUpdate (the engine is not served by any registry): resumes a coroutine after the next fixed step.
namespace UnityEngine
{
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}

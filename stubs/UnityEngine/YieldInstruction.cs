// Stand-in for Unity's YieldInstruction (the engine is not served by any registry): base of what a coroutine may yield.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}

// Stand-in for Unity's WaitForSeconds (the engine is not served by any registry): resumes a coroutine after game-time seconds.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds)
		{
			_seconds = seconds;
		}
	}
}

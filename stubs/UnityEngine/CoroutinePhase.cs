// Stand-in for the part of Unity's player loop that resumes coroutines (the engine is not served by any registry): the phase a coroutine waits for.
namespace UnityEngine
{
	internal enum CoroutinePhase
	{
		Update,
		FixedUpdate,
		EndOfFrame
	}
}

// Stand-in for Unity's ParticleSystemStopBehavior (the engine is not served by any registry): the values the game names.

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear,
		StopEmitting,
	}
}

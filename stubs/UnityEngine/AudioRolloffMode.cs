// Stand-in for Unity's AudioRolloffMode (the engine is not served by any registry).
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic,
		Linear,
		Custom
	}
}

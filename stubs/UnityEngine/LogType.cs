// Stand-in for Unity's LogType (the engine is not served by any registry).
namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}
}

// Stand-in for Unity's DownloadHandlerBuffer (the engine is not served by any registry): holds the whole body in memory.
namespace UnityEngine.Networking
{
	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
	}
}

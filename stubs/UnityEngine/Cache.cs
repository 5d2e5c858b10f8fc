// Stand-in for Unity's Cache (the engine is not served by any registry): the bundle cache, kept by Caching.
namespace UnityEngine
{
	public struct Cache
	{
		public bool ClearCache() => Caching.ClearCache();
	}
}

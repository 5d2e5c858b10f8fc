// Stand-in for Unity's Caching (the engine is not served by any registry): the versions of each downloaded bundle, kept in memory.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Caching
	{
		private static readonly Dictionary<string, List<Hash128>> _versions = new Dictionary<string, List<Hash128>>();

		public static Cache defaultCache => new Cache();

		public static void GetAllCachePaths(List<string> cachePaths)
		{
			cachePaths.Add(Application.persistentDataPath);
		}

		public static bool ClearCache()
		{
			_versions.Clear();
			return true;
		}

		public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
		{
			List<Hash128> versions;
			if (_versions.TryGetValue(BundleName(assetBundleName), out versions))
			{
				outCachedVersions.AddRange(versions);
			}
		}

		public static bool IsVersionCached(string url, Hash128 hash)
		{
			List<Hash128> versions;
			return _versions.TryGetValue(BundleName(url), out versions) && versions.Contains(hash);
		}

		public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
		{
			List<Hash128> versions;
			if (_versions.TryGetValue(BundleName(assetBundleName), out versions))
			{
				versions.RemoveAll(v => v != hash);
			}
			return true;
		}

		/// <summary>
		/// Records a downloaded version; a bundle is known by the last part of its URL.
		/// </summary>
		internal static void AddCachedVersion(string url, Hash128 hash)
		{
			string name = BundleName(url);
			List<Hash128> versions;
			if (!_versions.TryGetValue(name, out versions))
			{
				versions = new List<Hash128>();
				_versions[name] = versions;
			}
			if (!versions.Contains(hash))
			{
				versions.Add(hash);
			}
		}

		private static string BundleName(string urlOrName)
		{
			int slash = urlOrName.LastIndexOf('/');
			return slash < 0 ? urlOrName : urlOrName.Substring(slash + 1);
		}
	}
}

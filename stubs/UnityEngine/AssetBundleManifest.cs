// Stand-in for Unity's AssetBundleManifest (the engine is not served by any registry): every bundle of a build with its hash and dependencies.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AssetBundleManifest : Object
	{
		private readonly Dictionary<string, AssetBundleManifestEntry> _bundles;

		internal AssetBundleManifest(Dictionary<string, AssetBundleManifestEntry> bundles)
		{
			_bundles = bundles ?? new Dictionary<string, AssetBundleManifestEntry>();
			name = "AssetBundleManifest";
		}

		public string[] GetAllAssetBundles() => _bundles.Keys.ToArray();

		public string[] GetDirectDependencies(string assetBundleName)
		{
			AssetBundleManifestEntry entry;
			return _bundles.TryGetValue(assetBundleName, out entry) && entry.dependencies != null ? (string[])entry.dependencies.Clone() : new string[0];
		}

		/// <summary>
		/// Direct and indirect dependencies, each once.
		/// </summary>
		public string[] GetAllDependencies(string assetBundleName)
		{
			var result = new List<string>();
			var pending = new Stack<string>();
			pending.Push(assetBundleName);
			while (pending.Count > 0)
			{
				AssetBundleManifestEntry entry;
				if (!_bundles.TryGetValue(pending.Pop(), out entry) || entry.dependencies == null)
				{
					continue;
				}
				foreach (string dependency in entry.dependencies)
				{
					if (dependency != assetBundleName && !result.Contains(dependency))
					{
						result.Add(dependency);
						pending.Push(dependency);
					}
				}
			}
			return result.ToArray();
		}

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			AssetBundleManifestEntry entry;
			return _bundles.TryGetValue(assetBundleName, out entry) ? Hash128.Parse(entry.hash) : new Hash128();
		}
	}
}

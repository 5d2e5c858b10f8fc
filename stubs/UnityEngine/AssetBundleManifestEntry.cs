// Part of the asset bundle stand-in (the engine is not served by any registry): one bundle's line in a manifest.
namespace UnityEngine
{
	internal sealed class AssetBundleManifestEntry
	{
		public string hash;
		public string[] dependencies;
	}
}

// Stand-in for Unity's AssetBundleRequest (the engine is not served by any registry): the assets a bundle load found.
namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset => allAssets.Length > 0 ? allAssets[0] : null;

		public Object[] allAssets { get; private set; }

		internal AssetBundleRequest(Object[] assets)
		{
			allAssets = assets;
			Complete();
		}
	}
}

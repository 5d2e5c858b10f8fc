// Stand-in for Unity's DownloadHandlerAssetBundle (the engine is not served by any registry): reads the downloaded body as an asset bundle and records its version in Caching.
namespace UnityEngine.Networking
{
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		private readonly string _url;
		private readonly Hash128 _hash;
		private AssetBundle _assetBundle;

		public DownloadHandlerAssetBundle(string url, Hash128 hash)
		{
			_url = url;
			_hash = hash;
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (_assetBundle == null && isDone && data != null && data.Length > 0)
				{
					_assetBundle = AssetBundle.LoadFromMemory(data);
					if (_assetBundle != null)
					{
						Caching.AddCachedVersion(_url, _hash);
					}
				}
				return _assetBundle;
			}
		}

		/// <summary>
		/// Null when the request failed or its body is no bundle.
		/// </summary>
		public static AssetBundle GetContent(UnityWebRequest www)
		{
			if (www == null || www.isNetworkError || www.isHttpError)
			{
				return null;
			}
			return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
		}
	}
}

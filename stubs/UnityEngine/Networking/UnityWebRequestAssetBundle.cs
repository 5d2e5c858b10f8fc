// Stand-in for Unity's UnityWebRequestAssetBundle (the engine is not served by any registry): a GET whose body is read as an asset bundle.
namespace UnityEngine.Networking
{
	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash)
		{
			return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerAssetBundle(uri, hash) };
		}
	}
}

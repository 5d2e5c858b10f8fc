// Stand-in for Unity's UnityWebRequestAsyncOperation (the engine is not served by any registry): done when its request has its answer.
namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public UnityWebRequest webRequest { get; }
	}
}

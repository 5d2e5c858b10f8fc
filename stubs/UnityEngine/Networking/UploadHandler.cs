// Stand-in for Unity's UploadHandler (the engine is not served by any registry): the body a request sends.
namespace UnityEngine.Networking
{
	public abstract class UploadHandler
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
	}
}

// Stand-in for Unity's UploadHandlerRaw (the engine is not served by any registry): sends the bytes as given.
namespace UnityEngine.Networking
{
	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}
}

// Stand-in for Unity's DownloadHandler (the engine is not served by any registry): keeps the body a request received.
using System.Text;

namespace UnityEngine.Networking
{
	public abstract class DownloadHandler : System.IDisposable
	{
		public byte[] data { get; private set; }
		public string text => data != null ? Encoding.UTF8.GetString(data) : string.Empty;
		public bool isDone { get; private set; }

		internal protected virtual void ReceiveData(byte[] bytes)
		{
			data = bytes;
			isDone = true;
		}

		public void Dispose()
		{
		}
	}
}

// Small working replacement for the GrayLog UDP client package (not served by any registry): sends each message as GELF JSON over UDP, chunked past the packet size, gzip-compressed past the threshold.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Arebis.Logging.GrayLog
{
	public sealed class GrayLogUdpClient : IDisposable
	{
		private const int ChunkHeaderSize = 12;
		private const int MaxChunks = 128;

		private readonly string _facility;
		private readonly int _maxPacketSize;
		private readonly int _compressionThreshold;
		private readonly string _host = Environment.MachineName;
		private UdpClient _client;

		/// <summary>
		/// compressionTreshold: messages longer than this many bytes are gzip-compressed; 0 or less never compresses.
		/// </summary>
		public GrayLogUdpClient(string facility, string host, int port, int maxPacketSize = 512, int compressionTreshold = 0)
		{
			_facility = facility;
			_maxPacketSize = maxPacketSize;
			_compressionThreshold = compressionTreshold;
			_client = new UdpClient();
			_client.Connect(host, port);
		}

		/// <summary>
		/// Sends one GELF message; the public properties of data become additional fields ("_name"), or the standard field of that name.
		/// </summary>
		public void Send(string shortMessage, string fullMessage = null, object data = null)
		{
			if (_client == null) throw new ObjectDisposedException(nameof(GrayLogUdpClient));

			JObject message = new JObject
			{
				["version"] = "1.1",
				["host"] = _host,
				["short_message"] = shortMessage ?? string.Empty,
				["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0,
				["_facility"] = _facility
			};
			if (!string.IsNullOrEmpty(fullMessage))
			{
				message["full_message"] = fullMessage;
			}
			if (data != null)
			{
				foreach (JProperty property in JObject.FromObject(data).Properties())
				{
					if (property.Value.Type == JTokenType.Null) continue;
					string name = property.Name;
					bool standard = name == "level" || name == "full_message" || name == "timestamp" || name == "host";
					message[standard ? name : "_" + name.TrimStart('_')] = property.Value;
				}
			}

			byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
			if (_compressionThreshold > 0 && bytes.Length > _compressionThreshold)
			{
				bytes = Compress(bytes);
			}

			if (bytes.Length <= _maxPacketSize)
			{
				_client.Send(bytes, bytes.Length);
				return;
			}

			int chunkData = _maxPacketSize - ChunkHeaderSize;
			int chunkCount = (bytes.Length + chunkData - 1) / chunkData;
			if (chunkCount > MaxChunks) return;
			byte[] messageId = new byte[8];
			RandomNumberGenerator.Fill(messageId);
			for (int i = 0; i < chunkCount; i++)
			{
				int offset = i * chunkData;
				int length = Math.Min(chunkData, bytes.Length - offset);
				byte[] chunk = new byte[ChunkHeaderSize + length];
				chunk[0] = 0x1e;
				chunk[1] = 0x0f;
				Buffer.BlockCopy(messageId, 0, chunk, 2, 8);
				chunk[10] = (byte)i;
				chunk[11] = (byte)chunkCount;
				Buffer.BlockCopy(bytes, offset, chunk, ChunkHeaderSize, length);
				_client.Send(chunk, chunk.Length);
			}
		}

		private static byte[] Compress(byte[] bytes)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(output, CompressionLevel.Fastest))
				{
					gzip.Write(bytes, 0, bytes.Length);
				}
				return output.ToArray();
			}
		}

		public void Dispose()
		{
			_client?.Dispose();
			_client = null;
		}
	}
}

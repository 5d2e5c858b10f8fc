// Stand-in for Unity's Texture2D (the engine is not served by any registry): holds its pixels in memory; ReadPixels copies the active render texture's pixels and EncodeToPNG writes a real PNG.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private Color[] _pixels;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
		}

		/// <summary>
		/// Copies the given region of the active render texture into this texture at the offset.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture active = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int dx = destX + x, dy = destY + y;
					if (dx < width && dy < height)
					{
						_pixels[dy * width + dx] = active != null ? active.GetPixel((int)source.x + x, (int)source.y + y) : default(Color);
					}
				}
			}
		}

		public void Apply()
		{
		}

		/// <summary>
		/// 8-bit RGBA PNG, rows from the top as PNG stores them.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			using MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = _pixels[y * width + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}

			using MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			using (MemoryStream compressed = new MemoryStream())
			{
				using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
				{
					raw.Position = 0;
					raw.CopyTo(zlib);
				}
				WriteChunk(png, "IDAT", compressed.ToArray());
			}
			WriteChunk(png, "IEND", Array.Empty<byte>());
			return png.ToArray();
		}

		private static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] length = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
			stream.Write(length);
			byte[] typeAndData = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
			data.CopyTo(typeAndData, 4);
			stream.Write(typeAndData);
			byte[] crc = new byte[4];
			BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32(typeAndData));
			stream.Write(crc);
		}

		private static uint Crc32(byte[] bytes)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in bytes)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return ~crc;
		}
	}
}

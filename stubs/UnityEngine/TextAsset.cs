// Stand-in for Unity's TextAsset (the engine is not served by any registry): the text and bytes of a file in a Resources folder.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] _bytes;

		public TextAsset() : this(string.Empty) { }

		public TextAsset(string text)
		{
			_bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
		}

		internal TextAsset(byte[] bytes)
		{
			_bytes = bytes;
		}

		public string text
		{
			get
			{
				// A UTF-8 byte order mark is not part of the text.
				if (_bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF)
				{
					return Encoding.UTF8.GetString(_bytes, 3, _bytes.Length - 3);
				}
				return Encoding.UTF8.GetString(_bytes);
			}
		}

		public byte[] bytes => _bytes;

		public long dataSize => _bytes.Length;

		public override string ToString() => text;
	}
}

// Stand-in for Unity's Hash128 (the engine is not served by any registry): a 128-bit value written as 32 hex digits.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Hash128 : IEquatable<Hash128>
	{
		private readonly ulong _high;
		private readonly ulong _low;

		public Hash128(ulong high, ulong low)
		{
			_high = high;
			_low = low;
		}

		public bool isValid => _high != 0 || _low != 0;

		/// <summary>
		/// Reads up to 32 hex digits; anything that is not hex gives the invalid (zero) hash.
		/// </summary>
		public static Hash128 Parse(string hashString)
		{
			if (string.IsNullOrEmpty(hashString) || hashString.Length > 32)
			{
				return new Hash128();
			}
			string padded = hashString.PadLeft(32, '0');
			ulong high, low;
			if (!ulong.TryParse(padded.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out high) ||
				!ulong.TryParse(padded.Substring(16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out low))
			{
				return new Hash128();
			}
			return new Hash128(high, low);
		}

		public override string ToString() => _high.ToString("x16") + _low.ToString("x16");

		public bool Equals(Hash128 other) => _high == other._high && _low == other._low;

		public override bool Equals(object obj) => obj is Hash128 other && Equals(other);

		public override int GetHashCode() => _high.GetHashCode() ^ _low.GetHashCode();

		public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);

		public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
	}
}

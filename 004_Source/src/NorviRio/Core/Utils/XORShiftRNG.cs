namespace NorviRio.Core.Utils
{
	/// <summary>
	/// Marsaglia's 32-bit xorshift generator: small, fast and the same on every platform.
	/// </summary>
	public sealed class XORShiftRNG : IRandom
	{
		/// <summary>
		/// Xorshift never leaves the all-zero state, so a zero seed starts from this one instead.
		/// </summary>
		private const uint ZeroSeedState = 2463534242u;

		private uint _state;

		public XORShiftRNG(uint seed)
		{
			SetSeed(seed);
		}

		public void SetSeed(uint seed)
		{
			_state = seed != 0 ? seed : ZeroSeedState;
		}

		public double NextDouble()
		{
			uint x = _state;
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			_state = x;
			// Divided by 2^32, so the result is in [0, 1).
			return x / 4294967296.0;
		}
	}
}

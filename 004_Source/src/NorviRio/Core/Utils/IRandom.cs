namespace NorviRio.Core.Utils
{
	/// <summary>
	/// A seedable random source. Client and server seed it the same way (for example from a shot
	/// ID), so both draw the same numbers for the same shot.
	/// </summary>
	public interface IRandom
	{
		/// <summary>
		/// Restarts the sequence from the given seed.
		/// </summary>
		void SetSeed(uint seed);

		/// <summary>
		/// The next number of the sequence, in [0, 1).
		/// </summary>
		double NextDouble();
	}
}

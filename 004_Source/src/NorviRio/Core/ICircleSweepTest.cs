using Neon.Core;

namespace NorviRio.Core
{
	/// <summary>
	/// Represents the ability to test an object in the game world to see
	/// if a circle that's falling has collided with an object.
	/// </summary>
	public interface ICircleSweepTest
	{
		/// <summary>
		/// Tests the circle to determine if it has hit this object
		/// </summary>
		/// <param name="sweepStart">The start of the sweep</param>
		/// <param name="sweepEnd">The end of the sweep</param>
		/// <param name="radius">The radius of the circle being tested</param>
		/// <param name="hit">Output results from the sweep if a hit was detected</param>
		bool SweepCircle(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, 
			int mask, out RayHit2D hit);
	}
}

using Neon.Core;

namespace NorviRio.Core
{
	/// <summary>
	/// Interface for objects that can be tested for intersections with a circle
	/// in the game world.
	/// </summary>
	public interface ICircleTestable
	{
		/// <summary>
		/// Tests this object to see if a circle intersects it
		/// </summary>
		/// <param name="point">The position of the center of the circle</param>
		/// <param name="radius">The radius of the circle</param>
		/// <returns>True if the circle is touching this object</returns>
		bool IntersectCircle(Vector2D point, float radius);
	}
}

using Neon.Core;

namespace NorviRio.Core
{
	/// <summary>
	/// An entity with a position and velocity in the arena that others can track and stick to.
	/// </summary>
	public interface IMoveableEntity
	{
		NetworkEntityID NetworkID { get; }
		Vector2D Position { get; }
		Vector2D Velocity { get; }
	}
}

using Neon.Core;

namespace NorviRio.Core
{
	/// <summary>
	/// Represents a controller of a character in the game.
	/// </summary>
	internal interface ICharacterController
	{
		/// <summary>
		/// The position of the character
		/// </summary>
		Vector2D Position { get; set; }

		/// <summary>
		/// True when the lower-most surface the controller is touching is facing up enough
		/// </summary>
		bool HitGround { get; }

		/// <summary>
		/// True when the upper-most surface the controller is touching is facing down enough
		/// </summary>
		bool HitCeiling { get; }

		/// <summary>
		/// The normal of the surface that the lower-most active shape is touching (0, 0) if no shape is touching
		/// </summary>
		Vector2D SurfaceNormal { get; }

		/// <summary>
		/// Velocity of the character
		/// </summary>
		Vector2D Velocity { get; }

		/// <summary>
		/// The slope factor of the lower-most surface that is touching (0 = horiztonal, 1 = vertical)
		/// </summary>
		float Slope { get; }

		/// <summary>
		/// Moves the character by a given delta
		/// </summary>
		/// <param name="preventSliding">Whether or not sliding down slopes should be prevented</param>
		/// <param name="reground">When true, the character will be put on the ground surface if it's close enough even if not currently on the ground</param>
		void Move(Vector2D delta, bool preventSliding, bool reground);
	}
}

using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Drops the bomb
	/// </summary>
	public struct DropBombMessage
	{
		/// <summary>
		/// Identifies the pawn the bomb leaves from, along with the velocity it is dropped at.
		/// </summary>
		public CharacterEntity DropFromPawn;
		public Vector2D Velocity;
	}
}

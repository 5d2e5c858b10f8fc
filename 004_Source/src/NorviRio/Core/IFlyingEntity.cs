using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Represents an entity that can fly
	/// </summary>
	public interface IFlyingEntity
	{
		/// <summary>
		/// The current fuel percentage: 0-1
		/// </summary>
		float CurrentFuelPercent { get; }

		/// <summary>
		/// True when this flyer is on the ground
		/// </summary>
		bool IsGrounded { get; }
	}
}

using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Activates temporary double damage
	/// </summary>
	public struct DoubleDamageMessage
	{
		/// <summary>
		/// A default message carries a Duration of 0.
		/// </summary>
		public float Duration;
	}
}

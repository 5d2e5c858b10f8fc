using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Fills health as part of repair kit ability
	/// </summary>
	public struct FillHealthMessage
	{
		/// <summary>
		/// A default-constructed message has an Amount of 0.
		/// </summary>
		public int Amount;
	}
}

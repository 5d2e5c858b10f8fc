using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Fills shields as part of shield kit ability
	/// </summary>
	public struct FillShieldsMessage
	{
		/// <summary>
		/// The value-type payload, with an Amount of 0 unless set.
		/// </summary>
		public int Amount;
	}
}

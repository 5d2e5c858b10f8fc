using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Adds perk charge as part of perk charge kit ability
	/// </summary>
	public struct FillPerkChargeMessage
	{
		/// <summary>
		/// Amount is signed, and it is 0 in a default instance.
		/// </summary>
		public int Amount;
	}
}

/*
 * Per-player bounty outcome: user ID, whether they won, and a byte-sized reason it ended.
 */
using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core
{
	public enum BountyLostStatus : byte {
		BountyLeft = 0,
		BountyExpired = 1,
	}

	public struct BountyResult {
		public int UserID;
		public bool WonBounty;
		public BountyLostStatus LostStatus;
	}
}

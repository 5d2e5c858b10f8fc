using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core {
	/// <summary>
	/// FTUE message payloads are used to level trigger step completion
	/// when a message it received client-side for an FTUE step.
	/// </summary>
	public struct FTUEStepMessageData {
		/// <summary>
		/// Index of the FTUE step this message completes.
		/// </summary>
		public int StepIndex;
	}
}

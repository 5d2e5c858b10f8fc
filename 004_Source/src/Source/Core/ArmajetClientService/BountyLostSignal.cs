using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the local player loses a bounty and the reason it was lost.
	/// </summary>
	public class BountyLostSignal : Signal<BountyLostStatus>
	{
		/// <summary>
		/// Carries the reason the local player lost the bounty.
		/// </summary>
		public BountyLostSignal() : base() { }
	}
}

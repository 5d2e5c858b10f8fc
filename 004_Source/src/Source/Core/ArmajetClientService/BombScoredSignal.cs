using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player scores with the flag/bomb.
	/// </summary>
	public class BombScoredSignal : Signal<BasePlayerController>
	{
		/// <summary>
		/// Carries the controller of the player who scored.
		/// </summary>
		public BombScoredSignal() : base() { }
	}
}

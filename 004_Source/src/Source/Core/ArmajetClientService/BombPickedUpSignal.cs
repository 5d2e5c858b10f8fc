using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player picks up another player's flag/bomb.
	/// </summary>
	public class BombPickedUpSignal : Signal<BasePlayerController>
	{
		/// <summary>
		/// Carries the controller of the player who picked up the bomb.
		/// </summary>
		public BombPickedUpSignal() : base() { }
	}
}

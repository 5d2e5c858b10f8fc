using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player drops their flag/bomb.
	/// </summary>
	public class BombDroppedSignal : Signal<BasePlayerController>
	{
		/// <summary>
		/// Carries the controller of the player who dropped the bomb.
		/// </summary>
		public BombDroppedSignal() : base() { }
	}
}

using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client receives a game state change from the server.
	/// </summary>
	public class GameStateChangedSignal : Signal<GameState>
	{
		/// <summary>
		/// Carries the new game state received from the server.
		/// </summary>
		public GameStateChangedSignal() : base() { }
	}
}

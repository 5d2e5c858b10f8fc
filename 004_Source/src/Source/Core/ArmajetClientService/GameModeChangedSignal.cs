using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the server tells the client that the game mode has changed.
	/// </summary>
	public class GameModeChangedSignal : Signal<int>
	{
		/// <summary>
		/// The argument is the new game mode identifier sent by the server.
		/// </summary>
		public GameModeChangedSignal() : base() { }
	}
}

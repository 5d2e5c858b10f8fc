using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client queues a request to toggle spectator mode.
	/// </summary>
	public class RequestSpectateSignal : Signal 
	{
		/// <summary>
		/// Carries no data; each firing asks to toggle spectator mode.
		/// </summary>
		public RequestSpectateSignal() : base() { }
	}
}

using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client queues a request to change to another loadout.
	/// </summary>
	public class RequestLoadoutSignal : Signal<int>
	{
		/// <summary>
		/// The argument is the index of the requested loadout.
		/// </summary>
		public RequestLoadoutSignal() : base() { }
	}
}

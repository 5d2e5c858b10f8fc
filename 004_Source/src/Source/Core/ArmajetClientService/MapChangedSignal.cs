using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client receives a map change from the server.
	/// </summary>
	public class MapChangedSignal : Signal<int>
	{
		/// <summary>
		/// The argument is the new map identifier.
		/// </summary>
		public MapChangedSignal() : base() { }
	}
}

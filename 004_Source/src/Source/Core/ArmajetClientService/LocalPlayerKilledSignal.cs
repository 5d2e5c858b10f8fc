using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client's character (you) is killed for the client.
	/// </summary>
	public class LocalPlayerKilledSignal : Signal<LocalPlayerKilledInfo>
	{
		/// <summary>
		/// Carries the info describing the local player's death.
		/// </summary>
		public LocalPlayerKilledSignal() : base() { }
	}
}

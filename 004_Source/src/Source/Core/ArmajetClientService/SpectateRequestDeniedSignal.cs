using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player is rejected from spectating.
	/// </summary>
	public class SpectateRequestDeniedSignal : Signal
	{}
}

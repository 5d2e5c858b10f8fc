using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a player is granted a spectate request.
	/// </summary>
	public class SpectateRequestGrantedSignal : Signal
	{}
}

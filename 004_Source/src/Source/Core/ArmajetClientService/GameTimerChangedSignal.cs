using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal fired whenever the game timer is updated.
	/// </summary>
	public sealed class GameTimerChangedSignal : Signal<double>
	{ }
}

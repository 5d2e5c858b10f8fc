using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the flag/bomb is reset to it's original spawn location.
	/// </summary>
	public class BombResetSignal : Signal { }
}

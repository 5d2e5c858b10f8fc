using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal fired when the arena is loaded for a mode.
	/// </summary>
	public sealed class ArenaLoadedSignal : Signal { }
}

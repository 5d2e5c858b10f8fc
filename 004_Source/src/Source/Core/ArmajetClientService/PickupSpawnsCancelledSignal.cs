using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when all pickup spawns have been cancelled.
	/// </summary>
	public sealed class PickupSpawnsCancelledSignal : Signal
	{}
}

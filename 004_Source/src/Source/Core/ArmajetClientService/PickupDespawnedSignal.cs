using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a pickup is used by the player.
	/// </summary>
	public sealed class PickupDespawnedSignal : Signal<PickupDespawnInfo>
	{}
}

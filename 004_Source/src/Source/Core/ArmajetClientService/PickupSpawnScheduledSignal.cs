using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;
using UnityEngine;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a pickup is scheduled to spawn on the server.
	/// </summary>
	public sealed class PickupSpawnScheduledSignal : Signal<SpawnItemType, Vector2, double, double>
	{}
}

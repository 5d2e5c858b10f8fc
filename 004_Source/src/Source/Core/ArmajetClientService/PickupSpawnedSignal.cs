using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;
using UnityEngine;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when a pickup is spawned on the server.
	/// </summary>
	public sealed class PickupSpawnedSignal : Signal<SpawnItemType, Vector2, bool>
	{}
}

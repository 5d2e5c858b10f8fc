/*
 * Tracks when the next fuel cell appears, on clients only. In OnStart each client registers a
 * listener for the OnFuelCellSpawnScheduled alert, which reads a scheduled network time. Each
 * client update fires OnFuelCellSpawned once that time passes, then resets to the unscheduled
 * value -1. OnDestroy removes the listener again.
 */
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Server;
using Newtonsoft.Json;

namespace NorviRio.Core {
  public class FuelCellSpawnerEntity : PropEntity<FuelCellSpawnerEntity, NorviRio.Data.PropEntityNetState> {

    private double _scheduledFuelSpawnTime;

    public event FuelCellSpawnedEvent OnFuelCellSpawned;

    public FuelCellSpawnerEntity() { }

    [JsonIgnore]
    public float TimeUntilNextSpawn => (float)(_scheduledFuelSpawnTime - Engine.NetworkTime);

    [JsonIgnore]
    public bool SpawnScheduled => _scheduledFuelSpawnTime > 0;

    public override void OnStart() {
      base.OnStart();
      _scheduledFuelSpawnTime = -1;

      if (Context == GameContext.Client) {
        // Only let clients listen for the initial schedule message.
        Engine.ClientContext.AddMessageListener((ushort)AlertMessages.OnFuelCellSpawnScheduled, OnScheduleFuelCellSpawn);
      }
    }

    public override void OnDestroy() {
      base.OnDestroy();

      if(Context == GameContext.Client) {
        Engine.ClientContext.RemoveMessageListener((ushort)AlertMessages.OnFuelCellSpawnScheduled, OnScheduleFuelCellSpawn);
      }
    }

    public override void OnClientUpdate(float dt) {
      base.OnClientUpdate(dt);

      if(_scheduledFuelSpawnTime > 0) {
        if (Engine.NetworkTime >= _scheduledFuelSpawnTime) {
          _scheduledFuelSpawnTime = -1;
          OnFuelCellSpawned?.Invoke();
        }
      }
    }

    private void OnScheduleFuelCellSpawn(DataReader reader) {
      // If a new schedule arrives while one is still pending, the event fires for the pending
      // spawn first, so that spawn is not silently dropped when the time is overwritten.
      if (_scheduledFuelSpawnTime > 0) {
        OnFuelCellSpawned?.Invoke();
      }
      _scheduledFuelSpawnTime = reader.ReadDouble();
    }
  }
}

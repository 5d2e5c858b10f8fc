/*
 * Pool of IPoolable objects that is set up by Initialize, hands instances out with Spawn and takes
 * them back with Despawn.
 */
using SYBEVAN.Logging;
using System;
using System.Collections.Generic;

namespace SYBEVAN.DependencyInjection.Factories {
  public interface IFactory<T> : IInitialize, IDisposable where T : class, IPoolable {
    List<T> Objects { get; }
    int PoolSize { get; }
    int Available { get; }

    T Spawn();
    void Despawn(T spawnedObject);
    void Clear();
    void PrintPoolDetails();
    int GetTotalActive();
    void CleanUpUsedElements();
  }
}

using System.Collections.Generic;

namespace SYBEVAN.DependencyInjection.Factories {
  /// <summary>
  /// Set of MonoFactory pools keyed by an integer hash: add a factory for a prefab, then spawn and
  /// despawn by that hash.
  /// </summary>
  public interface IMonoDepot<T, F> where T : SYBEVANBehaviour, IPoolable where F : MonoFactory<T> {
    Dictionary<int, F> Depot { get; }
    void AddFactory(int hash, T prefab);
    void AddFactory(int hash, T prefab, int initialSize);
    bool Contains(int hash);
    void Clear();
    void Despawn(int hash, T instance);
    T Spawn(int hash);
    bool CanSpawn(int hash);
  }
}

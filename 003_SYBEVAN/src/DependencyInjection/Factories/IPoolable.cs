namespace SYBEVAN.DependencyInjection.Factories {
  /// <summary>
  /// This interface signals that the class is poolable or can be used for poolable instances.
  /// </summary>
  public interface IPoolable {
    /// <summary>
    /// This flag sets the status if the instance is active or not.
    /// </summary>
    bool Active { get; }

    /// <summary>
    /// This method is used to signal active state on spawning.
    /// </summary>
    void Create();

    /// <summary>
    /// This method releases an instance from use on despawn.
    /// </summary>
    void Release();
  }
}

using System;

namespace SYBEVAN.DependencyInjection.Providers {
  /// <summary>
  /// This is the base provider type.
  /// </summary>
  public interface IProvider {
    /// <summary>
    /// The concrete type whose constructors the container inspects.
    /// </summary>
    Type Contract { get; }
    /// <summary>
    /// Only AsSingle results are cached by the container.
    /// </summary>
    ProviderType Type { get; }
    /// <summary>
    /// When true, the container skips constructor injection and uses Create directly.
    /// </summary>
    bool HasInstance { get; }
    /// <summary>
    /// This is used when no parameterized constructor produced an instance.
    /// </summary>
    object Create();
  }

  /// <summary>
  /// This is the base enumeration type for providers. Intented to be used for Configuring how
  /// Dependency Injection treats the instance lifetime. 
  /// </summary>
  public enum ProviderType { AsSingle, Cached, Transient }
}

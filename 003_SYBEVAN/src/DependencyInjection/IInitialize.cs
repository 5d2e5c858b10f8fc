namespace SYBEVAN.DependencyInjection {
  /// <summary>
  /// This interface signals that the class is designed for Initialization.
  /// </summary>
  public interface IInitialize {
    /// <summary>
    /// This initialize method is call when the instance is created by the container.
    /// It allows better controlling of setters and non Dependency Injection functionality.
    /// </summary>
    void Initialize();
  }
}
